using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Fades a full-screen mask in at start of the character intro and out through HideMask.
/// </summary>
public class CinematicUtil : MonoBehaviour
{

	public IntroTutorial introTutorial;
	public GameObject fullScreenMask;

	public AnimationCurve animationCurve;

	[Range(0, 255)]
	public float targetAlphaMask = 110;

	[Range(.1f, 4f)]
	public float animationDuration = 1.6f;

	private Image opacityMaskImage;
	private Tutorials levelTutorial;

	private void Reset()
	{
		targetAlphaMask = 110;
		animationDuration = 1.6f;
	}

	void Start () 
	{
		if(introTutorial == null)
		{
			Debug.LogError("CinematicUtil: introTutorial is null");
			return;
		}
		
		if (introTutorial.enableCinemaMode)
		{
			levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
			//If the user is intro character
			if(IntroTutorial.IsCharacterIntro())
			{
				Vector3 pos = fullScreenMask.transform.localPosition;
				pos.z = 800;
				fullScreenMask.transform.localPosition = pos;

				ShowMask();
			}
		}
	}
	
	private void ShowMask()
	{
		//Sets the Target alpha percent value
		targetAlphaMask /= 255;

		//If has fullscreenmask, gets the image component
		if(fullScreenMask != null)
			opacityMaskImage = fullScreenMask.GetComponent<Image>();
		else
			Debug.LogError("CinematicUtil: opacityMask is null");

		if(opacityMaskImage != null)
		{
			//Sets the active object, to make the animation
			fullScreenMask.SetActive(true);
			StartCoroutine(AnimateMask(true));
		}
		else
			Debug.LogError("CinematicUtil: opacityMaskImage is null");
	}


	public void HideMask()
	{
		if (introTutorial.enableCinemaMode && fullScreenMask != null && fullScreenMask.activeSelf)
			StartCoroutine(AnimateMask(false));
	}


	private IEnumerator AnimateMask(bool showingMask)
	{
		//Wait while there is no GameController or its resources aren't loaded
		while(GameController.instance == null || !GameController.instance.ResourcesLoaded)
		{
			yield return null;
		}

		float accum = 0f;
		float curveEvaluation = 0f;

		float durationPercent = 1f / animationDuration;

		//Save the opacityMaskColor only once
		Color tmpColor = opacityMaskImage.color;

		while(accum < animationDuration)
		{
			accum += Time.deltaTime;

			//If show the mask
			if(showingMask)
				curveEvaluation = animationCurve.Evaluate(accum * durationPercent) * targetAlphaMask;
			else
				curveEvaluation = (1 - animationCurve.Evaluate(accum * durationPercent)) * targetAlphaMask;

			//Change the alpha value obtained from the animationCurve
			tmpColor.a  = curveEvaluation;

			//Set it to the image again
			opacityMaskImage.color = tmpColor;

			yield return null;
		}

		// Forces the exact end value, since the last frame's curve sample can miss it.
		if(showingMask)
		{
			tmpColor.a = targetAlphaMask;
		}
		else
			tmpColor.a = 0f;
		
		//Finally set the color correctly
		opacityMaskImage.color = tmpColor;

		//If the animation is executing to close the curve
		if(!showingMask)
		{
			//Disable the object so as not to block other buttons
			fullScreenMask.SetActive(false);

			//Only waits seconds when tutorial in level 2 and user has not clicked the skipButton
			if((levelTutorial == Tutorials.LEVEL2) && (!introTutorial.skipButtonClicked))
			{
				yield return new WaitForSeconds(4f);
			}
		}
	}
}
