/*
 * Keeps a world-space snow particle system inside a z band around this object. Each LateUpdate
 * copies the live particles, fades them near the band edges on high quality, shifts them sideways
 * by device tilt, wraps those that leave the band to the opposite edge, and writes them back. It
 * also checks the camera rig's local z against sectionsWithoutSnow. Inside such a section it
 * pauses the parent's CopyTransformLocalPos and parks the parent at one end of the section.
 */
using UnityEngine;

/// <summary>
/// This script needs to be on a parent game object containing a Unity particle system where
/// "World" simulation space is being used. Particles will loop around the editor-defined minOffsetZ
/// and maxOffsetZ bounds. This creates a seemingly infinite snow effect system perfect for levitating gameobjects in dream-like setting.
/// </summary>

[RequireComponent(typeof(ParticleSystem))]
public class SnowParticleField : MonoBehaviour
{
    #region Classes

	[System.Serializable]
	public class SectionWithoutSnow
	{
		/// <summary>
		/// Range of camera rig local z, start inclusive and end exclusive, in which snow is held
		/// back.
		/// </summary>
		public float startZ;
		public float endZ;
	}

	#endregion

    #region Private (or hidden) variables:

    ParticleSystem m_System;
	ParticleSystem.Particle[] m_Particles;
    Transform _transform;
    float val;
    int numParticlesAlive;

	#endregion




	#region Public (or editor exposed) variables:
	public float maxOffsetZ = 1.0f;
	public float minOffsetZ = -1.0f;
    public float buffer = 0.5f;
    public float accelerometerWeight = 0.1f;
    /// <summary>
    /// Awake clears this unless quality is HIGH, which turns off the edge fade.
    /// </summary>
    bool soft = true;

    [Space(10)]
	public SectionWithoutSnow[] sectionsWithoutSnow;
	public Transform camerarigTransform;
	bool sectionWithoutSnow;
	bool snowEmissionStopped;
	int sectionsWithoutSnowIndex;
	float camerarigLocalZ;
	CopyTransformLocalPos copyTransformLocalPos;
	Vector3 snowParentPosition;

    #endregion

    #region Monobehaviour Callbacks:

    void Awake() {
        if(AppConfig.Instance.Quality != QualityLevel.HIGH) {
            soft = false;
        }
        _transform = transform;

        copyTransformLocalPos = _transform.parent.GetComponent<CopyTransformLocalPos>();

		if(camerarigTransform == null)
			Debug.LogWarning("camerarigTransform is null (not assigned, see in the scene)");
    }

	void LateUpdate()
	{
        InitializeIfNeeded();

        numParticlesAlive = m_System.GetParticles(m_Particles);

        // Change only the particles that are alive
        for (int i = 0; i < numParticlesAlive; i++)
        {
            // Apply the soft field on the particle.
            if(soft) {
                // val is 0 in the middle of the band and rises to 1 over buffer units at either
                // edge. For example, with min -1, max 1 and buffer 0.5, a particle 0.75 above the
                // object gets 0.5 and is half faded, and one at 1 is fully clear.
                val = Mathf.Max(
                    Mathf.InverseLerp(minOffsetZ + buffer, minOffsetZ, m_Particles[i].position.z - _transform.position.z), 
                    Mathf.InverseLerp(maxOffsetZ - buffer, maxOffsetZ, m_Particles[i].position.z - _transform.position.z)
                );
                m_Particles[i].startColor = Color.Lerp(Color.white, Color.clear, val);
            }
            //Apply lateral movement
            m_Particles[i].position += new Vector3( Input.acceleration.x * accelerometerWeight, 0f, 0f);
            // Apply the particle field.
            if (m_Particles[i].position.z > (_transform.position.z + maxOffsetZ)) {
                // Particles past the far edge jump to the near edge and the reverse, keeping x and
                // y, so the band never empties.
                m_Particles[i].position = new Vector3(m_Particles[i].position.x, m_Particles[i].position.y, (_transform.position.z + minOffsetZ));
            } else if (m_Particles[i].position.z < (_transform.position.z + minOffsetZ)) {
                m_Particles[i].position = new Vector3(m_Particles[i].position.x, m_Particles[i].position.y, (_transform.position.z + maxOffsetZ));
            }
        }

        // Only numParticlesAlive entries are written back, so spare buffer slots are ignored.
        m_System.SetParticles(m_Particles, numParticlesAlive);


		// Handling particles emission when camerarig is in a section without snow (eg. during the intro
		// and in the middle of the trees while looking at the boss).
		// In addition, alignments parent with campos to make fall kinematic work in every directions.
		if(camerarigTransform != null && copyTransformLocalPos != null)
		{
			camerarigLocalZ = camerarigTransform.localPosition.z;
			sectionWithoutSnow = false;
			for(int i=0; i<sectionsWithoutSnow.Length; i++)
			{
				// The first matching section wins, and its index is kept for the parking step
				// below.
				if(camerarigLocalZ >= sectionsWithoutSnow[i].startZ && camerarigLocalZ < sectionsWithoutSnow[i].endZ)
				{
					sectionsWithoutSnowIndex = i;
					sectionWithoutSnow = true;
					break;
				}
			}
			
			// pause is toggled only on entering or leaving a section, not every frame.
			if(sectionWithoutSnow && !snowEmissionStopped)
			{
				copyTransformLocalPos.pause = true;
				snowEmissionStopped = true;
			}
			else if(!sectionWithoutSnow && snowEmissionStopped)
			{
				copyTransformLocalPos.pause = false;
				snowEmissionStopped = false;
			}
			
			if(snowEmissionStopped)
			{
				// The parent keeps the rig's x and y. Its z goes to the section start while the
				// rig is within the first 30% of the section, and to the section end otherwise.
				// For example, with a section from 100 to 200, a rig at 120 gives 100 and a rig at
				// 150 gives 200.
				snowParentPosition = camerarigTransform.localPosition;
                // We set z position to: the first third of section will move the snow parent at the start position of the section
                // and the later two third at the end position of the section.
                if (camerarigLocalZ < (sectionsWithoutSnow[sectionsWithoutSnowIndex].startZ + ((sectionsWithoutSnow[sectionsWithoutSnowIndex].endZ - sectionsWithoutSnow[sectionsWithoutSnowIndex].startZ) * 0.3f)))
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

    #endregion

    #region Custom private methods:

    void InitializeIfNeeded()
    {
		if(m_System == null)
            m_System = GetComponent<ParticleSystem>();

        // The buffer grows to maxParticles when needed, so GetParticles can return every live
        // particle.
        if (m_Particles == null || m_Particles.Length < m_System.maxParticles)
            m_Particles = new ParticleSystem.Particle[m_System.maxParticles];
	}
    #endregion
}
