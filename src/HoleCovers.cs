/*
 * Places the breakable covers over the board's holes and maps hole ids to their cover slots. Init
 * loads one prefab per requested slot, parents it to that slot's transform and configures it.
 * GetHoleCoverTransform resolves a hole to the slot transform where its cover sits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class HoleCovers : MonoBehaviour
{
	public Transform[] coversPositions;
	public HoleCover[] covers;

	/// <summary>
	/// Keys are cover slot indices into coversPositions. Out-of-range keys and non-positive
	/// resistances are skipped: covers holds only the covers made.
	/// </summary>
	public void Init(Dictionary<Int32, Int32> holeCoversResistances, Boolean showSnowgieCovers)
	{
		// The array is sized to the slots first so that each cover can be stored at its slot index
		// before the array is compacted.
		covers = new HoleCover[coversPositions.Length];
		foreach (KeyValuePair<Int32, Int32> pair in holeCoversResistances)
		{
            if (pair.Key>=0 && pair.Key<coversPositions.Length && pair.Value>0)
            {
				// The prefab name uses the slot number counted from 1, so slot 0 loads
				// "SnowgieHoleCover1".
				Transform covTransform = (Instantiate(Resources.Load("OnDemand/Game/SnowgieHoleCover"+(pair.Key+1))) as GameObject).transform;
				covTransform.SetParent(coversPositions[pair.Key]);
				// The scale and position are reset after parenting so that the cover sits exactly
				// on the slot at the slot's own scale.
				covTransform.localScale = Vector3.one;
	            covTransform.localPosition = Vector3.zero;
                covers[pair.Key] = covTransform.GetComponent<HoleCover>();
                covers[pair.Key].showSnowgieCovers = showSnowgieCovers;
	            covers[pair.Key].gameObject.SetActive(true);
                covers[pair.Key].hitsResistance = pair.Value;
            }
		}
		// Compaction drops the empty slots. For example, with five slots and resistances {0:2,
		// 3:0, 7:1}, only slot 0 gets a cover and covers ends with length 1. After this, array
		// indices no longer match slot indices.
		covers = Array.FindAll(covers, cover => cover != null);
	}

    public Transform GetHoleCoverTransform(Hole hole)
    {
        Transform holeCoverTransform = hole.transform;
        
        // The five known ids map to slots 0 to 4, so coversPositions needs at least five entries.
        // Any other id falls back to the hole's own transform.
        if (hole.id == "left")
        {
            holeCoverTransform = coversPositions[0];
        }
        else if (hole.id == "leftcenter")
        {
            holeCoverTransform = coversPositions[1];
        }
        else if (hole.id == "center")
        {
            holeCoverTransform = coversPositions[2];
        }
        else if (hole.id == "rightcenter")
        {
            holeCoverTransform = coversPositions[3];
        }
        else if (hole.id == "right")
        {
            holeCoverTransform = coversPositions[4];
        }

        return holeCoverTransform;
    }
}
