using UnityEngine;

/// <summary>
/// Particle effect whose particles are turned to face a hit's direction.
/// </summary>
public class RotableParticles : MonoBehaviour
{
	/// <summary>
	/// Turns the particles of every system of the effect to angle degrees.
	/// </summary>
	public void Rotate(float angle)
	{
		foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
			system.startRotation = angle * Mathf.Deg2Rad;
	}
}
