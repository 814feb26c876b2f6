/*
 * Turns particle emission on or off for this object's ParticleSystem and every ParticleSystem
 * under it, as one glow. The list of systems is built the first time it is read and cached after
 * that.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoalGlow : MonoBehaviour
{
	private List<ParticleSystem> _particleSystem;
	private ParticleSystem.EmissionModule _emissionModule;

	public List<ParticleSystem> Particles
	{
		get
		{
			// The list is built only once, so particle systems added under this object later are
			// not picked up.
			if (_particleSystem == null)
			{
				_particleSystem = new List<ParticleSystem>();
				// GetComponent returns null when this object has no ParticleSystem, which is why
				// both loops skip null entries.
				_particleSystem.Add(GetComponent<ParticleSystem>());
				_particleSystem.AddRange(GetComponentsInChildren<ParticleSystem>());
			}
			return _particleSystem;
		}
	}

	public void StartGlow()
	{
        for (int i = 0; i < Particles.Count; i++)
        {
            if (Particles[i] == null) continue;
            // EmissionModule is a struct that wraps the system. Setting enabled through this copy
            // still changes the system it came from.
            _emissionModule = Particles[i].emission;
            _emissionModule.enabled = true;
            // Resetting time to 0 restarts each system's playback from the beginning.
            Particles[i].time = 0;
        }
	}

	public void StopGlow()
	{
        for (int i = 0; i < Particles.Count; i++)
        {
            if (Particles[i] == null) continue;
            _emissionModule = Particles[i].emission;
            _emissionModule.enabled = false;
        }
	}
}
