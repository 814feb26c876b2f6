/*
 * Breakable object that can be linked to a parent MortalObject. From Start until OnDestroy it
 * listens for "ObjectDestroyed", and when the destroyed object is its parent it breaks with a
 * sound. Its own hits add hitPower, or one when hitPower is zero or less. It breaks on reaching
 * resistance. Editor gizmos mark the parent's position.
 */
using UnityEngine;

public class Icicle : MortalObject {

	public MortalObject parent;

	void OnDrawGizmos()
	{
		if(parent != null)
			Gizmos.DrawIcon(parent.transform.position - Vector3.forward * 1, "linkIcon");
	}

	void OnDrawGizmosSelected()
	{
		if(parent != null)
			Gizmos.DrawIcon(parent.transform.position - Vector3.forward * 1, "linkIconSelected");
	}

	protected override void Start()
	{
		base.Start();

		Messenger.AddListener<MortalObject>("ObjectDestroyed", OnObjectDestroyed);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger.RemoveListener<MortalObject>("ObjectDestroyed", OnObjectDestroyed);
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if(this._hits >= hitsResistance)
			return;
	
		// With resistance 3 and two hits taken, a hit of power 5 makes 7, which breaks it.
		if(hitPower <= 0)
			this._hits++;
		else
			this._hits += hitPower;
		
		Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);

		if(!this.illuminatedByBomb && ball != null)
		{
			CollisionEffect(ball, contactPoint);
			PlayBreakSound();
		}

		if(this._hits < hitsResistance)
		{
			GetHit();
		}
		else if(this._hits >= hitsResistance)
		{
			if(cover != null)
				cover.GetHit(ball, contactPoint);

			this._hitSent = true;
			Illuminate();
			Die();
		}
	}

	void OnObjectDestroyed(MortalObject parentObject)
	{
		if(this.parent == parentObject)
		{
			this._hits++;
			PlayBreakSound();
			Die();
		}
	}

	void PlayBreakSound()
	{
		if(SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.icicleBreak, 1f);
	}
}
