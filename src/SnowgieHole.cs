/*
 * Drives an ice-themed character through animator states and a scripted jump to a floor point,
 * listening for "GameWon" between Start and OnDestroy. Jump resets rotation, plays one of three
 * jump clips and starts a coroutine that moves the transform over 0.6 s with its box collider off.
 * On landing, the coroutine plays "IdleFloor" if the game is already won, otherwise it starts a
 * looping random idle. GameWon sets the won flag and, only when not mid-jump, stops that loop and
 * starts IdleWon, so a jump in progress defers to its own landing check. Hits are ignored.
 */
using UnityEngine;
using System.Collections;

public class SnowgieHole : Snowgie {

	Coroutine _randomIdle_c;

	#region implemented abstract members of Snowgie

	protected override void Start() {
		Messenger.AddListener( "GameWon", GameWon );
	}

	protected override void OnDestroy() {
		Messenger.RemoveListener( "GameWon", GameWon );
	}

	public override void Hit( Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0 ) {
	}

	public virtual void Show( float animTime = 1 ) {
		animator.Play( "Jump_In" );
		showParticles.Play();
	}

	public void IceIdle( float delay = 0 ) {

		// Only an exact zero delay triggers at once; any other value waits in a coroutine first.
		if ( delay == 0 ) {
			animator.enabled = true;
			animator.SetTrigger( "IceIdle" );
		}
		else {
			StartCoroutine( IceIdleDelayed( delay ) );
		}
	}
	
	IEnumerator IceIdleDelayed( float delay = 0 ) {
		yield return new WaitForSeconds( delay );

		animator.enabled = true;
		animator.SetTrigger( "IceIdle" );
	}

	/// <summary>
	/// The trigger fires now and the animator is switched off after the delay, freezing whatever
	/// pose it reached.
	/// </summary>
	public void IceIdleAndStop( float delay = 0 ) {
		animator.enabled = true;
		animator.SetTrigger( "IceIdle" );
		StartCoroutine( IceIdleAndStopAnimation( delay ) );
	}

	IEnumerator IceIdleAndStopAnimation( float delay = 0 ) {
		yield return new WaitForSeconds( delay );
		animator.enabled = false;
	}

	public void IceCaught() {
		// Sends the stop trigger so the idle loop is left, then jumps straight to the caught clip.
		animator.SetTrigger( "IceIdleStop" );
		animator.Play( "IceCaught" );
	}

	public override void Jump() {

		// Marks the jump so GameWon leaves the landing logic to JumpAnimation.
		_jumping = true;
		gameObject.transform.localRotation = Quaternion.identity;
		animator.SetTrigger( "IceIdleStop" );
		// The integer Random.Range excludes its upper bound, so this picks IceJump1 to IceJump3.
		animator.Play( "IceJump" + Random.Range( 1, 4 ) );

		StartCoroutine( JumpAnimation() );
	}

	IEnumerator JumpAnimation() {

		BoxCollider2D boxCollider2D = GetComponent< BoxCollider2D >();
		if ( boxCollider2D != null ) boxCollider2D.enabled = false;

		float timeAnim = 0.6f;
		float timeAnimAcum = 0;
		Vector3 originalPos = gameObject.transform.localPosition;
		// X is snapped to 0 and kept at 0 in the start point, so the path only moves in y and z.
		gameObject.transform.localPosition = new Vector3( 0, originalPos.y, originalPos.z );
		originalPos.x = 0;

		// Lerp jump point taking into account different ratio
		Vector3 destPos = new Vector3( 0, Mathf.Lerp(  -.63f, -.95f, Mathf.InverseLerp( 1.7777778f, 1.6f, Camera.main.aspect ) ), -15 );
			
		// The fraction runs from 0 toward 1; at 0.3 s it is 0.5, and the curve value at that
		// point, doubled, is added to y as the hop height.
		while ( timeAnimAcum < timeAnim ) {
			Vector3 newPos = Vector3.Lerp( originalPos, destPos, timeAnimAcum / timeAnim );
			newPos.y += runCurve.Evaluate( timeAnimAcum / timeAnim ) * 2;

			gameObject.transform.localPosition = newPos;

			timeAnimAcum += Time.deltaTime;
			yield return 0;
		}

		// The last frame's fraction stays below 1, so the end point is set exactly here.
		gameObject.transform.localPosition = destPos;

		if ( _gameWon ) {
			animator.Play( "IdleFloor" );
		}
		else _randomIdle_c = StartCoroutine( RandomIdle() );

		_jumping = false;
	}

	IEnumerator RandomIdle() {
		while ( true ) {
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo( 0 );
			if ( !stateInfo.IsName( "Idle" ) ) {
				// Waits the current clip's length plus 4 s, then cross-fades to Idle_Jump1 to
				// Idle_Jump6 over 0.05 s; while in "Idle" it just rechecks every frame.
				yield return new WaitForSeconds( stateInfo.length + 4.0f );
				string animation = "Idle_Jump" + Random.Range( 1, 7 );
				animator.CrossFadeInFixedTime( animation, 0.05f );
			}
			yield return 0;
		}
	}

	/// <summary>
	/// Moves from (0, 0, -10) to (1.42, 1.63, -10) with the same curved hop, growing from the
	/// current scale to 3.5 times unit scale under a fixed tilt.
	/// </summary>
	protected override IEnumerator JumpAndStopAnimation() {

		float timeAnim = 0.6f;
		float timeAnimAcum = 0;
		Vector3 originalPos = new Vector3( 0, 0, -10 );
		Vector3 destPos = new Vector3( 1.42f, 1.63f, -10 );
		Vector3 originalScale = transform.localScale;
		Vector3 destScale = Vector3.one * 3.5f;

		gameObject.transform.localRotation = Quaternion.Euler( new Vector3( 352, 8.8f, 0f ) );

		while ( timeAnimAcum <= timeAnim ) {
			Vector3 newPos = Vector3.Lerp( originalPos, destPos, timeAnimAcum / timeAnim );
			newPos.y += runCurve.Evaluate( timeAnimAcum / timeAnim ) * 2;

			gameObject.transform.localPosition = newPos;
			gameObject.transform.localScale = Vector3.Lerp( originalScale, destScale, timeAnimAcum / timeAnim );

			timeAnimAcum += Time.deltaTime;
			yield return 0;
		}

		gameObject.transform.localPosition = destPos;
		gameObject.transform.localScale = destScale;
	}

	public override void GameWon() {
		_gameWon = true;

		if ( !_jumping ) {
			// The handle is only set after a jump landed before the win, so it may still be null.
			if ( _randomIdle_c != null ) StopCoroutine( _randomIdle_c );

			StartCoroutine( IdleWon() );
		}
	}

	#endregion
}
