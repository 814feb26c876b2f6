/*
 * Emits single particles from this object's ParticleSystem in response to Messenger events. When
 * particles arrive, it emits at most one every 0.8 seconds. In branch 0 levels numbered below 2,
 * it also emits two particles, 1.5 seconds apart, on the second ball shot.
 */
using UnityEngine;

public class GoalGlowUI : MonoBehaviour
{
	private ParticleSystem _particles;
	private float _lastTime;
    private int ballsShot;

	void Start()
	{
		_particles = GetComponent<ParticleSystem>();
		Messenger.AddListener("TravellingParticlesArrived", OnTravellingParticlesArrived);
		if(Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number < 2)
		{
			Messenger.AddListener<GameObject>("BallShot", OnBallShot);
		}
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("TravellingParticlesArrived", OnTravellingParticlesArrived);
		// Uses the same level test as Start so that removal matches the listener that was added.
		// This relies on the selected level not changing in between.
		if(Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number < 2)
		{
			Messenger.RemoveListener<GameObject>("BallShot", OnBallShot);
		}
	}

	private void OnTravellingParticlesArrived()
	{
		// Throttles emission: arrivals closer than 0.8 seconds to the last emission are ignored.
		// With _lastTime starting at 0, an arrival at time 0.5 emits nothing.
		if(Time.time - _lastTime > 0.8f)
		{
			Emit();
			_lastTime = Time.time;
		}
	}

	private void OnBallShot(GameObject ball)
	{
        ballsShot++;

		// The check is for equality, so only the second shot triggers this. Later shots keep
		// counting but emit nothing.
		if(ballsShot == 2)
		{
			Emit();
			// Invoke calls Emit by its method name, so renaming Emit would silently stop this
			// second emission.
			Invoke("Emit",1.5f);
		}
	}

	private void Emit(){
		_particles.Emit(1);
	}
}
