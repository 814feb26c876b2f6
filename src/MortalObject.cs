using UnityEngine;

/// <summary>
/// Breakable piece. Each hit counts towards hitsResistance; the hit that reaches it lights the
/// piece and starts its death, which after timeToDie shows the death particles, announces
/// ObjectDestroyed and hides the piece (kept for undo).
/// </summary>
public abstract class MortalObject : IlluminableObject
{
	public int hitsResistance = 1;
	public GameObject deathParticles;
	public float timeToDie = 0.1f;

	protected int _hits;
	/// <summary>
	/// Power of the last hit as it was passed to Hit, so GetHit can undo that hit.
	/// </summary>
	protected int _lastHitPower;
	/// <summary>
	/// Set by the killing hit; later hits are ignored.
	/// </summary>
	protected bool _hitSent;
	/// <summary>
	/// True from Die until the delayed death has run or StopDying cancels it.
	/// </summary>
	protected bool _deathInvoked;

	public virtual int GetLives
	{
		get { return hitsResistance; }
	}

	public int GetCurrentHits
	{
		get { return _hits; }
	}

	public int LivesLeft
	{
		get { return Mathf.Max(0, GetLives - _hits); }
	}

	public bool IsDying
	{
		get { return _deathInvoked; }
	}

	public override bool IsAlive
	{
		get { return base.IsAlive && _hits < hitsResistance; }
	}

	protected virtual void Awake()
	{
		InitializeRenderers();
	}

	/// <summary>
	/// A power of zero or less counts as one hit; hits never pass hitsResistance.
	/// </summary>
	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if (_hitSent)
			return;

		_lastHitPower = hitPower;
		_hits = Mathf.Min(hitsResistance, _hits + (hitPower <= 0 ? 1 : hitPower));

		Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);

		// Bomb blasts and hits without a ball make no effect or sound.
		if (!illuminatedByBomb && ball != null)
		{
			CollisionEffect(ball, contactPoint);
			BounceSoundEffect(contactPoint, incomingVelocity);
		}

		if (_hits < hitsResistance)
		{
			GetHit();
		}
		else
		{
			// The cover goes with the piece it covers.
			if (IsCovered)
				cover.GetHit(ball, contactPoint);

			_hitSent = true;
			Illuminate();
			Die();
		}
	}

	/// <summary>
	/// A blast takes every life left at once, crediting the bomb's ball.
	/// </summary>
	public override void Explode(Bomb bomb)
	{
		Hit(bomb.ball, transform.position, Vector2.zero, hitsResistance - _hits);
	}

	/// <summary>
	/// Reaction to a hit that leaves the piece alive.
	/// </summary>
	protected virtual void GetHit()
	{}

	/// <summary>
	/// Starts (or restarts) the death: DelayedDeath runs after delay seconds, or timeToDie when
	/// delay is negative.
	/// </summary>
	public virtual void Die(float delay = -1)
	{
		_deathInvoked = true;
		CancelInvoke("DelayedDeath");
		Invoke("DelayedDeath", delay < 0f ? timeToDie : delay);
	}

	protected virtual void DelayedDeath()
	{
		_deathInvoked = false;
		ShowDeathParticles();
		Messenger.Broadcast<MortalObject>("ObjectDestroyed", this);

		gameObject.SetActive(false);
		if (_renderer != null && _renderer.gameObject.activeSelf)
			_renderer.gameObject.SetActive(false);
	}

	public void StopDying()
	{
		CancelInvoke("DelayedDeath");
		_deathInvoked = false;
	}

	protected virtual void ShowDeathParticles()
	{
		if (deathParticles == null)
			return;

		GameObject particles = Instantiate(deathParticles, transform.position, transform.rotation) as GameObject;
		Destroy(particles, 5f);
	}

	/// <summary>
	/// Bounce sound louder with speed and panned by where the piece was hit.
	/// </summary>
	protected virtual void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity)
	{
		if (SoundManager.Instance.GameSounds == null)
			return;

		SoundManager.Instance.PlayBounceSound(isGoal, Mathf.Clamp(incomingVelocity.magnitude / 12f, 0.4f, 1f),
			MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
	}

	/// <summary>
	/// The ball's bounce particles at the contact point.
	/// </summary>
	protected virtual void CollisionEffect(Ball ball, Vector2 contactPoint)
	{
		if (ball.bouncingParticle == null)
			return;

		GameObject particles = Instantiate(ball.bouncingParticle, contactPoint, Quaternion.identity) as GameObject;
		Destroy(particles, 2f);
	}

	/// <summary>
	/// Dead (inactive) pieces save nothing, so an undo leaves them dead.
	/// </summary>
	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		if (!gameObject.activeSelf)
			return;

		MortalObjectMemento memento = new MortalObjectMemento();
		if (_spriteRenderer != null)
		{
			if (_spriteRenderer.sprite != null)
				memento.defaultSprite = _spriteRenderer.sprite;
			else
				memento.defaultColor = _spriteRenderer.color;
		}
		else if (_spriteMeshRenderer != null)
		{
			memento.defaultSprite = _spriteMeshRenderer.sprite;
			memento.defaultColor = _spriteMeshRenderer.tint;
		}
		memento.isCovered = IsCovered;
		memento.illuminated = _illuminated;
		memento.hits = _hits;
		memento.hitSent = _hitSent;
		memento.deathInvoked = _deathInvoked;

		caretaker.AddMemento(this, memento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		StopDying();

		MortalObjectMemento mortalMemento = memento as MortalObjectMemento;
		_illuminated = mortalMemento.illuminated;
		_hits = mortalMemento.hits;
		_hitSent = mortalMemento.hitSent;

		if (mortalMemento.defaultSprite != null)
		{
			if (_spriteRenderer != null)
				_spriteRenderer.sprite = mortalMemento.defaultSprite;
			else if (_spriteMeshRenderer != null)
				_spriteMeshRenderer.sprite = mortalMemento.defaultSprite;
		}
		else if (mortalMemento.defaultTexture != null)
		{
			_renderer.material.SetTexture("_Diffuse", mortalMemento.defaultTexture);
		}
		else if (_spriteRenderer != null)
		{
			_spriteRenderer.color = mortalMemento.defaultColor;
		}

		if (!mortalMemento.isCovered && IsCovered)
			DeleteCover();

		Collider2D pieceCollider = GetComponent<Collider2D>();
		if (pieceCollider != null)
			pieceCollider.enabled = _hits < hitsResistance;

		gameObject.SetActive(true);
		if (_renderer != null && !_renderer.gameObject.activeSelf)
			_renderer.gameObject.SetActive(true);
	}
}
