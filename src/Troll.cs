/*
 * A ball-hittable object that flips between lit and unlit on each accepted hit, with a cooldown
 * between flips. It also saves that lit flag in a memento so the state can be restored later.
 */
using UnityEngine;

public class Troll : ImmortalObject
{
	public bool isIlluminated;

	public float minimunChangeTime = 1f;

	private const string ANIM_ILLUMINATED = "congrats2_anim_01";

	private const string ANIM_IDLE = "troll_idle1_anim_01";

	private float lastChanging;

	private Animation myAnimation;

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
	}

	public override void Hit (Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		// Hits are ignored after the game is won, or too soon after the last flip. With
		// minimunChangeTime 1, a flip at 3.0 blocks a hit at 3.5, but a hit at 4.0 passes because
		// 4.0 - 3.0 is not below 1.
		if (GameMode.GameWon () || Time.time - lastChanging < minimunChangeTime) {
			return;
		}
	
		// The ObjectHit message goes out only for accepted hits, before the flip.
		Messenger.Broadcast<CollisionableObject,Ball> ("ObjectHit", this, ball);

		lastChanging = Time.time;
	
		if (!isIlluminated) {
			Illuminate ();
		} else {
			Unilluminate ();
		}
	}

	public override void Illuminate ()
	{
		base.Illuminate ();
		isIlluminated = true;
	}

	public override void Unilluminate ()
	{
		base.Unilluminate ();
		isIlluminated = false;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();	
	}

	protected override void OnSaveToMemento (Caretaker caretaker)
	{
		// An inactive troll adds no memento, so the caretaker holds no entry for it.
		if (gameObject.activeSelf) {
			//Create the object memento
			TrollMemento memento = new TrollMemento ();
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
			memento.isIlluminated = isIlluminated;
			//Add the object to the caretaker 
			caretaker.AddMemento (this, memento);
		}
	}

	public override void RestoreFromMemento (Memento memento)
	{
		base.RestoreFromMemento (memento);
		TrollMemento trollMemento = memento as TrollMemento;
		isIlluminated = trollMemento.isIlluminated;
		
		// This calls Illuminate or Unilluminate rather than only setting the flag, so the base
		// class visuals match the restored state.
		if (isIlluminated)
			Illuminate ();
		else
			Unilluminate ();
	}
}
