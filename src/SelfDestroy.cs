using UnityEngine;

/// <summary>
/// Destroys its object timeToDie seconds after it starts.
/// </summary>
public class SelfDestroy : MonoBehaviour
{
	public float timeToDie = 1f;

	void Start()
	{
		Destroy(gameObject, timeToDie);
	}
}
