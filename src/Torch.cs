/*
 * Models a torch whose GetHit goes straight to Die, which turns off its collider and fire, shows
 * smoke and, above medium quality, shows a score. A fireball hit marks the wood to burn. Burning
 * then runs a 1.5 s sequence that hides the sprite, stops the burn emission and deactivates the
 * object. Restoring from a memento clears burning and derives the collider and fire from the saved
 * hit count.
 */
using UnityEngine;
using System.Collections;

public class Torch : MortalObject {

	public ParticleSystem fireParticle;
	public GameObject smokeParticle;
	public GameObject burnWoodParticles;
	SpriteRenderer _myTorchSpriteRenderer;
	bool burnWood;

	public override bool IsAlive {
		get {
			// Alive means active and hit fewer times than hitsResistance.
			return gameObject.activeSelf && _hits < hitsResistance;
		}
	}

	public override void Hit( Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0 ) {

		if ( ball is Fireball ) {
			burnWood = true;
			// The renderer is cached only on fireball hits, which are also the only way burnWood
			// becomes true, so BurnWood always finds it set.
			if ( _myTorchSpriteRenderer == null ) _myTorchSpriteRenderer = GetComponent< SpriteRenderer >();
		}

		bool wasAlive = IsAlive;
		if ( wasAlive ) base.Hit( ball, contactPoint, incomingVelocity, hitPower );

		// A fireball on an already dead torch starts the burn here; for a live torch the burn
		// starts through Die.
		if ( burnWood && !wasAlive ) StartCoroutine( BurnWood() );
	}

	protected override void GetHit() {
		Die();
	}

	protected override void BounceSoundEffect( Vector2 contactPoint, Vector2 incomingVelocity ) {
		if ( SoundManager.Instance.GameSounds == null ) return;

		// Pans by hit position, from -0.5 at the level's left limit to 0.5 at its right.
		SoundManager.Instance.PlayOneShot( SoundManager.Instance.GameSounds.torchOff, 1, 
			MathUtils.Remap( contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f ) );
	}

	public override void Die( float delay = -1 ) {
		GetComponent< Collider2D >().enabled = false;
		fireParticle.Stop();
		smokeParticle.SetActive( true );

		// Personal score

		if ( Singleton< AppConfig >.Instance.Quality > QualityLevel.MEDIUM ) GameController.instance.scoreManager.ShowScore( transform.position, GetScore( 1 ) );

		if ( burnWood ) StartCoroutine( BurnWood() );
	}

	IEnumerator BurnWood() {
		burnWoodParticles.SetActive( true );
		yield return new WaitForSeconds( .5f );
		_myTorchSpriteRenderer.enabled = false;
		yield return new WaitForSeconds( .5f );
		var em = burnWoodParticles.GetComponent< ParticleSystem >().emission;
		em.enabled = false;
		yield return new WaitForSeconds( .5f );

		gameObject.SetActive( false );
	}

	public override void Illuminate() {}

	public override void RestoreFromMemento( Memento memento ) {
		MortalObjectMemento m = memento as MortalObjectMemento;

		_hits = m.hits;
		burnWood = false;

		// Recomputes aliveness from the restored count without the active check, so the collider
		// and fire follow the saved hits alone.
		bool isAlive = _hits < hitsResistance;

		GetComponent< Collider2D >().enabled = isAlive;
		if ( isAlive ) fireParticle.Play();
		else fireParticle.Stop();

		// A cached renderer means a fireball hit happened, so only then are the burn effects
		// reset.
		if ( _myTorchSpriteRenderer != null ) {
			_myTorchSpriteRenderer.enabled = true;
			if ( burnWoodParticles != null ) {
				burnWoodParticles.SetActive( false );
				var em = burnWoodParticles.GetComponent< ParticleSystem >().emission;
				em.enabled = true;
			}
		}

		base.RestoreFromMemento( memento );
	}
}
