using UnityEngine;

/// <summary>
/// A kind of "wind obstacle" object that will push away the ball depending on its trajectory when impacts the collider
/// </summary>
public class BranchesObject : UnbreakableObject {

	public Animator animator;
	public float impulseFactor = 1;
	public float maxVelocityMagnitude = 30;
	
	#region Private methods
	protected override void GetHit()
	{
		animator.Play("Bounce", 0, 0);
	}
	#endregion
	
	#region GameMode overrides
	public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity,
		Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		recalculatePrediction = true;
		
		// Only a ball falling faster than 1 unit per second is pushed. Otherwise the result is
		// zero and false is returned.
		if(incomingVelocity.y < -1)
		{
			// Incoming speed goes along the normal, scaled and capped. Speed 20 with impulseFactor
			// 2 gives 40, capped at 30.
			velocityResult = Vector2.ClampMagnitude(collisionNormal * incomingVelocity.magnitude * impulseFactor, maxVelocityMagnitude);
			return true;
		}
		else
		{
			velocityResult = new Vector2();
			return false;
		}
	}
	#endregion
}
