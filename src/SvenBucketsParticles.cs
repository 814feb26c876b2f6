/*
 * Each frame, checks every configured parent's local scale and, when its magnitude first reaches
 * 1, spawns a tinted particle burst under it. The win prefab is used instead when GameController
 * reports the game won. The per-entry animating flag makes this fire once per growth until the
 * scale drops back below 1.
 */
using UnityEngine;

[System.Serializable]
public class SvenParticlesInfo
{
    public Color tint;
    public Transform parent;
    [HideInInspector]
    public bool animating = false;
}

public class SvenBucketsParticles : MonoBehaviour
{
    public GameObject particleToInstantiate;
    public GameObject particleWin;
    public SvenParticlesInfo[] particlesInfo;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	    foreach (SvenParticlesInfo particlesPair in particlesInfo)
	    {
	        Vector3 scaleMag = particlesPair.parent.localScale;
            // Magnitude of a uniform unit scale is about 1.73, so the threshold is crossed
            // earlier, e.g. (0.6, 0.6, 0.6) gives about 1.04.
            if (scaleMag.magnitude >= 1f && !particlesPair.animating)
            {
                GameObject particleToCreate = GameController.instance.GameWon ? particleWin : particleToInstantiate;
                GameObject gameObjectParticle = (GameObject)Instantiate(particleToCreate);

                gameObjectParticle.transform.parent = particlesPair.parent;
                gameObjectParticle.transform.localPosition = Vector3.zero;

                // Assigning through renderer.material gives this instance its own material copy,
                // so tinting leaves the prefab's shared material unchanged.
                gameObjectParticle.GetComponent<ParticleSystemRenderer>().material.color = particlesPair.tint;

                // Iterating a Transform visits only direct children, each of which is expected to
                // carry a ParticleSystemRenderer as well.
                foreach(Transform childParticleTransform in gameObjectParticle.transform)
                {
                    childParticleTransform.GetComponent<ParticleSystemRenderer>().material.color = particlesPair.tint;
                }

                particlesPair.animating = true;

                // The instance is removed after two seconds, but the flag stays set until the
                // parent shrinks.
                Destroy(gameObjectParticle, 2);
            }
            else if(particlesPair.parent.localScale.magnitude < 1f && particlesPair.animating)
            {
                // Re-arms the entry so the next growth past the threshold spawns a fresh burst.
                particlesPair.animating = false;
            }
        }
	}
}
