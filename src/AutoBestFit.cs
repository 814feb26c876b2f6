/*
 * Rescales the maximum best-fit font size to the screen size once at start, then removes this
 * component. It does this for one Text, or for every child Text including inactive ones.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This Behaviour will compute & assign to a Text Component the best size depending on the current screen resolution
/// </summary>
[DisallowMultipleComponent]
public class AutoBestFit : MonoBehaviour 
{
	public bool allChildrenMode = false;

	[Range(1.0f, 4096.0f)] public float workingWidthPx;
	[Range(1.0f, 4096.0f)] public float workingHeightPx;
	[Range(0.0f, 1.0f)] public float weigth = 1.0f;

	private Text myTextComponent = null;
	private Text[] textComponents = null;
	
	private void Reset()
	{
		workingWidthPx 	= 1024;
		workingHeightPx = 768;
		weigth 			= 1.0f;
	}

	void Start () 
	{
		if(!allChildrenMode)
		{
			myTextComponent = GetComponent<Text>();
			if(myTextComponent != null && myTextComponent.resizeTextForBestFit)
			{
				// Blends the width and height ratios by weigth, where 1 means only height counts.
				// For example, a 1536-high screen against a 768 working height gives 2, so a max
				// size of 40 becomes 80. The result is floored and clamped to 1..300.
				float newFontSize = 	((Screen.width / workingWidthPx) * (1f - weigth) + 
										(Screen.height / workingHeightPx) * (weigth));
				// The minimum drops to 1 so best fit can shrink the text as far as it needs.
				myTextComponent.resizeTextMinSize = 1;
				myTextComponent.resizeTextMaxSize = Mathf.FloorToInt(Mathf.Clamp(myTextComponent.resizeTextMaxSize * newFontSize, 1, 300));
			}		
		}
		else
		{
			textComponents = GetComponentsInChildren<Text>(true);
			if(textComponents != null && textComponents.Length > 0)
			{
				float newFontSize = 	((Screen.width / workingWidthPx) * (1 - weigth) + 
										(Screen.height / workingHeightPx) * (weigth));
				
				for (int i = 0, count = textComponents.Length; i < count; i++) 
				{
					if(textComponents[i].resizeTextForBestFit)
					{
						textComponents[i].resizeTextMinSize = 1;
						textComponents[i].resizeTextMaxSize = Mathf.FloorToInt(Mathf.Clamp(textComponents[i].resizeTextMaxSize * newFontSize, 1, 300));
					}			
				}
			}	
		}

		//	After apply the settings we don't need this anymore, so destroy it.
		Destroy(this);
	}
}
