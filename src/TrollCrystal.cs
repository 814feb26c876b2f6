using UnityEngine;

public class TrollCrystalMemento : CollisionableObjectMemento
{
	public int hits;
}

/// <summary>
/// Crystal that steps through two looks over repeated hits and breaks on the next one.
/// </summary>
public class TrollCrystal : ImmortalObject
{
	public Sprite[] stateSprites;

	public float minimunHitTime = 1f;

	private float lastHitTime;

	private int _hits;

	public int GetActualHits {
		get {
			return _hits;
		}
	}

	public override void Hit (Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		// Avoid permanent hit of gembot
		if (Time.time - lastHitTime < minimunHitTime || (isGoal && GameMode.GameWon ()))
			return;
	
		lastHitTime = Time.time;
		// Hit power is forced to 0 whatever the caller passed.
		base.Hit (ball,contactPoint,incomingVelocity,0);
	}

	protected override void GetHit ()
	{
		Animator anim = GetComponent<Animator> ();

		// The hit after the danger animation destroys the crystal, once: _hits then stays at 3.
		_hits++;
		if (_hits == 1) {
			anim.Play ("TrollCrystalIlluminate");
		} else if (_hits == 2) {
			anim.Play ("TrollCrystalDanger");
		} else if (_hits == 3) {
			Messenger.Broadcast ("TrollCrystalDestroyed");
		} else {
			_hits = 3;
		}
	
		//Sound of hit
		if (SoundManager.Instance.GameSounds != null) {
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.trollCrystalBounce, 1f, 0f, null);
		}
	}

	protected override void OnSaveToMemento (Caretaker caretaker)
	{
		//Create the object memento
		TrollCrystalMemento memento = new TrollCrystalMemento ();
		//Set the defaults
		SpriteRenderer spriteRend = GetComponent<SpriteRenderer> ();
		Renderer ren = GetComponent<Renderer> ();
		if (spriteRend != null) {
			if (illuminated != null)
				memento.defaultSprite = spriteRend.sprite;
			else
				memento.defaultColor = spriteRend.color;
		} else if (ren != null) {
			memento.defaultTexture = GetComponent<Renderer> ().material.GetTexture ("_Diffuse");
		}
	
		//Properties of the current state
		memento.hits = _hits;
	
		//Add the object to the caretaker 
		caretaker.AddMemento (this, memento);
	}

	public override void RestoreFromMemento (Memento memento)
	{
		base.RestoreFromMemento (memento);
		TrollCrystalMemento trollMemento = memento as TrollCrystalMemento;
		_hits = trollMemento.hits;
		
		Animator anim = GetComponent<Animator> ();
		if (_hits == 0) {
			anim.Play ("Idle");
		} else if (_hits == 1) {
			// Normalized time 1 jumps straight to the end of the illuminate clip rather than
			// replaying it.
			anim.Play ("TrollCrystalIlluminate", 0, 1f);
		} else if (_hits == 2) {
			anim.Play ("TrollCrystalDanger");
		}
	}
}
