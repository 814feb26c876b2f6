using UnityEngine;

public class TreasureElement {

	public FrozenUserProperty name;
	public int 				quantity;
	public bool				hidden;

	/// <summary>
	/// hidden defaults to false, which is what the dictionary-based Treasure constructor always
	/// produces; Equals compares all three fields.
	/// </summary>
	public TreasureElement(FrozenUserProperty propertyName, int propertyQuantity, bool propertyHidden=false){
		name				= propertyName;
		quantity			= propertyQuantity;
		hidden				= propertyHidden;
	}
	
	public override bool Equals(object obj){		
		return (obj is TreasureElement && ((TreasureElement)obj).name == name && 
		                           ((TreasureElement)obj).quantity == quantity && 
		                            ((TreasureElement)obj).hidden == hidden);
	}

	public override int GetHashCode(){
		return name.GetHashCode()*27 + quantity*13 + hidden.GetHashCode()*47<<26;
	}
}
