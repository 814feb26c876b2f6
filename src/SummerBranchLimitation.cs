using UnityEngine;
using System.Collections.Generic;

public class SummerBranchLimitation {
	
	public int timeToComplete;
	public bool canBeReopened;
	/// <summary>
	/// Maps each currency to its reopening cost and starts empty; Equals compares entries through
	/// ConfigUtils.CompareSimpleDict, not the dictionary reference.
	/// </summary>
	public Dictionary<SoftCurrency, int> reopenConditions = new Dictionary<SoftCurrency, int>();
	
	public SummerBranchLimitation(){
	}

	public override bool Equals(object obj){
	    return (obj is SummerBranchLimitation && 
	       ((SummerBranchLimitation)obj).timeToComplete == timeToComplete &&  
	       ((SummerBranchLimitation)obj).canBeReopened == canBeReopened && 
	       ConfigUtils.CompareSimpleDict(((SummerBranchLimitation)obj).reopenConditions, reopenConditions) );
	}
	
	public override int GetHashCode(){
		return reopenConditions.Count*3 + timeToComplete*27 + canBeReopened.GetHashCode()*53<<26;
	}
}
