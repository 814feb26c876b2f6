/*
 * Places an aim icon over a target transform, steps through tutorial stages, and fades the
 * indicator visuals in or out. SetTutorialInitialStep copies the target's local x and y onto
 * aimIcon and schedules Reposition, which keeps following the target until its local point stops
 * changing. The later steps hide the aim icon and black overlay and show the point icon.
 * ChangeIconsColor runs as a coroutine that drives the alpha of both sprites, the particle start
 * colour and the line over time.
 */
using System.Collections;
using UnityEngine;

public class SuperAimTutorial : MonoBehaviour
{
	public Transform aimIcon;
	public Transform pointIcon;
	public GameObject blackTex;

	public SpriteRenderer ballIcon;
	public SpriteRenderer arrowIcon;

	public ParticleSystem indicatorBallHighlightParticles;
	public ParticleSystem arrowParticles;
	public LineRenderer line;

	private Transform iconSavedPosition;

	private Vector3 tempVector;


	public void SetTutorialInitialStep(Transform iconPosition)
	{
		// The z offset is added and then removed, so tempVector ends up holding the unadjusted
		// local point. Reposition compares against that point.
		iconSavedPosition = iconPosition;
		tempVector = transform.InverseTransformPoint(iconPosition.position);
		tempVector.z -= 0.1f;
		aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, aimIcon.localPosition.z);
		tempVector.z += 0.1f;
		pointIcon.gameObject.SetActive(false);


		Invoke("Reposition", 0.25f);
	}

	void Reposition()
	{
		// Runs again every 0.5 s while the target's point in this object's local space keeps
		// changing. It stops after the first check that finds no change.
		if (tempVector != transform.InverseTransformPoint(iconSavedPosition.position))
		{
			tempVector = transform.InverseTransformPoint(iconSavedPosition.position);
			tempVector.z -= 0.1f;
			aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, aimIcon.localPosition.z);
			tempVector.z += 0.1f;
			Invoke("Reposition", 0.5f);
		}
	}

	public void SetTutorialIntermediateStep()
	{
		aimIcon.gameObject.SetActive(false);
	}

	public void SetTutorialFinalStep()
	{
		aimIcon.gameObject.SetActive(false);
		blackTex.SetActive(false);

		pointIcon.gameObject.SetActive(true);
		if (SoundManager.Instance.GameSounds != null)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);
		}

		// Sets the physics step to 0.02 s, which is 50 fixed updates per second.
		Time.fixedDeltaTime = 0.02f;
	}

	public void EnableIndicator()
	{
		StartCoroutine(ChangeIconsColor(1f));
	}

	public void DisableIndicator()
	{
		StartCoroutine(ChangeIconsColor(0f));
	}

	public void DisableIndicatorInstant()
	{
		StartCoroutine(ChangeIconsColor(0f, 0f));
	}

	IEnumerator ChangeIconsColor(float target, float time = 0.35f)
	{
		float accum = 0f;
		float progress = 0f;
		Color color = Color.white;
		Color particlesColor = indicatorBallHighlightParticles.startColor;
		Color lineStart = Color.white;
		lineStart.a = 90f;
		Color lineEnd = Color.white;
		lineEnd.a = 10f;
		float lineColor1 = 0.3529412f;
		float lineColor2 = 0.039215688f;

		float originalAlpha = 0f;

		// Fading out goes from alpha 1 down to 0. Fading in goes from 0 up to target.
		if (target == 0f)
		{
			originalAlpha = 1f;
			arrowParticles.Stop(true);
		}
		else
		{
			arrowParticles.Play(true);
		}


		// For example, with time 0.35 and a first frame of 0.1 s, progress is about 0.286 when
		// fading in. Icon alpha is then 0.286, and the line start alpha is 0.3529 × 0.286, about
		// 0.101.
		while (accum < time)
		{
			accum += Time.deltaTime;
			progress = accum / time;

			color.a = Mathf.Lerp(originalAlpha, target, progress);
			particlesColor.a = color.a;

			if (target == 0f)
			{
				lineStart.a = Mathf.Lerp(lineColor1, target, progress);
				lineEnd.a = Mathf.Lerp(lineColor2, target, progress);
			}
			else
			{
				lineStart.a = Mathf.Lerp(0f, lineColor1, progress);
				lineEnd.a = Mathf.Lerp(0f, lineColor2, progress);
			}

			ballIcon.color = color;
			arrowIcon.color = color;
			indicatorBallHighlightParticles.startColor = particlesColor;
			line.SetColors(lineStart, lineEnd);

			yield return null;
		}

		// Writes the exact end values after the loop. With time 0 the loop never runs, so this
		// block makes the change instant.
		color.a = target;
		particlesColor.a = color.a;

		if (target == 0f)
		{
			lineStart.a = 0f;
			lineEnd.a = 0f;
		}
		else
		{
			lineStart.a = lineColor1;
			lineEnd.a = lineColor2;
		}

		ballIcon.color = color;
		arrowIcon.color = color;
		indicatorBallHighlightParticles.startColor = particlesColor;
		line.SetColors(lineStart, lineEnd);
	}
}
