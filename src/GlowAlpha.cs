using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GlowAlpha : MonoBehaviour
{
	public AnimationCurve curve;

	[Range(0.1f,10.0f)]
	public float duration;

	public Image[] images;

	void Start()
	{
		if (images.Length > 0)
		{
			StartCoroutine(Glow());
		}
	}
	
	IEnumerator Glow()
	{
		float accum = 0;
		var alpha = 0.0f;
		var color = Color.white;

		while (true)
		{
			while (accum < duration)
			{
				accum += Time.deltaTime;
				// accum/duration can slightly exceed 1 on a cycle's last frame.
				alpha = curve.Evaluate(accum / duration);
				color.a = alpha;

				for (var i = 0; i < images.Length; i++)
				{
					images[i].color = color;
				}
				yield return null;
			}
			// Alpha is forced to 1 after each pass before the curve restarts.
			alpha = 1.0f;
			color.a = alpha;
			
			for (var i = 0; i < images.Length; i++)
			{
				images[i].color = color;
			}

			accum= 0.0f;
		}
	}
}
