/*
 * Builds a rotating pin group around a hinged rigidbody and adds a shine effect across its child
 * renderers. Configure sets up the body, its layers and fixed joints to the children. Start then
 * gives the children two per-instance shine materials and subscribes to the physics pause message.
 * StartGlow and StopGlow replace each other's coroutines, and both drive the same material
 * properties. A pause saves the spin and makes the body kinematic, and FixedUpdate gives the spin
 * back after the resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(HingeJoint2D))]
public class PinPivot : MonoBehaviour
{
    public enum PinLayer { PIN_1 = 0, PIN_2 = 1, PIN_3 = 2 }

    /// <summary>
    /// Selects the physics layer: the objects get layer 25 plus this index, so PIN_1 gives 25 and
    /// PIN_3 gives 27.
    /// </summary>
    public PinLayer layer;
    public CollisionableObject pinCentre;

    /// <summary>
    /// Copied into the body's angularDrag by Configure, so changing it after Configure has no
    /// effect until Configure runs again.
    /// </summary>
    public float rotationDrag = 3f;

    public Material shineMaterial;
    public Material shineMaterialPaintable;
    public AnimationCurve alphaAnimation;
    public AnimationCurve rotationAnimation;
	public float animationTime = 3f;

    /// <summary>
    /// The two clones below are owned by this component: all matching child renderers share them,
    /// and OnDestroy destroys them.
    /// </summary>
    Material shineMaterialInstance;
    Material shineMaterialInstancePaintable;
    Rigidbody2D _rigidbody2D;

    /// <summary>
    /// Holds the angular velocity saved by a pause. A value of 0 means nothing is waiting to be
    /// restored.
    /// </summary>
    float angularVelocityCopy = 0f;

    void Start()
    {
        if (_rigidbody2D == null)
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
        }

        // Cloning the materials keeps this pin's animated properties from changing other pins that
        // use the same assets.
        shineMaterialInstance = Instantiate(shineMaterial);
        shineMaterialInstancePaintable = Instantiate(shineMaterialPaintable);

        var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (var spriteRenderer in spriteRenderers)
        {
            // pinCentre must be assigned here, because Start reads pinCentre.gameObject without a
            // null check.
            if (spriteRenderer.gameObject != pinCentre.gameObject)
            {
                // Renderers named "relief" or containing "Grass" keep their own materials and get
                // no shine.
                if (spriteRenderer.name != "relief" && !spriteRenderer.name.Contains("Grass"))
                {
                    // The shared material is read so no per-renderer clone is created before the
                    // renderer is pointed at the group copy.
                    if (spriteRenderer.sharedMaterial.name.Contains("PaintableCanvas"))
                    {
                        spriteRenderer.sharedMaterial = shineMaterialInstancePaintable;
                    }
                    else
                    {
                        spriteRenderer.sharedMaterial = shineMaterialInstance;
                    }
                }
            }
        }

        // Mesh renderers get the same choice between the two clones as the sprite renderers above.
        var meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            if (meshRenderer.gameObject != pinCentre.gameObject)
            {
                if (meshRenderer.name != "relief" && !meshRenderer.name.Contains("Grass"))
                {
                    if (meshRenderer.sharedMaterial.name.Contains("PaintableCanvas"))
                    {
                        meshRenderer.sharedMaterial = shineMaterialInstancePaintable;
                    }
                    else
                    {
                        meshRenderer.sharedMaterial = shineMaterialInstance;
                    }
                }
            }
        }

        // Both clones start with the effect centred on the pin, fully transparent and at angle 0,
        // so nothing shows until StartGlow.
        shineMaterialInstance.SetVector("_Position", transform.position);
        shineMaterialInstance.SetFloat("_EffectAlpha", 0f);
        shineMaterialInstance.SetFloat("_Angle", 0f);

        shineMaterialInstancePaintable.SetVector("_Position", transform.position);
        shineMaterialInstancePaintable.SetFloat("_EffectAlpha", 0f);
        shineMaterialInstancePaintable.SetFloat("_Angle", 0f);

        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);

        if (shineMaterialInstance != null)
        {
            Destroy(shineMaterialInstance);
        }
        if (shineMaterialInstancePaintable != null)
        {
            Destroy(shineMaterialInstancePaintable);
        }
    }

	#region Level configuration
    /// <summary>
    /// Configures the pin group: the hinged root body turns without gravity, and each child
    /// collisionable object is attached to that body by a FixedJoint2D, so the whole group turns as
    /// one.
    /// </summary>
    public void Configure()
    {
        gameObject.name = "PinParent";
        gameObject.layer = 25 + (int)layer;

        if (_rigidbody2D == null)
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
        }

        _rigidbody2D.isKinematic = false;
        _rigidbody2D.gravityScale = 0;
        _rigidbody2D.angularDrag = rotationDrag;

        HingeJoint2D hingeJoint = GetComponent<HingeJoint2D>();
        // autoConfigureConnectedAnchor lets the hinge pick its connected anchor from the current
        // placement.
        hingeJoint.autoConfigureConnectedAnchor = true;

        CollisionableObject[] collisionableObjects = GetComponentsInChildren<CollisionableObject>();
        foreach (CollisionableObject collisionableObject in collisionableObjects)
        {
            // GetComponentsInChildren includes this object itself, so it is skipped to avoid
            // jointing the root to its own body.
            if (collisionableObject.gameObject == this.gameObject)
            {
                continue;
            }

            Rigidbody2D[] rigidbody2Ds = collisionableObject.GetComponentsInChildren<Rigidbody2D>();
            foreach (var rb2D in rigidbody2Ds)
            {
                // Only a child's own root body is made non-kinematic. Bodies nested deeper keep
                // their kinematic setting but still lose gravity and drag and move to the pin
                // layer.
                if (rb2D.gameObject == collisionableObject.gameObject)
                {
                    rb2D.isKinematic = false;
                }
                rb2D.gravityScale = 0;
                rb2D.drag = 0;
                rb2D.angularDrag = 0;
                rb2D.gameObject.layer = 25 + (int)layer;
            }

            // DestroyImmediate removes the old joint at once, so running Configure again leaves
            // exactly one joint on each child.
            FixedJoint2D fixedJoint2D = collisionableObject.GetComponent<FixedJoint2D>();
            if (fixedJoint2D != null)
            {
                DestroyImmediate(fixedJoint2D);
            }

            fixedJoint2D = collisionableObject.gameObject.AddComponent<FixedJoint2D>();
            fixedJoint2D.autoConfigureConnectedAnchor = true;
            // A frequency of 1000000 with a damping ratio of 1 makes the joint act close to rigid.
            fixedJoint2D.frequency = 1000000;
            fixedJoint2D.dampingRatio = 1;
            fixedJoint2D.connectedBody = _rigidbody2D;
            fixedJoint2D.gameObject.layer = 25 + (int)layer;

            // If pinCentre was not assigned, the first child whose name contains "PinCentre" is
            // used.
            if (pinCentre == null && collisionableObject.name.Contains("PinCentre"))
            {
                pinCentre = collisionableObject;
            }
        }
    }
	#endregion

	/// <summary>
	/// StopAllCoroutines ends any running shine or fade first, so only one coroutine writes the
	/// shine properties.
	/// </summary>
	public void StartGlow(float delay = 0)
    {
        StopAllCoroutines();
        StartCoroutine(AnimateShine(animationTime, delay));
    }

    public void StopGlow()
    {
        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    /// <summary>
    /// Repeats forever until stopped. Each cycle samples the curves over animationTime and then
    /// waits twice that long. For example, an animationTime of 3 gives 3 s of shine then 6 s of
    /// rest, a 9 s period.
    /// </summary>
    IEnumerator AnimateShine(float animationTime, float delay = 0)
    {
        // A delay of 0 starts the first cycle in the same frame.
        if (delay != 0)
        {
            yield return new WaitForSeconds(delay);
        }

        while(true)
        {
            float elapsedTime = 0f;

            while(elapsedTime <= animationTime)
            {
                // The alpha curve value is scaled to at most 0.6 times its peak, and the rotation
                // curve value is turned into radians: a value of 0.5 gives π and 1 gives a full
                // turn.
                shineMaterialInstance.SetFloat("_EffectAlpha", alphaAnimation.Evaluate(elapsedTime / animationTime) * 0.6f);
                shineMaterialInstance.SetFloat("_Angle", rotationAnimation.Evaluate(elapsedTime / animationTime) * 2 * Mathf.PI);

                shineMaterialInstancePaintable.SetFloat("_EffectAlpha", alphaAnimation.Evaluate(elapsedTime / animationTime) * 0.6f);
                shineMaterialInstancePaintable.SetFloat("_Angle", rotationAnimation.Evaluate(elapsedTime / animationTime) * 2 * Mathf.PI);
                elapsedTime += Time.deltaTime;

                yield return null;
            }
            yield return new WaitForSeconds(animationTime * 2);
        }
    }

    /// <summary>
    /// Fades both clones from the non-paintable clone's current alpha down to 0 over 0.5 s. For
    /// example, a start of 0.6 gives 0.3 after 0.25 s.
    /// </summary>
    IEnumerator FadeOut()
    {
        float elapsedTime = 0f;
        const float fadeOutTime = 0.5f;

        var previousAlpha = shineMaterialInstance.GetFloat("_EffectAlpha");

        // The loop's last frame can leave the alpha just above zero, so it is set to zero after
        // the loop.
        while (elapsedTime <= fadeOutTime)
        {
            shineMaterialInstance.SetFloat("_EffectAlpha", Mathf.Lerp(previousAlpha, 0, elapsedTime / fadeOutTime));

            shineMaterialInstancePaintable.SetFloat("_EffectAlpha", Mathf.Lerp(previousAlpha, 0, elapsedTime / fadeOutTime));

            elapsedTime += Time.deltaTime;

            yield return null;
        }
        shineMaterialInstance.SetFloat("_EffectAlpha", 0f);
        shineMaterialInstancePaintable.SetFloat("_EffectAlpha", 0f);
    }

    /// <summary>
    /// Pausing saves the spin and makes the body kinematic, which stops it. Resuming only turns
    /// physics back on, and FixedUpdate then restores the spin.
    /// </summary>
    void OnPausePhysics(bool pause)
    {
        if (pause)
        {
            angularVelocityCopy = _rigidbody2D.angularVelocity;
            _rigidbody2D.isKinematic = true;
        }
        else
        {
            _rigidbody2D.isKinematic = false;
        }
    }

    void FixedUpdate()
    {
        // If the saved value is 0, nothing is restored, so a pin paused while still resumes at
        // rest.
        if (!_rigidbody2D.isKinematic && angularVelocityCopy != 0f)
        {

            // The stored velocity is given back to the body as its spin, then cleared so it is
            // applied only once.
            _rigidbody2D.angularVelocity = angularVelocityCopy;
            angularVelocityCopy = 0f;
        }
    }
}
