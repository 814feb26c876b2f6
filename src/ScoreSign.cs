/*
 * Shows a score number that rises and fades, then destroys itself. Initialize sets the text,
 * colour, glow and a size scaled by the score, then starts AnimateSign. The object is destroyed
 * when that animation's duration ends.
 */
using UnityEngine;
using TMPro;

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

    public void Initialize(int score, bool isSpecialShot, bool isGoal, Color color, bool inCannon)
    {
        textMeshPro.text = score.ToString();
        Color newColor = color;
        // Plain scores start fully transparent. The special-shot and goal colours use the
        // three-argument Color constructor, so they start opaque.
        newColor.a = 0;

        if (isSpecialShot)
            newColor = new Color(0.445f, 1f, 0.438f);
        else if (isGoal)
            newColor = new Color(0.9f, 0.45f, 0f);

        textMeshPro.color = newColor;

        newColor.a = 0.25f;
        textMeshPro.GetComponent<MeshRenderer>().material.SetColor("_GlowColor", newColor);

        // The score is normalised between minScore and maxScore, which must differ. For example,
        // with min 10 and max 110, a score of 60 samples the curve at 0.5.
        transform.localScale = Vector3.one * scaleCurve.Evaluate((score - minScore) / (maxScore - minScore));

        StartCoroutine(AnimateSign(animationDuration, inCannon ? shortVerticalDisplacement : verticalDisplacement));

        Destroy(gameObject, animationDuration);
    }

    private System.Collections.IEnumerator AnimateSign(float maxTime, float yOffset)
    {
        float time = 0.0f;
        Color textColor = textMeshPro.color;
        float originalAlpha = textColor.a;
        Vector3 originalPosition = textMeshPro.transform.position;

        // The first yield comes before any change, so the sign keeps its start state for one
        // frame.
        while (time < maxTime)
        {
            yield return null;
            time += Time.deltaTime;

            // An opaque start fades linearly from 1 to 0. A transparent start takes its alpha from
            // colorCurve, which is sampled only from 0 to 0.6 of the curve.
            textColor.a = originalAlpha * (1 - time / maxTime) + colorCurve.Evaluate(0.6f * time / maxTime) * (1 - originalAlpha);

            textMeshPro.color = textColor;
            // The rise is clamped to the curve's 0–1 range, and its height is the short offset
            // when the score is in the cannon.
            textMeshPro.
                transform.position = originalPosition + Vector3.up * yOffset * positionCurve.Evaluate(Mathf.Clamp01(time / maxTime));
        }
    }
}
