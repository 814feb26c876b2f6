// Stand-in for the Unity engine: the 2D rigid body, moved by velocity, gravity and forces at each fixed step (no solver).
namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
	public enum ForceMode2D { Force = 0, Impulse = 1 }
	public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }

	[System.Flags]
	public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

	public class Rigidbody2D : Component
	{
		Vector2 _velocity, force, movePosition;
		float _angularVelocity, torque, moveRotation, sleepTime, _inertia;
		bool hasMovePosition, hasMoveRotation, sleeping, started;

		public RigidbodyType2D bodyType { get; set; }
		public float gravityScale { get; set; } = 1f;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool simulated { get; set; } = true;
		public RigidbodyConstraints2D constraints { get; set; }
		public Vector2 centerOfMass { get; set; }
		public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;

		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}

		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
			set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
		}

		public Vector2 velocity
		{
			get { return _velocity; }
			set { _velocity = value; if (value != Vector2.zero) WakeUp(); }
		}

		public float angularVelocity
		{
			get { return _angularVelocity; }
			set { _angularVelocity = value; if (value != 0f) WakeUp(); }
		}

		/// <summary>
		/// This reads and writes the transform directly, so a set value shows at once. Unity's
		/// Rigidbody2D.position is the body's own pose, and a set value reaches the transform only
		/// after the next simulation step.
		/// </summary>
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
		}

		public Vector2 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		public float inertia
		{
			get
			{
				if (_inertia > 0f)
					return _inertia;
				// When inertia is unset, each collider adds a term from its world bounds (d²/8 for
				// a circle, (w²+h²)/12 for anything else), and the sum is scaled by mass. For
				// example, a 2×1 box with mass 3 gives 5/12×3 = 1.25. Unity instead uses each
				// shape's true outline and adds the shape's offset from the centre of mass.
				float i = 0f;
				foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
				{
					if (c.attachedRigidbody != this)
						continue;
					Vector3 s = c.bounds.size;
					i += c is CircleCollider2D ? s.x * s.x / 8f : (s.x * s.x + s.y * s.y) / 12f;
				}
				return i > 0f ? i * mass : mass;
			}
			set { _inertia = value; }
		}

		public void MovePosition(Vector2 position)
		{
			movePosition = position;
			hasMovePosition = true;
		}

		public void MoveRotation(float angle)
		{
			moveRotation = angle;
			hasMoveRotation = true;
		}

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (bodyType != RigidbodyType2D.Dynamic)
				return;
			if (mode == ForceMode2D.Impulse)
				_velocity += force / mass;
			else
				this.force += force;
			WakeUp();
		}

		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
		{
			Vector2 r = position - worldCenterOfMass;
			AddForce(force, mode);
			AddTorque(r.x * force.y - r.y * force.x, mode);
		}

		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
		{
			if (bodyType != RigidbodyType2D.Dynamic)
				return;
			if (mode == ForceMode2D.Impulse)
				_angularVelocity += torque / inertia * Mathf.Rad2Deg;
			else
				this.torque += torque;
			WakeUp();
		}

		public bool IsSleeping()
		{
			return sleeping;
		}

		public void Sleep()
		{
			sleeping = true;
			_velocity = Vector2.zero;
			_angularVelocity = 0f;
		}

		public void WakeUp()
		{
			sleeping = false;
			sleepTime = 0f;
		}

		internal void Step(float dt)
		{
			if (!started)
			{
				started = true;
				if (sleepMode == RigidbodySleepMode2D.StartAsleep)
					sleeping = true;
			}
			if (bodyType == RigidbodyType2D.Static)
				return;
			if (bodyType == RigidbodyType2D.Dynamic && !sleeping)
			{
				_velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
				_velocity *= 1f / (1f + dt * drag);
				if (torque != 0f)
					_angularVelocity += torque / inertia * Mathf.Rad2Deg * dt;
				_angularVelocity *= 1f / (1f + dt * angularDrag);
				if (sleepMode != RigidbodySleepMode2D.NeverSleep && _velocity.sqrMagnitude < 0.0001f && Mathf.Abs(_angularVelocity) < 2f)
				{
					sleepTime += dt;
					if (sleepTime >= 0.5f)
						Sleep();
				}
				else
					sleepTime = 0f;
			}
			force = Vector2.zero;
			torque = 0f;
			if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
				_velocity.x = 0f;
			if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
				_velocity.y = 0f;
			if (freezeRotation)
				_angularVelocity = 0f;
			bool moving = bodyType == RigidbodyType2D.Kinematic || !sleeping;
			if (hasMovePosition)
				position = movePosition;
			else if (moving && _velocity != Vector2.zero)
				position += _velocity * dt;
			if (hasMoveRotation)
				rotation = moveRotation;
			else if (moving && _angularVelocity != 0f)
				rotation += _angularVelocity * dt;
			hasMovePosition = hasMoveRotation = false;
		}
	}
}
