using UnityEngine;

/// <summary>
/// Resize characters depending on the current aspect ratio of the screen
/// attach it to the parent of arne, annika, hitek and bibi's gameobjects in the Additional2Colliders scene
/// </summary>
public class CharactersResizer : MonoBehaviour
{
	public Camera orthographicCamera;

	public float minAspectSizeFactor;
	
	private float maxAspect = 16f/9f;
	private float minAspect = 4f/3f;
	
	private void Start()
	{
		foreach (Transform child in transform)
		{
			// At a 16:9 aspect or wider the scale factor is 1. At 4:3 or narrower it is
			// minAspectSizeFactor, and in between it is interpolated linearly.
			child.localScale *= Mathf.Lerp(1, minAspectSizeFactor, Mathf.InverseLerp(maxAspect, minAspect, orthographicCamera.aspect));
		}
	}
}
