/*
 * Fades an Image in from transparent to its current alpha each time the object is enabled, then
 * restores the exact original color.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AnimatedAlpha : MonoBehaviour 
{
	public float animationTime;

	private Image _myImage;
	private Color _originalColor;
	private bool _animating;

	private void Awake()
	{
		_myImage = GetComponent<Image>();
	}

	private void OnEnable()
	{
		// Stops a fade still running from an earlier enable before starting a new one.
		StopAllCoroutines();
		StartCoroutine(Animate());
	}

	private void OnDisable()
	{
		if (_animating)
		{
			_myImage.color = _originalColor;
			_animating = false;
		}
	}

	private IEnumerator Animate()
	{
		float accum = 0;
		if(animationTime < 0)
		{
			animationTime = -animationTime;
		}

		Color originalColor = _myImage.color;
		_originalColor = originalColor;
		_animating = true;
		Color tempColor = originalColor;
		tempColor.a = 0;

		while (accum <= animationTime) 
		{
			tempColor.a = Mathf.Lerp(0, originalColor.a, accum / animationTime);
			_myImage.color = tempColor;
			
			accum += Time.deltaTime;
			
			yield return null;
		}

		_myImage.color = originalColor;
		_animating = false;
	}
}
