/*
 * On each hit landing before hits reach resistance, broadcasts "HoneyCollected" with the parent
 * object and the ball, then applies the normal hit.
 */
using UnityEngine;

public class HoneyObject : MortalObject {
	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if(this._hits >= hitsResistance)
			return;

		Messenger.Broadcast<GameObject, Ball>("HoneyCollected", transform.parent.gameObject, ball);
		base.Hit(ball, contactPoint, incomingVelocity, hitPower);
	}
}
