/*
 * Gives groups of best-fit UI Texts a common size. It waits one frame, takes the smallest positive
 * best-fit size in each group, and caps every text's maximum to it. A group needs at least two
 * texts. TextsArray wraps an array so groups can be set in the Inspector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TextsArray
{
	public Text[] texts = new Text[0];

	public Text this[int index]
	{
		get { return texts[index]; }
		set { texts[index] = value; }
	}
	
	public int Length
	{
		get { return texts.Length; }
	}
	
	public Text[] ToArray()
	{
		return texts;
	}
}

public class FontsSizesMatcher : MonoBehaviour
{
	private const int MINIMUN_FONT_SIZE = 14;

	public TextsArray[] textsGroups;

	private void Start()
	{
		if (textsGroups != null && textsGroups.Length > 0)
		{
			StartCoroutine(MatchSizes());
		}
	}
	
	private IEnumerator MatchSizes()
	{
		// Waits one frame so the text generators have laid out and report their best-fit sizes.
		yield return null;
		
		for (int i = 0; i < textsGroups.Length; i++)
		{
			if (textsGroups[i] != null && textsGroups[i].Length > 1)
			{
				MatchSizesOperation(textsGroups[i].ToArray());
			}
		}
	}

	public static void MatchSizesOnDemand(Text[] texts)
	{
		if (texts != null && texts.Length > 1)
		{
			MatchSizesOperation(texts);
		}
	}
	
	private static void MatchSizesOperation(Text[] texts)
	{
		int groupSize = int.MaxValue;
		
		int length = texts.Length;
		for (int i = 0; i < length; i++)
		{
			// Zero sizes are skipped. Example: sizes 20, 0, 17 give 17; if the smallest were 12,
			// below 14, nothing would change.
			if (texts[i].cachedTextGenerator.fontSizeUsedForBestFit < groupSize && texts[i].cachedTextGenerator.fontSizeUsedForBestFit > 0)
			{
				groupSize = texts[i].cachedTextGenerator.fontSizeUsedForBestFit;
			}
		}

		if (groupSize >= MINIMUN_FONT_SIZE)
		{
			for (int i = 0; i < length; i++)
			{
				texts[i].resizeTextMaxSize = groupSize;
			}
		}
	}
}
