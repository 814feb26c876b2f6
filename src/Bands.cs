/*
 * Slides two letterbox bands in or out along a curve by changing their RectTransform offsets,
 * after waiting until GameController reports its resources loaded. The skip button appears once
 * the bands finish showing and is hidden when hiding starts. Hiding ends by deactivating the whole
 * object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Bands : MonoBehaviour 
{
	[Range(1.0f, 200.0f)] public float height = 72;
	[Range(0.1f, 4.0f)] public float duration = 1.6f;

	public RectTransform upperBand;
	public RectTransform lowerBand;
	public AnimationCurve animationCurve;

	/// <summary>
	/// HideBands is ignored until a show animation has completed.
	/// </summary>
	private bool bandsShowed = false;
	public GameObject skipIntroButton;

	private void Reset()
	{
		height = 72;
		duration = 1.6f;
	}

	/// <summary>
	/// Only reports missing setup; ShowBands and HideBands check the same conditions and do nothing
	/// if they fail.
	/// </summary>
	private void Start()
	{
		if(skipIntroButton == null)
		{
			Debug.LogError("Bands: skipIntroButton is null");
		}

		if(upperBand == null)
		{
			Debug.LogError("Bands: upperBand is null");
		}

		if(lowerBand == null)
		{
			Debug.LogError("Bands: lowerBand is null");
		}

		if(animationCurve.keys.Length <= 1)
		{
			Debug.LogError("Bands: animationCurve is not properly configured");
		}
	}
	
	public void ShowBands()
	{
		if(upperBand != null && lowerBand != null && animationCurve.keys.Length > 1)
		{
			StartCoroutine(AnimateBands(true));
		}
	}

	public void HideBands()
	{
		if(bandsShowed && upperBand != null && lowerBand != null && animationCurve.keys.Length > 1)
		{
			StartCoroutine(AnimateBands(false));
		}
	}

	private IEnumerator AnimateBands(bool showingBands)
	{
		while(GameController.instance == null || !GameController.instance.ResourcesLoaded)
		{
			yield return null;
		}

		if(!showingBands && skipIntroButton != null)
		{
			skipIntroButton.SetActive (false);
		}
		
		float accum = 0;
		float curveEvaluation = 0;
		// Turns elapsed time into curve time from 0 to 1: with a duration of 1.6, at 0.8 seconds
		// the curve is read at 0.5 and scaled by height.
		float durationPercent = 1.0f / duration;
		
		Vector2 new_upperBandOffsetMin = new Vector2(-10.0f, 0.0f);
		Vector2 new_lowerBandOffsetMax = new Vector2(10.0f, 0.0f);
		
		while(accum < duration)
		{
			accum += Time.deltaTime;
			if(showingBands)
			{
				curveEvaluation = animationCurve.Evaluate(accum * durationPercent) * height;
			}
			else
			{
				// Hiding plays the same curve reversed.
				curveEvaluation = (1 - animationCurve.Evaluate(accum * durationPercent)) * height;
			}
			
			new_upperBandOffsetMin.y = -curveEvaluation;
			new_lowerBandOffsetMax.y = curveEvaluation;
			
			upperBand.offsetMin = new_upperBandOffsetMin;
			lowerBand.offsetMax = new_lowerBandOffsetMax;
			
			yield return null;
		}
		
		// Snaps to the exact end value, since the last frame reads the curve slightly past its
		// end.
		if(showingBands)
		{
			new_upperBandOffsetMin.y = -height;
			new_lowerBandOffsetMax.y = height;
		}
		else
		{
			new_upperBandOffsetMin.y = 0;
			new_lowerBandOffsetMax.y = 0;
		}
		
		upperBand.offsetMin = new_upperBandOffsetMin;
		lowerBand.offsetMax = new_lowerBandOffsetMax;

		if(showingBands && skipIntroButton != null)
		{
			skipIntroButton.SetActive (true);
		}

		bandsShowed = showingBands;

		if(!showingBands)
		{
			gameObject.SetActive(false);
		}
	}
}
