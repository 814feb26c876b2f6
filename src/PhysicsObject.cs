using UnityEngine;

/// <summary>
/// Loose body on the board, moved by the physics engine and pushed by balls. Touching the floor
/// ends it: Die hides it (kept for undo).
/// </summary>
public abstract class PhysicsObject : Originator, IScoreObject
{
	public string category = "default";

	protected Rigidbody2D _rigidBody;
	protected Collider2D _collider;

	public Rigidbody2D RigidBody
	{
		get
		{
			if (_rigidBody == null)
				_rigidBody = GetComponent<Rigidbody2D>();
			return _rigidBody;
		}
	}

	public Collider2D Collider
	{
		get
		{
			if (_collider == null)
				_collider = GetComponent<Collider2D>();
			return _collider;
		}
	}

	public string Category
	{
		get { return category; }
	}

	/// <summary>
	/// Still falling or rolling: an active, awake, non-kinematic body faster than 0.1.
	/// </summary>
	public bool IsMoving
	{
		get
		{
			return gameObject.activeInHierarchy && !RigidBody.isKinematic && !RigidBody.IsSleeping() && RigidBody.velocity.magnitude > 0.1f;
		}
	}

	public virtual int GetScore(int rebounds)
	{
		return ScoreManager.DefaultScoreMethod(this, rebounds);
	}

	/// <summary>
	/// A ball's hit as an impulse at the contact point.
	/// </summary>
	public virtual void Push(Vector2 force, Vector2 point)
	{
		RigidBody.AddForceAtPosition(force, point, ForceMode2D.Impulse);
		PlayBounceSound(force / RigidBody.mass);
	}

	protected virtual void OnTriggerEnter2D(Collider2D other)
	{}

	protected virtual void OnCollisionEnter2D(Collision2D collision)
	{
		PlayBounceSound(collision.relativeVelocity);

		if (collision.gameObject.CompareTag("Floor"))
			Die();
	}

	protected virtual void PlayBounceSound(Vector2 incomingVelocity)
	{}

	protected virtual void Die()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Hidden (dead) objects save nothing, so an undo leaves them dead.
	/// </summary>
	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		if (!gameObject.activeSelf)
			return;

		PhysicsObjectMemento memento = new PhysicsObjectMemento();
		memento.position = transform.position;
		memento.rotation = transform.rotation.eulerAngles.z;
		caretaker.AddMemento(this, memento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		PhysicsObjectMemento physicsMemento = memento as PhysicsObjectMemento;
		transform.position = new Vector3(physicsMemento.position.x, physicsMemento.position.y, transform.position.z);
		transform.rotation = Quaternion.AngleAxis(physicsMemento.rotation, Vector3.forward);
		RigidBody.velocity = Vector2.zero;
		RigidBody.angularVelocity = 0f;
		gameObject.SetActive(true);
	}
}
