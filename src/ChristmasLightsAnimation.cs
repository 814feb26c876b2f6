using System.Collections;
using UnityEngine;

public class ChristmasLightsAnimation : MonoBehaviour
{
	[System.Serializable]
	public class LightAnimationConfig
	{
		public Material material;

		public string propertyName;

		public float offset;
	}

	/// <summary>
	/// Shared by all instances. The pedestal clears it during the completion animation and sets it
	/// afterwards.
	/// </summary>
	public static bool enabledAnim = false;

	public AnimationCurve animationCurve;

	public LightAnimationConfig[] animationConfigs;

	private void Start()
	{
		StartCoroutine(LightsAnimation());
	}

	private IEnumerator LightsAnimation()
	{
		// The flag is checked only once, so clearing it later does not pause a loop that is
		// already running.
		while (!enabledAnim)
		{
			yield return null;
		}
		float elapsedTime = 0f;
		while (true)
		{
			LightAnimationConfig[] array = animationConfigs;
			foreach (LightAnimationConfig animConfig in array)
			{
				// offset shifts each light's phase along the same curve.
				animConfig.material.SetFloat(animConfig.propertyName, animationCurve.Evaluate(elapsedTime + animConfig.offset));
			}
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
}
