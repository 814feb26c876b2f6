using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Moves this object along the cannon's trajectory points and loops back to the start. Emission
/// depends on how much the trajectory's end point moved since the last frame.
/// </summary>
public class TraverseTrajectory : MonoBehaviour
{
    public float speed = 20;
    public float offset;

    public float opaqueDeltaPos = 0.001f;
    public float transparentDeltaPos = 0.01f;

    public bool faceDirection;

    private TrajectoryDrawer drawer;
    private ParticleSystem[] particleSystems;
    private ParticleSystem.Particle[] particles;
    /// <summary>
    /// The integer part is the index of the segment's end point and the fraction is the blend
    /// within the segment. It starts at 1 so that index − 1 is valid. offset shifts where this
    /// follower starts.
    /// </summary>
    private float fIndex = 1;

    Transform _transform;

    bool disabledEmission;

    Vector2 lastPosition;
    Vector2 newPosition;

    ParticleSystem.EmissionModule em;

    float deltaPos;

    Color transparentWhite = new Color(1, 1, 1, 0);

    void Start()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        particles = new ParticleSystem.Particle[0];
        fIndex += offset;
        StartCoroutine(WaitForDrawerInit());
        _transform = transform;
    }

    /// <summary>
    /// Update does nothing until the drawer has been taken from GameController.
    /// </summary>
    private IEnumerator WaitForDrawerInit()
    {
        while(GameController.instance == null)
            yield return new WaitForSeconds(0.1f);

        drawer = GameController.instance.cannon.drawer;
    }

    void Update()
    {
        if (drawer == null) return;
        var points = drawer.CurrentDrawerPoints;
        if (points == null || points.Count == 0) return;

        // Past the last point, the position jumps back to the first point with emission off.
        if ((int)fIndex >= points.Count)
        {
            fIndex = 1;
            newPosition = points[0];

            disabledEmission = true;
            for (var i = 0; i < particleSystems.Length; i++)
            {
                em = particleSystems[i].emission;
                em.enabled = false;
            }
        }
        else
        {
            // An fIndex of 2.25 gives a point a quarter of the way from point 1 to point 2.
            newPosition = Vector2.Lerp(points[(int)fIndex - 1], points[(int)fIndex], Mathf.Repeat(fIndex, 1));
            // The distance the trajectory's last point moved since the previous frame shows how
            // fast the aim is changing.
            deltaPos = ((Vector2)points[points.Count - 1] - lastPosition).magnitude;

            // Above transparentDeltaPos, emission is turned off.
            if (deltaPos > transparentDeltaPos)
            {
                disabledEmission = true;
                for (var i = 0; i < particleSystems.Length; i++)
                {
                    em = particleSystems[i].emission;
                    em.enabled = false;
                    if (particles.Length < particleSystems[i].particleCount)
                        particles = new ParticleSystem.Particle[particleSystems[i].particleCount];
                    var numParticlesAlive = particleSystems[i].GetParticles(particles);
                    // Reduce lifetime of particles to 0 
                    for (var j = 0; j < numParticlesAlive; j++)
                    {
                        particles[j].lifetime = 0;
                    }
                    particleSystems[i].SetParticles(particles, numParticlesAlive);
                }
            }
            else if (deltaPos > opaqueDeltaPos)
            {
                // Between the two thresholds, new particles start more transparent the faster the
                // aim moves. With 0.001 and 0.01, a deltaPos of 0.0055 gives half alpha.
                if (disabledEmission)
                {
                    disabledEmission = false;
                    for (var i = 0; i < particleSystems.Length; i++)
                    {
                        em = particleSystems[i].emission;
                        em.enabled = true;
                        particleSystems[i].startColor = Color.clear;
                    }
                }
                for (var i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].startColor = Color.Lerp(Color.white, transparentWhite, Mathf.InverseLerp(opaqueDeltaPos, transparentDeltaPos, deltaPos));
                }
            }
            else
            {
                // Below opaqueDeltaPos, emission is switched back on at full white, but only once
                // after it was disabled.
                if (disabledEmission)
                {
                    disabledEmission = false;
                    for (var i = 0; i < particleSystems.Length; i++)
                    {
                        em = particleSystems[i].emission;
                        em.enabled = true;
                        particleSystems[i].startColor = Color.white;
                    }
                }
            }
        }

        if (faceDirection)
        {
            // Faces from the current position toward the new one, with z taken as 0.
            var angleVector = (Vector3)(newPosition - (Vector2)_transform.position);
            if(angleVector != Vector3.zero)
            {
                _transform.rotation = Quaternion.LookRotation(angleVector);
            }
        }

        _transform.position = newPosition;
        // Stored after the move so that the next frame's deltaPos is measured against this frame's
        // end point.
        lastPosition = points[points.Count - 1];

        // speed counts points per second, so 20 advances one segment every 0.05 s.
        fIndex += Time.deltaTime * speed;

    }
}
