using UnityEngine;
using System.Collections;

/// <summary>
/// Manage animation of continue balls deal canvasgroup
/// </summary>

public class ContinueBallsDeal : MonoBehaviour {

	public AnimationCurve curve;					//animation curve for animating with easing
	
	private CanvasGroup _canvasGroup;				//canvasgroup script
	private float lastTarget = -1;					//record last target
	
	public float time = 0.5f;						//animation time per unit
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake ()
	{
		_canvasGroup = GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0.0f;
	}
	
	/// <summary>
	/// Control deal acitve with animation
	/// </summary>
	/// <param name="target">Target alpha</param>
	public void SetActive(float target)
	{
		//skip when target did not change
		if(target == lastTarget)
			return;
			
		// Recording the target before stopping coroutines means a repeated call with the same
		// target is ignored even while the fade is still running.
		lastTarget = target;
		StopAllCoroutines();
		
		// With SimpleContinue set, running fades are still stopped but alpha stays where it is.
		if (!Singleton<AppConfig>.Instance.SimpleContinue)
			StartCoroutine(ChangeCanvasGroupAlpha(target));
	}
	
	/// <summary>
	/// Deal animation
	/// </summary>
	/// <returns>IEnumerator</returns>
	/// <param name="targetAlpha">Target alpha</param>
	private IEnumerator ChangeCanvasGroupAlpha(float targetAlpha)
	{
		float accum = 0.0f;
		float originalAlpha = _canvasGroup.alpha;
		// Duration scales with the alpha distance, e.g. 0 to 1 with time 0.5 takes 0.5 s, 0.6 to 1
		// takes 0.2 s.
		float _time = Mathf.Abs(targetAlpha - originalAlpha) * time;
		float progress = 0.0f;
		// If the target equals the current alpha, _time is 0 and this divides by zero, but the
		// loop never runs.
		float timePercent = 1.0f / _time;
		
		while (accum < _time) 
		{	
			accum += Time.deltaTime;
			progress = accum * timePercent;
			_canvasGroup.alpha = Mathf.Lerp(originalAlpha, targetAlpha, curve.Evaluate(progress));
			yield return null;
		}
		
		// Snaps to the exact target, since the last frame can overshoot the curve's end.
		_canvasGroup.alpha = targetAlpha;
	}
}
