/*
 * Each hit only broadcasts "ObjectHit" and calls the empty GetHit hook. Explode does nothing.
 */
using UnityEngine;

public class ImmortalObject : IlluminableObject {
	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);
		GetHit();
	}

	protected virtual void GetHit()
	{}

	public override void Explode(Bomb bomb)
	{}
}
