/*
 * Fades a tutorial shape in from transparent over half a second on Start. It plays the shape's
 * "Completed" animation when RevealEffect is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialShapes : MonoBehaviour {
	public	 GameObject			shape;
	private  Animator			shapeAnimator;

	// Use this for initialization
	void Start () {
		shape.GetComponentInChildren<Renderer>().material.SetFloat("_opacity", 0f);
		shapeAnimator = shape.GetComponentInChildren<Animator>();
		StartCoroutine(ShowShape_c());
	}

	private System.Collections.IEnumerator ShowShape_c() {
		Renderer rend = shape.GetComponentInChildren<Renderer>();
		float totalTime = 0.5f;
		float timeAcum = 0f;
		// This factor is 1/totalTime, so opacity ramps from 0 to 1; for example, 0.25 s gives 0.5.
		float totalTimePercent = 2;
		while(timeAcum < totalTime) {
			timeAcum += Time.deltaTime;
			rend.material.SetFloat("_opacity", timeAcum * totalTimePercent);
			yield return null;
		}
		// Sets opacity to exactly 1, since the last frame can overshoot it.
		rend.material.SetFloat("_opacity", 1f);
	}

	public virtual void RevealEffect() {
		shapeAnimator.Play("Completed");
	}
}
