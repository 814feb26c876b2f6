using TMPro;
using UnityEngine;
using System.Collections;

/// <summary>
/// This class is for simple animation of score text
/// </summary>
public class ScoreSign : MonoBehaviour
{
	public TextMeshPro textMeshPro;
	public AnimationCurve colorCurve;
	public AnimationCurve scaleCurve;
	public AnimationCurve positionCurve;
	public float minScore;
	public float maxScore;

	public float verticalDisplacement;
	public float shortVerticalDisplacement;
	public float animationDuration;

	/// <summary>
	/// Initializes the score sign, applying the score, color, and starting the animation.
	/// </summary>
	/// <param name="score">The Score Value.</param>
	/// <param name="isSpecialShot">If set to <c>true</c> score sign will be green.</param>
	/// <param name="isGoal">If set to <c>true</c> score sign will be orange.</param>
	/// <param name="color">Color.</param>
	/// <param name="inCannon">If set to <c>true</c> use short vertical displacement</param>
	public void Initialize(int score, bool isSpecialShot, bool isGoal, Color color, bool inCannon)
	{
		textMeshPro.text = score.ToString();

		Color newColor = color;
		// Only the passed colour starts transparent, so the animation below fades it in.
		newColor.a = 0f;

		if (isSpecialShot)
		{
			// Special shots take priority over goals; both replace the passed colour with full
			// alpha.
			newColor = new Color(113/255f, 255/255f, 112/255f);
		}
		else if (isGoal)
		{
			newColor = new Color(230/255f, 115/255f, 0f);
		}

		textMeshPro.color = newColor;

		newColor.a = 0.25f;
		textMeshPro.GetComponent<MeshRenderer>().material.SetColor("_GlowColor", newColor);

		// The score is normalised between minScore and maxScore before the curve lookup. Equal
		// limits give a divide by zero.
		transform.localScale = Vector3.one * scaleCurve.Evaluate((score - minScore) / (maxScore - minScore));

		StartCoroutine(AnimateSign(animationDuration, inCannon ? shortVerticalDisplacement : verticalDisplacement));

		// The object is removed once the animation time has passed, so the coroutine needs no end
		// of its own.
		Destroy(gameObject, animationDuration);
	}

	IEnumerator AnimateSign(float maxTime, float yOffset)
	{
		float time = 0f;

		Color textColor = textMeshPro.color;
		float originalAlpha = textColor.a;
		Vector3 originalPosition = textMeshPro.transform.position;

		while (time < maxTime)
		{
			yield return null;

			time += Time.deltaTime;

			// The starting alpha fades out in a straight line while the curve adds up to the
			// remaining alpha. The curve is only read from 0 to 0.6 of its range.
			textColor.a = originalAlpha * (1f - time / maxTime) + colorCurve.Evaluate(time / maxTime * 0.6f) * (1 - originalAlpha);

			textMeshPro.color = textColor;

			textMeshPro.transform.position = originalPosition + Vector3.up * yOffset * positionCurve.Evaluate(Mathf.Clamp01(time / maxTime));
		}
	}
}
