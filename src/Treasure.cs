using UnityEngine;
using System.Collections.Generic;
using System;

public class Treasure{

	public string	id;
	public int		branch;
	public int		level;
	public string	message;
	public TreasureElement[]	elements;

	public Treasure(string _id, int _branch, int _level, object elementsObj, string _message){
		id			= _id;
		branch		= _branch;
		level		= _level;
		message		= _message;

		Dictionary<string, object> tmp = (Dictionary<string, object>)elementsObj;
		// Element order follows the dictionary's key enumeration.
		elements	= new TreasureElement[tmp.Keys.Count];

		int k = 0;
		foreach(string key in tmp.Keys){
			// Keys must be exact FrozenUserProperty names or Enum.Parse throws; values must be
			// boxed longs, since unboxing a boxed int as long throws.
			elements[k] = new TreasureElement((FrozenUserProperty)(int)System.Enum.Parse (typeof(FrozenUserProperty), key), (int)(long)tmp[key]);
			k++;
		}
	}

	public Treasure(string _id, int _branch, int _level, TreasureElement[] _elements, string _message){
		id			= _id;
		branch		= _branch;
		level		= _level;
		elements	= _elements;
		message		= _message;
	}

	public bool CanBeOpened {
		get{
			// Looks up the score at level-1 on the same branch; any positive score lets the chest
			// open until its id pref reads 1.
			int codifiedIndex = new Level.LevelIndex(level-1, branch).CodifiedIndex;
			int levelScore = SaveManager.Instance.User.GetScore(codifiedIndex);
			return levelScore > 0 && SaveManager.Instance.User.GetIntProgressPref(id, 0) != 1;
		}
	}
	public bool HasBeenOpened{
		get{return SaveManager.Instance.User.GetIntProgressPref(id, 0) == 1;}
	}

	public override string ToString(){
		string line = string.Empty;
		for(int k=0; k<elements.Length; k++){
			if(k != 0) line += ",";
			line += elements[k].name.ToString();
		}
		return line;
	}

	public string QuantitiesToString(){
		string line = string.Empty;
		for(int k=0; k<elements.Length; k++){
			if(k != 0) line += ",";
			line += elements[k].quantity;
		}
		return line;
	}

	/// <summary>
	/// Returns the first COINS quantity, or -1 when the treasure holds no coins.
	/// </summary>
	public int GetCoins(){
		int coins = -1;
		foreach(TreasureElement element in elements){
			if(element.name == FrozenUserProperty.Coins){
				coins = element.quantity;
				break;
			}
		}
		return coins;
	}

	public override bool Equals(object obj){
	    return (obj is Treasure && ((Treasure)obj).id == id	    	&&
	    							((Treasure)obj).branch == branch&&
	    							((Treasure)obj).level == level  &&
	    							((Treasure)obj).message == message &&
	    							ConfigUtils.CompareArrays((TreasureElement[])((Treasure)obj).elements, elements) );
	}

	public override int GetHashCode(){
		return id.GetHashCode() + branch*27 + level*13 + message.GetHashCode() + elements.Length<<26;
	}
}
