using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ball on fire. It burns through breakable pieces instead of bouncing off them: a meltable piece
/// is melted, any other is hit with all its lives, a flame drop falls from it, and the ball keeps
/// its velocity. Torches and unbreakable pieces bounce it as usual.
/// </summary>
public class Fireball : Ball
{
	public GameObject flameDrop;
	public int heat = 2;

	/// <summary>
	/// Pieces already burnt by this ball; passing on through them does nothing more.
	/// </summary>
	private List<GameObject> _burnt = new List<GameObject>();

	void OnEnable()
	{
		if (SoundManager.Instance != null)
			SoundManager.Instance.PlayFireLoop();
	}

	void OnDisable()
	{
		if (SoundManager.Instance != null)
			SoundManager.Instance.StopFireLoop();
	}

	/// <summary>
	/// Burns the piece the ball is passing through, once; hitPower as in CollisionableObject.Hit.
	/// </summary>
	public void GoingThroughObject(GameObject piece, int hitPower)
	{
		if (_burnt.Contains(piece))
			return;
		_burnt.Add(piece);

		CollisionableObject collisionable = piece.GetComponent<CollisionableObject>();
		if (collisionable != null && collisionable.IsCovered)
			collisionable.cover.GetHit(this, transform.position);

		Meltable meltable = piece.GetComponent<Meltable>();
		if (meltable != null)
		{
			meltable.Melt(heat);
			Messenger.Broadcast<Ball, GameObject>("CoverMelted", this, piece);
		}
		else if (collisionable != null)
		{
			collisionable.Hit(this, transform.position, lastVelocity, hitPower);
		}

		if (flameDrop != null)
		{
			FlameDrop drop = (Instantiate(flameDrop, piece.transform.position, Quaternion.identity) as GameObject).GetComponent<FlameDrop>();
			drop.toIgnore = piece;
			drop.parentFireball = this;
			drop.paintedColor = PaintedColor;
		}
	}

	protected override void OnBounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
	{
		if (objectHit is Torch || (!(objectHit is MortalObject) && objectHit.GetComponent<Meltable>() == null))
		{
			base.OnBounce(objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
			return;
		}

		recalculatePrediction = true;
		MortalObject mortal = objectHit as MortalObject;
		GoingThroughObject(objectHit.gameObject, mortal != null ? mortal.LivesLeft : 0);

		// Straight on: same velocity, and a simulated ball moves one step along it.
		SetVelocity(incomingVelocity);
		if (simulated)
			SetPosition((Vector2)transform.position + incomingVelocity * Time.fixedDeltaTime);
	}

	protected override void FallsIntoWater(Hole hole)
	{
		SoundManager.Instance.PlayFallIntoWaterSound(MathUtils.Remap(transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f), true);
		Instantiate(splashParticle, new Vector3(transform.position.x, GameController.instance.WaterSplashParticleRef.position.y, 0), Quaternion.identity);
	}
}
