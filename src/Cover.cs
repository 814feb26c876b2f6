using UnityEngine;

/// <summary>
/// Base for covers that shield an object. A hit counts only when its contact point passes
/// HitInRange.
/// </summary>
public abstract class Cover : Originator, IExplodeObject, IScoreObject
{
	public string category = "default";
	public CollisionableObject collisionableObject;
	public PhysicsMaterial2D material;
	public GameObject deathParticles;
	public GameObject appearParticles;
	public Sprite curvedSprite;
	public bool limitedRange = true;
	[HideInInspector]
	public Vector2[] rangePoints =
	{
		new Vector2(-0.291435f, 0.2621326f),
		new Vector2(0.3080205f, 0.2621326f),
		new Vector2(0.3080205f, 0.03884125f),
		new Vector2(-0.291435f, 0.03884125f)
	};

	protected bool isActive = true;
	public string Category { get { return category; } }
	public bool IsActive { get { return isActive && gameObject.activeSelf; } }

	public virtual bool Bounce(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint,
		CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		if (HitInRange(contactPoint))
		{
			GetHit(ball, contactPoint);

			if (ball != null)
			{
				// Recorded only for in-range hits with a real ball, because GetHit may also be
				// called with a null ball.
				ball.keepCheckingCollisionsWith[collisionableObject] = Time.time;
			}
		}

		return BounceVelocityModifier(ball, collisionNormal, incomingVelocity, contactPoint, previousCurvedObject,
			out velocityResult, out recalculatePrediction);
	}

	public virtual bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity,
		Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult,
		out bool recalculatePrediction)
	{
		// Out-of-range contacts return false with a zero velocity and no prediction refresh.
		if (HitInRange(contactPoint))
		{
			// An assigned material takes the place of the wrapped object's own bounce.
			if (material != null)
			{
				velocityResult = PhysicsSimulation.CalculateBounceVelocity(collisionNormal, incomingVelocity, material);
				recalculatePrediction = true;

				return true;
			}

			return collisionableObject.BounceVelocityModifier(ball, collisionNormal, incomingVelocity, contactPoint,
				previousCurvedObject, out velocityResult, out recalculatePrediction);
		}

		velocityResult = Vector2.zero;
		recalculatePrediction = false;
		return false;
	}

	public abstract int GetScore(int rebounds);
	public abstract void GetHit(Ball ball, Vector2 contactPoint);
	public abstract void PlayHitSound();

	public virtual bool HitInRange(Vector2 contactPoint)
	{
		if (!limitedRange)
		{
			return true;
		}

		if (collisionableObject.Curve == null || collisionableObject.Index == null)
		{
			contactPoint = transform.InverseTransformPoint(contactPoint);
			// The comparisons are strict, so a contact exactly on an edge is out of range.
			return (contactPoint.x > rangePoints[0].x && contactPoint.x < rangePoints[2].x
					&& contactPoint.y < rangePoints[0].y && contactPoint.y > rangePoints[2].y);
		}

		// A curved object needs Index to have a value. The hit is judged by which side of its
		// spline piece the contact lies on.
		bool isInRange = SplineUtils.GetSide(contactPoint, collisionableObject.Curve.piecePoints[collisionableObject.Index.Value]) == 1;
		// Rotations strictly between 90 and 270 degrees flip the side. Exactly 90 or 270 is not
		// flipped.
		if (transform.localRotation.eulerAngles.z > 90)
		{
			if (transform.localRotation.eulerAngles.z < 270)
			{
				isInRange = !isInRange;
			}
		}

		return isInRange;
	}
	
	public abstract void Explode (Bomb bomb);
}
