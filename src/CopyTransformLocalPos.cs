using UnityEngine;

/// <summary>
/// Follows the local position of target every frame unless paused; while paused it stays where
/// SetLocalPosition puts it.
/// </summary>
public class CopyTransformLocalPos : MonoBehaviour
{
	public Transform target;
	public bool pause;

	void LateUpdate()
	{
		if (!pause && target != null)
			transform.localPosition = target.localPosition;
	}

	public void SetLocalPosition(Vector3 position)
	{
		transform.localPosition = position;
	}
}
