using System.Collections;
using UnityEngine;

/// <summary>
/// Particle trail that flies from one point to another along an arc, sends
/// TravellingParticlesArrived when it gets there and is put away (deactivated, as pooled objects
/// are).
/// </summary>
public class TravellingParticles : MonoBehaviour
{
	public float travelTime = 0.8f;
	/// <summary>
	/// Sideways bulge of the arc, as a share of the distance.
	/// </summary>
	public float arc = 0.25f;

	public void Travel(Vector3 from, Vector3 to)
	{
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(Travelling(from, to));
	}

	IEnumerator Travelling(Vector3 from, Vector3 to)
	{
		Vector3 control = (from + to) / 2f + Vector3.Cross(to - from, Vector3.forward) * arc;
		for (float time = 0f; time < travelTime; time += Time.deltaTime)
		{
			float t = time / travelTime;
			transform.position = Vector3.Lerp(Vector3.Lerp(from, control, t), Vector3.Lerp(control, to, t), t);
			yield return null;
		}

		transform.position = to;
		Messenger.Broadcast("TravellingParticlesArrived");
		gameObject.SetActive(false);
	}
}
