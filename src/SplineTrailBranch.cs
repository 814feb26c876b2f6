/*
 * Shows progress along one map branch and plays its unlock animation. On CameraDrag,
 * UpdateTrailPosition maps the main trail's distanceInPath into this branch's own 0 to 1 trail
 * position. On UnveilBranch with this branch number it runs AppearAnimation. That sweeps a
 * particle trail along the spline, pops each level node in with particles and firework sounds,
 * highlights the chest, and broadcasts BranchUnlockAnimationEnded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controls the unveil of the branch and the tracking between the dragging of the camera and
/// the progress along its spline
/// </summary>
[RequireComponent(typeof(SplineTrail))]
public class SplineTrailBranch : MonoBehaviour 
{
    #region Public variables
    /// <summary>
    /// The branch to control
    /// </summary>
    public int branch;

    /// <summary>
    /// The distance along the trail of the main track corresponding to the reveal of the first node on this branch
    /// </summary>
    public float startDistance;

    /// <summary>
    /// The distance along the trail of the main track corresponding to the reveal of the last node on this branch
    /// </summary>
    public float endDistance;

    public GameObject unlockParticles;
    public GameObject unlockTrail;
    public GameObject chestParticles;
    public string chestName;
    #endregion

    #region Private variables
    /// <summary>
    /// Cached animation curve to compute camera z position in the path
    /// </summary>
    AnimationCurve zCurve;

    /// <summary>
    /// The z of the camera on the path at its initial position, it is used to set a starting point for the curve
    /// </summary>
    float pathCameraStartZ;

    /// <summary>
    /// The z of the camera on the path at its final position, it is used to set a ending point for the curve
    /// </summary>
    float pathCameraEndZ;

    /// <summary>
    /// Distance in the z axis of the camera over the path
    /// </summary>
    float pathCameraLengthZ;

    /// <summary>
    /// Distance in the z axis of the camera form its first position
    /// </summary>
    float cameraStartZ;

    /// <summary>
    /// Reference to the branch spline
    /// </summary>
    SplineTrail splineTrail;

    /// <summary>
    /// Reference to the main trail
    /// </summary>
    SplineTrailCameraFollow mainTrail;

    /// <summary>
    /// True from Unveil until the end of AppearAnimation. While it is set, drag updates leave the
    /// trail at 1.
    /// </summary>
    bool appearing = false;

	ParticleSystem appearParticles;

	/// <summary>
	/// Divides the sweep duration. It also makes each node grow over a quarter of the sweep after
	/// the trail reaches it.
	/// </summary>
	const float appearNodeScaleSpeed = 4;

    #endregion

    #region MonoBehaviour callbacks

    void Awake()
    {
        if (gameObject.activeInHierarchy)
        {
            Messenger.AddListener("CameraDrag", UpdateTrailPosition);
            Messenger.AddListener<int>("UnveilBranch", Unveil);
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("CameraDrag", UpdateTrailPosition);
        Messenger.RemoveListener<int>("UnveilBranch", Unveil);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Update the branch trail position based on the main trail position
    /// </summary>
    public void UpdateTrailPosition()
    {
        if (splineTrail == null)
            splineTrail = GetComponent<SplineTrail>();

        if (mainTrail == null)
            mainTrail = FindObjectOfType<SplineTrailCameraFollow>();

        if (!appearing) 
		{
			// The branch's first level decides whether it shows progress. Missing data or an
			// unavailable level puts the trail at 0.
			LevelData level = Level.Instance.GetLevel(1, branch);
			if(level == null)
			{
				splineTrail.Position = 0;
				return;
			}
            // For example, startDistance 100, endDistance 300 and distanceInPath 200 give 0.5.
            // Before 100 the result stays 0, and after 300 it stays 1.
            splineTrail.Position = level.IsAvailable() ? Mathf.Clamp01(MathUtils.Remap(mainTrail.distanceInPath, startDistance, endDistance, 0, 1)) : 0;
        }
    }

    /// <summary>
    /// Static, so it is shared by every branch. It counts down as explosions play, which makes the
    /// sound index climb.
    /// </summary>
    private static int fireworkIndex = 0;

    public void Unveil(int branchToUnveil)
    {
        if (branchToUnveil == branch)
        {
            appearing = true;
            StartCoroutine(AppearAnimation());
        }
    }

    #endregion
    
    #region Private methods

    /// <summary>
    /// Runs the animations of nodes and connectors appearing in the trail
    /// </summary>
    /// <returns>Wait for animation stop</returns>
    IEnumerator AppearAnimation()
    {
        if(splineTrail == null)
            splineTrail = GetComponent<SplineTrail>();

        appearParticles = ((GameObject)Instantiate(unlockTrail)).GetComponent<ParticleSystem>();
        appearParticles.gameObject.SetActive(false);

        List<LevelNode> branchNodes = new List<LevelNode>();

        LevelNode tmpNode = null;
        int j = 1;
        // Walks level numbers from 1 until level data runs out. Only nodes present on the map are
        // collected, and each is shrunk to zero scale so it can pop in.
        while(Level.Instance.GetLevel(j, branch) != null)
        {
            tmpNode = MapController.instance.GetNode(new Level.LevelIndex(j, branch));
            if(tmpNode != null)
            {
                tmpNode.transform.localScale = Vector3.zero;
                branchNodes.Add(tmpNode);
            }
            tmpNode = null;
            j++;
        }

        // Position is 1f on track, though spline positions are correct, the trail stops at the previous node
        splineTrail.Position = 1f;

        // Put trail on spline start and clears stuttering render
        appearParticles.transform.position = splineTrail.Spline.PositionAtDistance(0);
        // Clearing after the move drops the segment that would be drawn from the spot where the
        // trail was instantiated.
        appearParticles.GetComponent<TrailRenderer>().Clear();

        yield return new WaitForSeconds(1f);

        appearParticles.gameObject.SetActive(true);

        // Duration in seconds is length / appearNodeScaleSpeed / branchAppearSpeed. For example,
        // length 40 and speed 1 give 10 s.
        float duration = splineTrail.Spline.Length / appearNodeScaleSpeed * 1f / MapController.instance.branchAppearSpeed;

        float t = 0f;
        // For example, 3 explosion sounds and 5 nodes give 4. The reversed indices then run -2,
        // -1, 0, 1, 2, clamped to 0, so the first explosions repeat sound 0 and the last ones
        // reach the final sound.
        fireworkIndex = Mathf.Max(SoundManager.Instance.fireworksExplosions.Count - 1, branchNodes.Count - 1);
        while (t < duration)
        {
            // Update trail position
            appearParticles.transform.position = splineTrail.Spline.PositionAtDistance(t / duration * splineTrail.Spline.Length);

            int branchNodesCount = branchNodes.Count;
            for (int i = 0; i < branchNodesCount; i++)
            {
                LevelNode node = branchNodes[i];
                if (node != null)
                {
                    // Positive once the sweep passes the node. For example, a node at distance 10
                    // on a spline of length 40 turns positive after t/duration 0.25.
                    float normalizedPosition = (t / duration) - node.distance / splineTrail.Spline.Length;
		            if(normalizedPosition > 0 )
                    {
                        // Zero scale marks a node that has not popped yet, so its particles and
                        // sounds fire once, on the first frame after the sweep passes it.
                        if(node.transform.localScale.sqrMagnitude == 0 )
                        {
                            GameObject unlockParticlesGO = Instantiate<GameObject>(unlockParticles);
                            unlockParticlesGO.transform.position = appearParticles.transform.position;
                            unlockParticlesGO.transform.rotation = unlockParticles.transform.rotation;
                            if(node.branch == 5)
                            {
                                ParticleSystem unlockParticlesSystem = unlockParticlesGO.GetComponent<ParticleSystem>();
                                unlockParticlesSystem.startLifetime = 1.0f;
                                unlockParticlesSystem.startSpeed = 11;
                            }
                            SoundManager.Instance.PlayOneShot(SoundManager.Instance.fireworksShot);
                            Invoke("PlayFireworkExplosion", 0.8f);
                        }
                    }
                    // The curve input reaches 1 when normalizedPosition is 0.25. In the example
                    // above, the node is fully grown at t/duration 0.5.
                    node.transform.localScale = Vector3.one * MapController.instance.branchScaleCurve.Evaluate(Mathf.Clamp01(normalizedPosition * appearNodeScaleSpeed));
                }
            }

            t += Time.deltaTime;
            yield return null;
        }
        // The loop can end before every node reaches full scale, so all nodes are set to scale one
        // here.
        foreach(LevelNode node in branchNodes)
        {
            if(node != null)
            {
                node.transform.localScale = Vector3.one;
            }
        }

		//Turn off particle emission so trails don't stay
        var em = appearParticles.emission;
        // Only emission stops, on the root and its direct child systems. Particles already emitted
        // live out their lifetime.
        em.enabled = false;
        ParticleSystem childParticles = null;

        foreach(Transform child in appearParticles.transform)
        {
            childParticles = child.GetComponent<ParticleSystem>();
            if(childParticles != null)
            {
                em = childParticles.emission;
                em.enabled = false;
            }
            childParticles = null;
        }

        // A missing chest only logs a warning; the sound, the wait and the broadcast still happen.
        GameObject chest = GameObject.Find(chestName);
        if(chest == null)
        {
            Debug.LogWarning("Branch trail cannot find chest with name \""+chestName+"\"");
        }
        else
        {
            GameObject chestParticlesGO = (GameObject)Instantiate(chestParticles, chest.transform.position, chestParticles.transform.rotation);
        }

        SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestHighlight);

        yield return new WaitForSeconds(1.5f);

        // Broadcast with the branch number after 1.5 s. appearing is cleared last, so drag updates
        // resume only after the broadcast.
        Messenger.Broadcast<int>("BranchUnlockAnimationEnded", branch);
        appearing = false;
    }

    void PlayFireworkExplosion()
    {
        // The index rises as fireworkIndex falls and never goes below 0. fireworkIndex stops at 0,
        // so any further calls repeat the last sound.
        int reversedIndex = SoundManager.Instance.fireworksExplosions.Count - 1 - fireworkIndex;
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.fireworksExplosions[reversedIndex < 0 ? 0 : reversedIndex]);
        if(fireworkIndex > 0)
            fireworkIndex--;
    }
    #endregion
}
