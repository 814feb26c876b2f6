using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChristmasEventRewardPedestal : RewardPedestal
{
	public ChristmasEventCollectAnimation collectAnimation;

	public Renderer snowflakeRenderer;

	protected Material snowflakeMaterialInstance;

	private bool hasAppeared;

	public override void Start()
	{
		base.Start();
		if (snowflakeMaterialInstance == null)
		{
			// Renderer.material returns a per-renderer copy, so fading it leaves the shared
			// material asset untouched.
			snowflakeMaterialInstance = snowflakeRenderer.material;
		}
		// The snowflake stays fully faded until AppearCoroutine has run.
		if (!hasAppeared)
		{
			snowflakeMaterialInstance.SetFloat("_Fade", 1f);
		}
	}

	protected override IEnumerator OpenCoroutine()
	{
		clickParticles.SetActive(value: true);
		collectAnimation.StartAnimation();
		yield return null;
	}

	public IEnumerator AppearCoroutine()
	{
		hasAppeared = true;
		float elapsedTime = 0f;
		// If completedAnimationTime is zero or less, this jumps straight to the final value.
		while (elapsedTime < completedAnimationTime)
		{
			snowflakeMaterialInstance.SetFloat("_Fade", Mathf.Lerp(1f, 0f, elapsedTime / completedAnimationTime));
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		snowflakeMaterialInstance.SetFloat("_Fade", 0f);
	}
}
