/*
 * Sends a ball that enters within maxEnterAngle of the enter direction out from the exit point,
 * along the exit direction at unchanged speed, after bounceDelay.
 */
using UnityEngine;

public class Horn : UnbreakableObject
{
	public Transform enterPosition;
	public Transform exitPosition;
	public float maxEnterAngle = 60;
	public float bounceDelay = 0.5f;

	public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		velocityResult = exitPosition.up * incomingVelocity.magnitude;
		recalculatePrediction = true;
		Vector2 enterDirection = enterPosition.up;
		// The ball must move against enterPosition.up. With maxEnterAngle 60, an approach 45
		// degrees off is accepted and one 70 degrees off is refused; the outputs are filled either
		// way.
		float angleWithDirection = Vector2.Angle(enterDirection, -incomingVelocity);
		return angleWithDirection < maxEnterAngle;
	}

	public override bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult)
	{
		positionResult = exitPosition.position;

		Vector2 enterDirection = enterPosition.up;
		float angleWithDirection = Vector2.Angle(enterDirection, -incomingVelocity);
		return angleWithDirection < maxEnterAngle;
	}

	public override float BounceDelay()
	{
		return bounceDelay;
	}
}
