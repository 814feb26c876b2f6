using UnityEngine;

/// <summary>
/// Ball that grows by growFactor at every bounce, up to maxGrowth times its initial scale.
/// </summary>
public class GrowingBall : Ball
{
	public float growFactor = 1.15f;
	public float maxGrowth = 2f;
	[HideInInspector]
	public Vector3 initialScale;

	protected override void Awake()
	{
		base.Awake();
		// A clone keeps the initial scale it was copied with.
		if (initialScale == Vector3.zero)
			initialScale = transform.localScale;
	}

	/// <summary>
	/// Takes over the growth of the ball this one replaces.
	/// </summary>
	public void SetState(Ball ball)
	{
		initialScale = InitialScaleOf(ball);
		transform.localScale = ball.transform.localScale;
	}

	protected override void OnBounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
	{
		base.OnBounce(objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
		Grow(this, initialScale, growFactor, maxGrowth);
	}

	public static Vector3 InitialScaleOf(Ball ball)
	{
		if (ball is GrowingBall)
			return (ball as GrowingBall).initialScale;
		if (ball is GrowingFireball)
			return (ball as GrowingFireball).initialScale;
		return ball.transform.localScale;
	}

	/// <summary>
	/// One growth step of a growing ball, with its sound; nothing once at full size.
	/// </summary>
	public static void Grow(Ball ball, Vector3 initialScale, float growFactor, float maxGrowth)
	{
		float growth = ball.transform.localScale.x / initialScale.x;
		if (growth >= maxGrowth)
			return;

		ball.transform.localScale = initialScale * Mathf.Min(growth * growFactor, maxGrowth);
		if (SoundManager.Instance != null && SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.growingBallGrows);
	}
}
