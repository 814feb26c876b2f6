using UnityEngine;

/// <summary>
/// Fireball that also grows at every bounce or burn, as a GrowingBall does.
/// </summary>
public class GrowingFireball : Fireball
{
	public float growFactor = 1.15f;
	public float maxGrowth = 2f;
	[HideInInspector]
	public Vector3 initialScale;

	protected override void Awake()
	{
		base.Awake();
		if (initialScale == Vector3.zero)
			initialScale = transform.localScale;
	}

	/// <summary>
	/// Takes over the growth of the ball this one replaces.
	/// </summary>
	public void SetState(Ball ball)
	{
		initialScale = GrowingBall.InitialScaleOf(ball);
		transform.localScale = ball.transform.localScale;
	}

	protected override void OnBounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
	{
		base.OnBounce(objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
		GrowingBall.Grow(this, initialScale, growFactor, maxGrowth);
	}
}
