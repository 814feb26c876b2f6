/*
 * Loops a tutorial hand and cursor from a bomb's position toward a destination. Each frame, a
 * position curve and an alpha curve are evaluated on a shared progress value. OnBombAdded must run
 * first, because it caches the transform, end point and bomb that the coroutine reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutoSunBlastHandMovement : MonoBehaviour {
	public	 AnimationCurve	moveCurve, alphaCurve;
	[Range(0.1f,2)]
	public	 float			moveSpeed = 0.5f;
	private	 Transform		myTransform;
	private  Transform		_bomb;
	private	 Vector3		startPos, endPos;
	public   Transform		tutorialParent, destination;
	public	 SpriteRenderer hand, cursor;

	void Start () {
		// The loop starts here only if OnBombAdded ran before Start. Otherwise StartAnimation has
		// to launch it.
		if(_bomb != null)
			StartCoroutine(MoveHand());
	}

	public void OnBombAdded(GameObject bomb) {
		myTransform = transform;
		endPos = destination.localPosition;
		_bomb = bomb.transform;
	}

	public void StartAnimation() {
		StartCoroutine(MoveHand());
	}

	private IEnumerator MoveHand() {
		float progress = 0f;
		Color currentColor = Color.white;
		while(true) {
			// At the start of each cycle, the start point is re-read from the bomb's current world
			// position and converted into tutorialParent's local space, so the hand follows a
			// moving bomb.
			if(progress == 0) {
				startPos = tutorialParent.InverseTransformPoint(_bomb.position);
				startPos.z = -21;
			}
			// With moveSpeed 0.5, one cycle lasts about 2 seconds.
			progress += Time.deltaTime*moveSpeed;
			myTransform.localPosition = Vector3.Lerp(startPos, endPos, moveCurve.Evaluate(progress));
			currentColor.a = alphaCurve.Evaluate(progress);
			hand.color = currentColor;
			cursor.color = currentColor;
			// Progress can overshoot 1 slightly on the last frame of a cycle. Resetting it to 0
			// makes the next frame pick up a fresh start point.
			if(progress >= 1) {
				progress = 0;
			}
			yield return null;
		}
	}
}
