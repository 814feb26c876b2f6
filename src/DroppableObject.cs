using UnityEngine;

public class DroppableObject : PhysicsObject
{
	/// <summary>
	/// Shared by all instances and read once in Start, so later changes skip objects already
	/// started.
	/// </summary>
	public static float gravityScale = 1;	
	protected const float TIME_TO_START_PLAYING_SOUNDS = 2;

	public GameObject dieParticle;
	public GameObject boxParticle;

	/// <summary>
	/// MaxValue keeps the sound gate closed until Start runs.
	/// </summary>
	protected float _startTime = float.MaxValue;

	protected override void Start()
	{
		base.Start ();

		Messenger.AddListener("UndoFinished", OnUndoFinished);
		_startTime = Time.time;

		RigidBody.gravityScale = gravityScale;
	}

	protected override void OnDestroy()
	{
		Messenger.RemoveListener("UndoFinished", OnUndoFinished);
		base.OnDestroy();
	}

	protected override void OnTriggerEnter2D (Collider2D other)
	{
		if (other.gameObject.CompareTag ("Hole")) 
		{
			Messenger.Broadcast<DroppableObject> ("DroppableInTheHole", this);

			// The hole's x is mapped from the level limits to a -0.5..0.5 pan. The midpoint gives
			// 0.
			SoundManager.Instance.PlayFallIntoWaterSound (MathUtils.Remap (other.transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));

			if (dieParticle != null)
			{
				GameObject particles = (GameObject)Instantiate (dieParticle);
				// Places the particles at the collider's bottom edge, offset -10 on z.
				particles.transform.position = transform.position - new Vector3 (0, GetComponent<Collider2D> ().bounds.extents.y, 10);
				Destroy (particles, TIME_TO_START_PLAYING_SOUNDS);
			}
		}
	}

	protected override void Die()
	{
		base.Die();

		Messenger.Broadcast <DroppableObject, Ball> ("DroppableObjectDrop", this, null);
		// Throws if the category has no "dropPoints" entry.
		GameController.instance.scoreManager.AddScore((int)ScoreManager.GetDictionaryFromCategory(Category)["dropPoints"]);
	}

	protected override void PlayBounceSound (Vector2 incomingVelocity)
	{
		// Bounces in the first two seconds after Start stay silent.
		if (SoundManager.Instance == null || SoundManager.Instance.GameSounds == null || Time.time - _startTime < TIME_TO_START_PLAYING_SOUNDS) 
		{
			return;
		}

		// Checked from the highest speed down. Speeds below 1 play nothing.
		if (incomingVelocity.magnitude >= 9) {
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.hearts[0]);
		}
		else if (incomingVelocity.magnitude >= 6) {
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.hearts[0], 0.85f);
		}
		else if (incomingVelocity.magnitude >= 2.5f) {
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.hearts[1], 0.7f);
		}
		else if (incomingVelocity.magnitude >= 1) {
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.hearts[1], 0.3f);
		}
	}

	private void OnUndoFinished()
	{
		RigidBody.isKinematic = false;
	}

	public override void RestoreFromMemento (Memento memento)
	{
		// Kinematic during restore so physics cannot move the object. UndoFinished turns physics
		// back on.
		RigidBody.isKinematic = true;
		base.RestoreFromMemento (memento);
	}
}
