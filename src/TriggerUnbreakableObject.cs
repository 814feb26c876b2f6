/*
 * Tracks balls passing through a trigger collider. When "BallConverted" reports a converted ball,
 * the tracked reference is swapped for the new one, and a ball is dropped once it leaves the
 * trigger. Hit goes straight to GetHit.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof( Collider2D ) )]
public class TriggerUnbreakableObject : UnbreakableObject {

	protected List< Ball > _travellingBalls;

	#region implemented abstract members of BadElement
	protected override void Start() {
		base.Start();

		// The list exists only after Start, which OnBallConverted and OnTriggerExit2D both rely
		// on.
		_travellingBalls = new List< Ball >();

		Messenger.AddListener< Ball, Ball >( "BallConverted", OnBallConverted );
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		Messenger.RemoveListener< Ball, Ball >( "BallConverted", OnBallConverted );
	}

	protected override void OnBallConverted( Ball oldBall, Ball newBall ) {
		// Only balls already tracked are swapped, and the new ball goes to the end of the list.
		if ( _travellingBalls.Contains( oldBall ) ) {
			_travellingBalls.Remove( oldBall );
			_travellingBalls.Add( newBall );
		}
	}

	public override void Hit( Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0 ) {
        GetHit();
	}

	public override void OnTriggerExit2D( Collider2D other ) {

		Ball ball = other.GetComponent< Ball >();
		if ( ball != null && _travellingBalls.Contains( ball ) ) _travellingBalls.Remove( ball );
	}
	#endregion
}
