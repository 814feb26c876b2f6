using UnityEngine;

/// <summary>
/// Moves toward destination over timeToDestination seconds, optionally scaling. On arrival it
/// broadcasts particleInfo, stops its particle system and is destroyed timeToDie real seconds
/// later.
/// </summary>
public class TravelParticle : MonoBehaviour
{
    public Transform destination;
    public float timeToDestination = 1;
    public float timeToDie = 1;
    public string particleInfo;
    public bool scale;
    public float scaleFactor = 1;
    public bool paused;
    public bool smooth;

    float _elapsedTime;
    float _deathTime;

    Vector3 origin;
    Vector3 originScale;

    void Start()
    {
    }

    void Update()
    {
        if (destination != null && !paused)
        {
            // Zero elapsed time marks the first active frame, so the origin and scale are captured
            // when travel starts rather than in Start.
            if (_elapsedTime == 0)
            {
                origin = transform.position;
                originScale = transform.localScale;
            }
            _elapsedTime += Mathf.Clamp(Time.deltaTime, 0, timeToDestination);
            var t = _elapsedTime / timeToDestination;

            // With smooth, t is squared, so half the time covers only a quarter of the distance.
            transform.position = Vector3.Lerp(origin, destination.position, smooth ? t*t : t);
            if(scale)
            {
                transform.localScale = Vector3.Lerp(originScale, originScale * scaleFactor, smooth ? t * t : t);
            }

            if (t >= 1)
            {
                transform.position = destination.position;

                if (scale)
                {
                    transform.localScale = originScale * scaleFactor;
                }

                Messenger.Broadcast("TravelParticleArrived", particleInfo);

                if (GetComponent<ParticleSystem>() != null)
                {
                    GetComponent<ParticleSystem>().Stop();
                }

                // Death timing uses real time, so it ignores Time.timeScale. Clearing destination
                // ends the travel branch.
                _deathTime = Time.realtimeSinceStartup;
                destination = null;
            }
        }

        // _deathTime stays 0 until arrival. Nothing is destroyed while paused.
        if (!paused && timeToDie > 0 && _deathTime > 0 && Time.realtimeSinceStartup >= _deathTime + timeToDie)
        {
            Destroy(gameObject);
        }
    }

    public void Resume()
    {
        paused = false;
    }
}
