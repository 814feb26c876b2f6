using UnityEngine;

/// <summary>
/// Moves one kinematic body for the Movements above or below it. A single Movement places it
/// directly (MoveAndRotateRigidbodySimple); combined Movements each add their part of a frame
/// (MoveByAccumulation) and the sum is applied once, in LateUpdate.
/// </summary>
public class AccumulatedRigidbodyMovement : MonoBehaviour
{
	public Vector2 originalPosition;
	public float originalRotation;
	/// <summary>
	/// Position the accumulated movements have reached.
	/// </summary>
	public Vector3 calculatedPosition;

	private float _calculatedRotation;
	private bool _moved;
	private Rigidbody2D _rigidbody;

	void Awake()
	{
		_rigidbody = GetComponent<Rigidbody2D>();
		originalPosition = transform.position;
		originalRotation = transform.eulerAngles.z;
		calculatedPosition = transform.position;
		_calculatedRotation = originalRotation;
	}

	public void MoveAndRotateRigidbodySimple(Vector2 position, float rotation, bool rotate = true)
	{
		_rigidbody.MovePosition(position);
		if (rotate)
			_rigidbody.MoveRotation(rotation);
	}

	/// <summary>
	/// Linear and swing movements send this frame's displacement; a rotation sends where it turns
	/// calculatedPosition to. rotation is always this frame's turn in degrees.
	/// </summary>
	public void MoveByAccumulation(Vector2 movement, float rotation, MovementType type)
	{
		if (type == MovementType.ROTATION)
			movement -= (Vector2)calculatedPosition;

		calculatedPosition += (Vector3)movement;
		_calculatedRotation += rotation;
		_moved = true;
	}

	void LateUpdate()
	{
		if (!_moved)
			return;

		_moved = false;
		_rigidbody.MovePosition(calculatedPosition);
		_rigidbody.MoveRotation(_calculatedRotation);
	}

	public void CopyAllValuesFromOther(AccumulatedRigidbodyMovement other)
	{
		originalPosition = other.originalPosition;
		originalRotation = other.originalRotation;
		calculatedPosition = other.calculatedPosition;
		_calculatedRotation = other._calculatedRotation;
		_moved = other._moved;
	}
}
