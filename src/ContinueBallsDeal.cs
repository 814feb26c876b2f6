/*
 * Fades this object's CanvasGroup toward a target alpha along a curve. The object starts fully
 * transparent, and repeated requests for the same target are ignored. When SimpleContinue is set
 * in the config, no fade starts and the alpha is left unchanged.
 */
using UnityEngine;
using System.Collections;

public class ContinueBallsDeal : MonoBehaviour {
    public AnimationCurve curve;
    public float time = 0.5f;
	/// <summary>
	/// Starts at -1, a value no real alpha target uses, so the first SetActive call always goes
	/// through.
	/// </summary>
	private float lastTarget = -1f;

    private CanvasGroup _canvasGroup;

    void Awake() {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0f;
    }

    public void SetActive(float target) {
		if (target == lastTarget) {
			return;
		}
        lastTarget = target;
		// Cancels any fade in progress, so the new fade starts from whatever alpha was reached.
		StopAllCoroutines();
		if (!AppConfig.Instance.SimpleContinue) StartCoroutine(ChangeCanvasGroupAlpha(target));
    }

    private IEnumerator ChangeCanvasGroupAlpha(float targetAlpha) {
        float accum = 0f;
        float originalAlpha = _canvasGroup.alpha;
        // The duration scales with the distance to cover: with time = 0.5, a fade from 0 to 1
        // takes 0.5 s and one from 0.5 to 1 takes 0.25 s. A zero distance gives a zero duration,
        // so the loop is skipped and the alpha is simply set.
        float _time = Mathf.Abs(targetAlpha - originalAlpha) * time;
        float progress = 0f;
        float timePercent = 1f / _time;
        while (accum < _time) {
            accum += Time.deltaTime;
            progress = accum * timePercent;
            _canvasGroup.alpha = Mathf.Lerp(originalAlpha, targetAlpha, curve.Evaluate(progress));
            yield return null;
        }
        _canvasGroup.alpha = targetAlpha;
    }
}
