/*
 * Gives each group of UI texts one shared size. One frame after Start, every group of two or more
 * texts is capped at the smallest best-fit size any member used. MatchSizesOnDemand does the same
 * for an array the caller passes in.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fonts sizes matcher class.
/// </summary>
public class FontsSizesMatcher : MonoBehaviour 
{
	private const int MINIMUN_FONT_SIZE = 14;
	public TextsArray[] textsGroups;

	// Use this for initialization
	void Start () 
	{
		if(textsGroups != null && textsGroups.Length > 0)
		{
			StartCoroutine(MatchSizes());
		}
	}

	/// <summary>
	/// Matchs the fonts sizes coroutine at Start().
	/// </summary>
	private IEnumerator MatchSizes()
	{
		// Waits one frame so that fontSizeUsedForBestFit holds the sizes best fit actually chose.
		yield return null;

		for(int i = 0; i < textsGroups.Length; i++)
		{
			if(textsGroups[i] != null && textsGroups[i].Length > 1)
			{
				MatchSizesOperation(textsGroups[i].ToArray());
			}
		}
	}

	/// <summary>
	/// Matches the fonts sizes on demand.
	/// </summary>
	/// <param name="texts">Texts.</param>
	public static void MatchSizesOnDemand(Text[] texts)
	{
		if(texts != null && texts.Length > 1)
		{
			MatchSizesOperation(texts);
		}
	}
	
	private static void MatchSizesOperation(Text[] texts)
	{
		// Zero sizes are ignored. For example, sizes 30, 24 and 0 give min 24, which becomes every
		// text's resizeTextMaxSize. A min below 14, such as 12, leaves all texts unchanged.
		int min = int.MaxValue;
		int count = texts.Length;

		for(int i = 0; i < count; i++)
		{
			if(texts[i].cachedTextGenerator.fontSizeUsedForBestFit < min
				&& texts[i].cachedTextGenerator.fontSizeUsedForBestFit > 0)
			{
				min = texts[i].cachedTextGenerator.fontSizeUsedForBestFit;
			}
		}

		if(min >= MINIMUN_FONT_SIZE)
		{
			for(int i = 0; i < count; i++)
			{
				texts[i].resizeTextMaxSize = min;
			}
		}
	}
}

/// <summary>
/// Texts array class.
/// </summary>
[System.Serializable]
public class TextsArray
{
	public Text[] texts = new Text[0];
	
	public Text this[int index]
	{
		get{ return texts[index]; }
		set{ texts[index] = value; }
	}
	
	public int Length
	{
		get{ return texts.Length; }
	}
	
	/// <summary>
	/// Returns the stored array itself, not a copy.
	/// </summary>
	public Text[] ToArray()
	{
		return texts;
	}
}
