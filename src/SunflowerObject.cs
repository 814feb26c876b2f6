/*
 * Models a flower that moves to the next state on each ball or bomb hit and widens its circle
 * collider over time to match. Hit advances the state enum by one, wrapping Opened back to Closed;
 * reaching Opened fires a shockwave and starts a spin that applies the new state after 0.5 s.
 * UpdateState sets the target radius and duration, and FixedUpdate lerps the collider toward it,
 * then re-enables hits. Save and restore carry only the state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class SunflowerObjectMemento : Memento {
	public SunflowerState state;
}

/// <summary>
/// Flower object.
/// </summary>
public class SunflowerObject : UnbreakableObject, IExplodeObject {

	public SunflowerState state;
	public Animator animator;
	public GameObject bombPrefab;
	public ParticleSystem bombParticles;
	CircleCollider2D _collider;
	float _oldRadius;
	float _accumTime;
	float _animTime;
	public bool explodeWhileOpened = true;
	List< int > _bombsExplodedIds;

	bool _interactable = true;
	public bool Interactable { get { return _interactable; } }
	float _newRadius = -1;

	void Awake() {
		_collider = GetComponent< CircleCollider2D >();
		_bombsExplodedIds = new List< int >();
	}

	public override void HideRenderers() {
		transform.localScale = Vector3.zero;
	}

	public override void ShowRenderers() {
		StartCoroutine( Scale() );

		UpdateState( true );
	}

	IEnumerator Scale() {
		float acumTime = 0;
		float animTime = .5f;

		while ( acumTime < animTime ) {
			acumTime += Time.deltaTime;
			transform.localScale = Vector3.Lerp( Vector3.zero, Vector3.one, acumTime / animTime );
			yield return 0;
		}

		transform.localScale = Vector3.one;
	}

	void UpdateState( bool force = false ) {
		animator.SetInteger( "State", ( int ) state );
		_newRadius = _collider.radius;
		if ( state == SunflowerState.Closed ) {
			if ( force ) animator.Play( "State_0" );
			_newRadius = .35f;
			_animTime = .7f;
		}
		else if ( state == SunflowerState.SemiOpened1 ) {
			if ( force ) animator.Play( "State_1" );
			_newRadius = .49f;
			_animTime = .5f;
		}
		else if ( state == SunflowerState.SemiOpened2 ) {
			if ( force ) animator.Play( "State_2" );
			_newRadius = 0.6f;
			_animTime = 0.4f;
		}
		else {
			_newRadius = 0.66f;
			_animTime = 0.4f;
		}
	}

	void FixedUpdate() {
		// Grows while the target is larger, but shrinks only toward the closed radius 0.35. From
		// 0.35 to 0.49 over 0.5 s, the radius is 0.42 after 0.25 s.
		if ( _newRadius > _collider.radius || _newRadius == .35f && _newRadius < _collider.radius ) {
			
			// A zero old radius marks a transition that has not started yet, so the starting
			// radius is captured once.
			if ( _oldRadius == 0 ) _oldRadius = _collider.radius;

			_accumTime += Time.deltaTime;
			_collider.radius = Mathf.Lerp( _oldRadius, _newRadius, _accumTime / _animTime );
		}
		else if ( _newRadius != 0 ) {

			// Once the target is reached, the radius is set exactly and every transition field is
			// zeroed so this branch runs only once.
			_collider.radius = _newRadius;
			_newRadius = _oldRadius = _accumTime = _animTime = 0;

			_interactable = true;
		}
	}

	public override void Hit( Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0 ) {
		// Hits are dropped until the current radius change finishes, and also in Opened when
		// explodeWhileOpened is off.
		if ( !_interactable || !explodeWhileOpened && state == SunflowerState.Opened ) return;

		_interactable = false;

		if ( state != SunflowerState.Opened ) {
			bombParticles.Play();
			animator.SetTrigger( "Hit" );
		}

		state = state == SunflowerState.Opened ? SunflowerState.Closed : ( SunflowerState ) ( ( int )state + 1 );
		// UpdateState is deferred to Spin for Opened, so the radius changes only after the spin
		// delay.
		if ( state == SunflowerState.Opened ) {
			BoostersManager.Shockwave( ball, bombPrefab, transform.position );
			StartCoroutine( Spin() );
		}
		else UpdateState();

		Messenger.Broadcast< SunflowerObject, Ball >( "SunflowerHit", this, ball );
	}

	IEnumerator Spin() {
		animator.ResetTrigger( "Hit" );
		animator.SetTrigger( "Spin" );

		yield return new WaitForSeconds( .5f );

		// Without explodeWhileOpened the flower stays Opened, and UpdateState targets radius 0.66.
		if ( explodeWhileOpened )
			state = SunflowerState.Closed;

		UpdateState();
	}

	public virtual void Explode( Bomb bomb ) {
		// Each bomb instance counts once, keyed by its instance id, and the hit is passed with no
		// ball.
		if ( !_bombsExplodedIds.Contains( bomb.GetInstanceID() ) ) {
			_bombsExplodedIds.Add( bomb.GetInstanceID() );
			Hit( null, Vector2.zero, Vector2.zero );
		}
	}

	protected override void OnSaveToMemento( Caretaker caretaker ) {
		
		// The Opened state is never recorded, so no memento is added for it.
		if ( state != SunflowerState.Opened ) {
			SunflowerObjectMemento m = new SunflowerObjectMemento();
			m.state = state;
			caretaker.AddMemento( this, m );
		}
	}

	public override void RestoreFromMemento( Memento memento ) {
		SunflowerObjectMemento m = memento as SunflowerObjectMemento;

		state = m.state;
		UpdateState( true );
	}
}
