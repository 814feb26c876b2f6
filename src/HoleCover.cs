using UnityEngine;

/// <summary>
/// Ice over a hole. hitsResistance counts the open state too, so hitsResistance - 1 hits open the
/// hole and a resistance of 1 is an open hole. Each state shows its own sprite (the last one is
/// the open hole). While showSnowgieCovers is set, a snowgie waits trapped under the ice and jumps
/// out when the hole opens.
/// </summary>
public class HoleCover : MortalObject
{
	public bool showSnowgieCovers;
	public Sprite[] stateSprites;

	private SnowgieHole _snowgie;
	private Vector3 _snowgiePosition;

	public override int GetLives
	{
		get { return hitsResistance - 1; }
	}

	public override bool IsAlive
	{
		get { return gameObject.activeInHierarchy && LivesLeft > 0; }
	}

	protected override void Start()
	{
		base.Start();

		_snowgie = GetComponentInChildren<SnowgieHole>(true);
		if (_snowgie != null)
			_snowgiePosition = _snowgie.transform.localPosition;

		Refresh();
		ResetSnowgie();
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if (LivesLeft <= 0)
			return;

		_lastHitPower = hitPower;
		_hits = Mathf.Min(GetLives, _hits + (hitPower <= 0 ? 1 : hitPower));

		Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);

		if (!illuminatedByBomb && ball != null)
			CollisionEffect(ball, contactPoint);

		if (SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(LivesLeft > 0 ? SoundManager.Instance.GameSounds.holeCoverCreak : SoundManager.Instance.GameSounds.holeCover);

		Refresh();
		Messenger.Broadcast("HoleHit");

		if (LivesLeft <= 0)
		{
			_hitSent = true;
			ShowDeathParticles();

			if (_snowgie != null && _snowgie.gameObject.activeSelf)
				_snowgie.Jump();

			Messenger.Broadcast<HoleCover>("HoleUncovered", this);
		}
	}

	/// <summary>
	/// Shows the sprite of the current state; only a closed hole blocks balls.
	/// </summary>
	private void Refresh()
	{
		if (_spriteRenderer != null && stateSprites != null && stateSprites.Length > 0)
			_spriteRenderer.sprite = stateSprites[Mathf.Clamp(stateSprites.Length - 1 - LivesLeft, 0, stateSprites.Length - 1)];

		Collider2D coverCollider = GetComponent<Collider2D>();
		if (coverCollider != null)
			coverCollider.enabled = LivesLeft > 0;
	}

	/// <summary>
	/// Puts the snowgie back under a closed hole, and hides it under an open one.
	/// </summary>
	private void ResetSnowgie()
	{
		if (_snowgie == null)
			return;

		_snowgie.gameObject.SetActive(showSnowgieCovers && LivesLeft > 0);
		if (_snowgie.gameObject.activeSelf)
		{
			_snowgie.transform.localPosition = _snowgiePosition;
			_snowgie.IceIdle();
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{
		base.RestoreFromMemento(memento);
		Refresh();
		ResetSnowgie();
	}
}
