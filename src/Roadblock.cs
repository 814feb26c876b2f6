using UnityEngine;

public class Roadblock  {

	public string	id;
	public int 		level;
	public int 		hours;

	public Roadblock(string _id, int _level, int _hours){
		id		= _id;
		level	= _level;
		hours	= _hours;
	}

	/// <summary>
	/// Equality covers id, level and hours, so the same id with different hours is unequal.
	/// </summary>
	public override bool Equals(object obj){
	    return (obj is Roadblock && ((Roadblock)obj).id == id 	&&			                          
			                          ((Roadblock)obj).level == level  &&
			                          ((Roadblock)obj).hours == hours );
	}
	
	public override int GetHashCode(){
		return id.GetHashCode()*3 + level*27 + hours*13<<26;
	}
}
