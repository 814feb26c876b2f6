/*
 * Keeps snow particles in a Z band around this object, fades them near the band edges on high
 * quality, drifts them sideways with device tilt and wraps them to the other edge when they leave.
 * Each LateUpdate reads the particles, edits them and writes them back. It then checks the camera
 * rig's local Z against the no-snow sections: on entering one it sets the pause flag of the
 * parent's CopyTransformLocalPos and parks the parent at a section edge; on leaving it clears the
 * flag.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class SnowParticleField : MonoBehaviour
{
    [System.Serializable]
    public class SectionWithoutSnow {
        public float startZ;
        public float endZ;
    }

    private ParticleSystem m_System;
    private ParticleSystem.Particle[] m_Particles;

    Transform _transform;
    float val;
    int numParticlesAlive;

    /// <summary>
    /// Edge fading runs only when AppConfig quality is HIGH; Awake turns it off otherwise.
    /// </summary>
    private bool soft = true;

    [Space(10)]
    public SectionWithoutSnow[] sectionsWithoutSnow;

    public float maxOffsetZ = 1;
    public float minOffsetZ = -1;
    public float buffer = 0.5f;

    public Transform camerarigTransform;

    public float accelerometerWeight = 0.1f;

    /// <summary>
    /// snowEmissionStopped records whether the pause flag is set, so the flag is written only when
    /// the rig crosses into or out of a section.
    /// </summary>
    bool sectionWithoutSnow;
    bool snowEmissionStopped;
    int sectionsWithoutSnowIndex;
    float camerarigLocalZ;
    CopyTransformLocalPos copyTransformLocalPos;
    Vector3 snowParentPosition;

    void Awake()
    {
        if(Singleton<AppConfig>.Instance.Quality != QualityLevel.HIGH)
        {
            soft = false;
        }

        _transform = transform;
        copyTransformLocalPos = _transform.parent.GetComponent<CopyTransformLocalPos>();

        if(camerarigTransform == null)
        {
            Debug.LogWarning("camerarigTransform is null (not assigned, see in the scene)");
        }
    }

    void LateUpdate()
    {
        InitializeIfNeeded();

        numParticlesAlive = m_System.GetParticles(m_Particles);

        for (int i = 0; i < numParticlesAlive; i++)
        {
            if (soft)
            {
                // val is 0 in the middle of the band and rises to 1 over the last buffer units at
                // either end. With minOffsetZ -1 and buffer 0.5, a particle 0.75 behind the
                // transform gets 0.5 and is drawn half transparent.
                val = Mathf.Max(Mathf.InverseLerp(minOffsetZ + buffer, minOffsetZ, m_Particles[i].position.z - _transform.position.z),
                    Mathf.InverseLerp(maxOffsetZ - buffer, maxOffsetZ, m_Particles[i].position.z - _transform.position.z));
                m_Particles[i].startColor = Color.Lerp(Color.white, Color.clear, val);
            }
                       
            // The tilt offset is added once per frame and is not scaled by frame time.
            m_Particles[i].position += new Vector3( Input.acceleration.x * accelerometerWeight,0,0);

            // A particle past either edge stays alive and moves to the opposite edge with the same
            // X and Y, so the band stays filled as the object moves along Z.
            if (m_Particles[i].position.z > _transform.position.z + maxOffsetZ)
            {
                m_Particles[i].position = new Vector3(m_Particles[i].position.x, m_Particles[i].position.y, _transform.position.z + minOffsetZ);
            }
            else if (m_Particles[i].position.z < _transform.position.z + minOffsetZ)
            {
                m_Particles[i].position = new Vector3(m_Particles[i].position.x, m_Particles[i].position.y, _transform.position.z + maxOffsetZ);
            }
        }

        m_System.SetParticles(m_Particles, numParticlesAlive);

        if (camerarigTransform != null && copyTransformLocalPos != null)
        {
            camerarigLocalZ = camerarigTransform.localPosition.z;
            sectionWithoutSnow = false;
            for (int i = 0; i < sectionsWithoutSnow.Length; i++)
            {
                if (camerarigLocalZ >= sectionsWithoutSnow[i].startZ && camerarigLocalZ < sectionsWithoutSnow[i].endZ)
                {
                    sectionsWithoutSnowIndex = i;
                    sectionWithoutSnow = true;
                    break;
                }
            }

            if (sectionWithoutSnow && !snowEmissionStopped)
            {
                copyTransformLocalPos.pause = true;
                snowEmissionStopped = true;
            }
            else if (!sectionWithoutSnow && snowEmissionStopped)
            {
                copyTransformLocalPos.pause = false;
                snowEmissionStopped = false;
            }

            if (snowEmissionStopped)
            {
                snowParentPosition = camerarigTransform.localPosition;

                // The parent is parked at the section start while the rig is in the first 30% of
                // the section, and at the end otherwise. With startZ 10 and endZ 20, rig Z 12
                // gives 10 and rig Z 15 gives 20.
                if (camerarigLocalZ < sectionsWithoutSnow[sectionsWithoutSnowIndex].startZ + (sectionsWithoutSnow[sectionsWithoutSnowIndex].endZ - sectionsWithoutSnow[sectionsWithoutSnowIndex].startZ) * 0.3f )
                {
                    snowParentPosition.z = sectionsWithoutSnow[sectionsWithoutSnowIndex].startZ;
                }
                else
                {
                    snowParentPosition.z = sectionsWithoutSnow[sectionsWithoutSnowIndex].endZ;

                }
                copyTransformLocalPos.SetLocalPosition(snowParentPosition);
            }
        }
    }

    /// <summary>
    /// Fetches the ParticleSystem lazily and grows the buffer to maxParticles, because GetParticles
    /// copies no more particles than the array holds.
    /// </summary>
    private void InitializeIfNeeded()
    {
        if (m_System == null)
            m_System = GetComponent<ParticleSystem>();

        if (m_Particles == null || m_Particles.Length < m_System.maxParticles)
            m_Particles = new ParticleSystem.Particle[m_System.maxParticles];
    }
}
