using UnityEngine;

public class VirtualInAppOffer {

	public string	id;
	public int 		price;
	public string	condition = "True";
	
	public VirtualInAppOffer(){
	}
	
	public override bool Equals(object obj){
	    return (obj is VirtualInAppOffer && 
	    		((VirtualInAppOffer)obj).id == id 	&&
			     ((VirtualInAppOffer)obj).price == price  &&
			     ((VirtualInAppOffer)obj).condition == condition );
	}
	
	/// <summary>
	/// Hashes id only, which stays consistent with Equals since equal offers share an id.
	/// </summary>
	public override int GetHashCode(){
		return id.GetHashCode();
	}
}
