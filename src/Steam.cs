/*
 * Toggles its sprite and collider on and off through alternating Invoke calls of onTime and
 * offTime, starting hidden; eternal objects skip the cycle entirely.
 */
using UnityEngine;

public class Steam : UnbreakableObject {

	public float offTime;
	public float onTime;
	public bool eternal;
	Collider2D _collider;

	protected override void Start() {
		base.Start();

		if ( eternal ) return;

		_collider = GetComponent< Collider2D >();
		SteamOff();
	}

	void SteamOn() {
		_spriteRenderer.enabled = true;
		_collider.enabled = true;
		Invoke( "SteamOff", onTime );
	}

	void SteamOff() {
		_spriteRenderer.enabled = false;
		_collider.enabled = false;
		Invoke( "SteamOn", offTime );
	}

}
