using System;
using System.Collections;
using ElmeNex.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Level pedestal that fills the tree with snow and lights on completion, then drops its present
/// into place.
/// </summary>
public class ChristmasEventPedestal : EventPedestal
{
	public Animator presentCube;

	public ElsaAnimationController elsaAnimator;

	public GameObject elsaMagicParticles;

	public GameObject completedLevelParticles;

	public Material treeSnowMaterial;

	public Transform targetAnimationTransform;

	public AnimationCurve presentFallAnimationCurve;

	public float presentFallTime = 0.7f;

	public float totalAnimationTime = 2f;

	public float lightsAnimTime = 0.5f;

	public float snowFillLow;

	public float snowFillHigh = 1f;

	public Material[] lightsMaterials;

	public float lightsMinY;

	public GameObject textNumber;

	public GameObject explosionPresentParticles;

	public float explosionDelay = 1f;

	/// <summary>
	/// Static, so only the first matching pedestal sets the shared snow material on Start.
	/// OnDestroy resets it so a reloaded scene sets it again.
	/// </summary>
	protected static bool treeInitialized = false;

	public override void Start()
	{
		base.Start();
		if (!treeInitialized)
		{
			// Level 0 shows an empty tree. Otherwise only the pedestal whose number + 1 equals
			// currentLevel sets the snow: low while the win animation is still pending, high after
			// it.
			if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel == 0)
			{
				treeSnowMaterial.SetFloat("_ClipAmount", 0f);
				treeInitialized = true;
			}
			else if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel == number + 1)
			{
				if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.levelWon)
				{
					treeSnowMaterial.SetFloat("_ClipAmount", snowFillLow);
				}
				else
				{
					treeSnowMaterial.SetFloat("_ClipAmount", snowFillHigh);
				}
				treeInitialized = true;
			}
		}
	}

	private void OnDestroy()
	{
		treeInitialized = false;
	}

	public override void SetActiveState(bool active)
	{
		base.SetActiveState(active);
		if (!active)
		{
			textNumber.SetActive(value: false);
			presentCube.gameObject.transform.position = targetAnimationTransform.position;
		}
	}

	public override void SetActualLevelState(bool actualLevel)
	{
		base.SetActualLevelState(actualLevel);
	}

	public override void PrepareForCompleteLevelAnimation()
	{
		ChristmasLightsAnimation.enabledAnim = false;
		textNumber.SetActive(value: false);
		if (deactivableElements != null && deactivableElements.Count > 0)
		{
			foreach (GameObject deactivableElement in deactivableElements)
			{
				deactivableElement.SetActive(value: false);
			}
		}
		// The pedestal being completed drops the snow back to low so the fill starts from there.
		if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel == number)
		{
			treeSnowMaterial.SetFloat("_ClipAmount", snowFillLow);
		}
	}

	public override void PlayCompleteLevelAnimation()
	{
		StartCoroutine(CompleteLevelAnimation());
	}

	private IEnumerator CompleteLevelAnimation()
	{
		Material[] array = lightsMaterials;
		foreach (Material material in array)
		{
			material.SetFloat("_MinY", lightsMinY);
			material.SetFloat("_Alpha", 0f);
			material.SetFloat("_Fade", 1f);
		}
		if (inactiveElements != null && inactiveElements.Count > 0)
		{
			foreach (GameObject inactiveElement in inactiveElements)
			{
				inactiveElement.SetActive(value: true);
			}
		}
		yield return new WaitForSeconds(0.7f);
		elsaMagicParticles.SetActive(value: true);
		yield return StartCoroutine(elsaAnimator.DoPowerUp("Sunblast", delegate
		{
		}));
		float animTime = 0f;
		Vector3 presentStartPos = presentCube.gameObject.transform.position;
		if ((bool)completedLevelParticles)
		{
			completedLevelParticles.SetActive(value: true);
		}
		while (animTime < totalAnimationTime)
		{
			// Linear fill: with low 0, high 1 and 2 s, the value is 0.5 at 1 s.
			treeSnowMaterial.SetFloat("_ClipAmount", Mathf.Lerp(snowFillLow, snowFillHigh, animTime / totalAnimationTime));
			animTime += Time.deltaTime;
			yield return null;
		}
		yield return new WaitForSeconds(explosionDelay);
		if ((bool)explosionPresentParticles)
		{
			explosionPresentParticles.SetActive(value: true);
		}
		yield return new WaitForSeconds(0.1f);
		presentCube.SetTrigger("Idle");
		animTime = 0f;
		while (animTime < presentFallTime)
		{
			array = lightsMaterials;
			foreach (Material material2 in array)
			{
				// Alpha reaches 1 after 0.3 s and keeps rising. With a 0.7 s fall it passes values
				// up to about 2.3 until the loop ends and it is set to 1.
				material2.SetFloat("_Alpha", animTime / 0.3f);
			}
			// x moves linearly. y is an unclamped lerp from the target (curve 0) to the start
			// (curve 1), so a curve ending at 0 lands on the target.
			presentCube.gameObject.transform.position = new Vector3(Mathf.Lerp(presentStartPos.x, targetAnimationTransform.position.x, animTime / presentFallTime), Mathf.LerpUnclamped(targetAnimationTransform.position.y, presentStartPos.y, presentFallAnimationCurve.Evaluate(animTime / presentFallTime)), presentStartPos.z);
			animTime += Time.deltaTime;
			yield return null;
		}
		presentCube.gameObject.transform.position = targetAnimationTransform.position;
		presentCube.SetTrigger("Empty");
		SetActiveState(active: false);
		Material[] array2 = lightsMaterials;
		foreach (Material material3 in array2)
		{
			material3.SetFloat("_Alpha", 1f);
		}
		// The last level also reveals the reward pedestal at number + 1, which must be a
		// ChristmasEventRewardPedestal or the cast gives null.
		if (number == Singleton<EventsManager>.Instance.WeekendEvent.levels.Last().number)
		{
			StartCoroutine((EventScene.Instance.GetCheckPointPedestal(number + 1) as ChristmasEventRewardPedestal).AppearCoroutine());
		}
		yield return new WaitForSeconds(0.5f);
		animTime = 0f;
		while (animTime < 0.3f)
		{
			array = lightsMaterials;
			foreach (Material material4 in array)
			{
				material4.SetFloat("_Fade", Mathf.Lerp(1f, 0f, animTime / 0.3f));
			}
			animTime += Time.deltaTime;
			yield return null;
		}
		// Restarts the looping lights stopped in PrepareForCompleteLevelAnimation.
		ChristmasLightsAnimation.enabledAnim = true;
		EventScene.Instance.CompleteLevelAnimationFinished();
	}
}
