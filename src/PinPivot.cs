/*
 * Builds a pin group that spins on a hinge as one rigid body and gives it a pulsing shine.
 * Configure sets up the physics: the pivot body, its hinge, and a fixed joint from every
 * CollisionableObject child to the pivot, all on one physics layer. Start swaps the child
 * renderers onto two per-pivot shine materials. StartGlow and StopGlow drive those materials
 * through coroutines, and each call cancels the coroutine already running. A PausePhysics message
 * freezes the spin, and FixedUpdate gives it back once physics resumes.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(HingeJoint2D))]
public class PinPivot : MonoBehaviour {
    public float rotationDrag = 3.0f;

    public PinLayer layer;

    public CollisionableObject pinCentre;

    public float animationTime = 3.0f;

    public Material shineMaterial;
    public Material shineMaterialPaintable;

    public AnimationCurve alphaAnimation;
    public AnimationCurve rotationAnimation;

    private Material shineMaterialInstance;
    private Material shineMaterialInstancePaintable;
    private Rigidbody2D _rigidbody2D;

    /// <summary>
    /// Angular velocity saved at pause time. It stays 0 unless a pause has happened, so FixedUpdate
    /// does nothing in normal play.
    /// </summary>
    float angularVelocityCopy;

    public enum PinLayer {
        PIN_1,
        PIN_2,
        PIN_3
    }

    private void Start() {
        if (_rigidbody2D == null) {
            _rigidbody2D = GetComponent<Rigidbody2D>();
        }
        // Each pivot gets its own copies of the two materials, so every pin group's shine animates
        // apart from the others.
        shineMaterialInstance = Instantiate(shineMaterial);
        shineMaterialInstancePaintable = Instantiate(shineMaterialPaintable);
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();

        for (int i = 0; i < renderers.Length; i++) {
            // pinCentre must be assigned, in the inspector or by Configure, before Start runs,
            // because its gameObject is read for every renderer. The centre, "relief" and anything
            // named with "Grass" keep their own materials.
            if (renderers[i].gameObject != this.pinCentre.gameObject && renderers[i].name != "relief" && !renderers[i].name.Contains("Grass")) {
                // The renderer's current material name decides which copy it gets, so paintable
                // renderers keep a paintable variant.
                if (renderers[i].sharedMaterial.name.Contains("PaintableCanvas")) {
                    renderers[i].sharedMaterial = shineMaterialInstancePaintable;
                } else {
                    renderers[i].sharedMaterial = shineMaterialInstance;
                }
            }
        }

        MeshRenderer[] mRenderers = GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < mRenderers.Length; i++) {
            if (mRenderers[i].gameObject != this.pinCentre.gameObject && mRenderers[i].name != "relief" && !mRenderers[i].name.Contains("Grass")) {
                if (mRenderers[i].sharedMaterial.name.Contains("PaintableCanvas")) {
                    mRenderers[i].sharedMaterial = shineMaterialInstancePaintable;
                } else {
                    mRenderers[i].sharedMaterial = shineMaterialInstance;
                }
            }
        }

        // The shine starts invisible, with alpha and angle at 0, until StartGlow runs. _Position
        // is set once from where the pivot is at Start.
        shineMaterialInstance.SetVector("_Position", transform.position);
        shineMaterialInstance.SetFloat("_EffectAlpha", 0.0f);
        shineMaterialInstance.SetFloat("_Angle", 0.0f);

        shineMaterialInstancePaintable.SetVector("_Position", transform.position);
        shineMaterialInstancePaintable.SetFloat("_EffectAlpha", 0.0f);
        shineMaterialInstancePaintable.SetFloat("_Angle", 0.0f);

        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    void OnDestroy() {
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
        if (shineMaterialInstance != null) {
            Destroy(shineMaterialInstance);
        }
        if (shineMaterialInstancePaintable != null) {
            Destroy(shineMaterialInstancePaintable);
        }
    }

    public void Configure() {
        this.name = "PinParent";
        // The enum value picks the physics layer: PIN_1 is layer 25, PIN_2 is 26 and PIN_3 is 27.
        // The same number goes on every child body and joint below.
        this.gameObject.layer = 25 + (int)layer;

        if (_rigidbody2D == null) {
            _rigidbody2D = GetComponent<Rigidbody2D>();
        }
        _rigidbody2D.isKinematic = false;
        _rigidbody2D.gravityScale = 0;
        _rigidbody2D.angularDrag = rotationDrag;

        HingeJoint2D hinge = GetComponent<HingeJoint2D>();
        hinge.autoConfigureConnectedAnchor = true;

        CollisionableObject[] collisionableObjects = GetComponentsInChildren<CollisionableObject>();
        for (int i = 0; i < collisionableObjects.Length; i++) {
            if (collisionableObjects[i].gameObject == this.gameObject) {
                continue;
            }

            Rigidbody2D[] rigidbodies = collisionableObjects[i].GetComponentsInChildren<Rigidbody2D>();
            for (int j = 0; j < rigidbodies.Length; j++) {
                // Only the rigidbody on the collisionable object itself is made dynamic. Nested
                // bodies keep their kinematic setting but still lose gravity and drag.
                if (rigidbodies[j].gameObject == collisionableObjects[i].gameObject) {
                    rigidbodies[j].isKinematic = false;
                }
                rigidbodies[j].gravityScale = 0;
                rigidbodies[j].drag = 0;
                rigidbodies[j].angularDrag = 0;
                rigidbodies[j].gameObject.layer = 25 + (int)layer;
            }

            FixedJoint2D fixedJoint = collisionableObjects[i].GetComponent<FixedJoint2D>();

            // Any old joint is removed before the new one is added, so calling Configure again
            // never stacks joints. DestroyImmediate removes it at once, where Destroy would leave
            // it in place until the end of the frame.
            if (fixedJoint != null) {
                DestroyImmediate(fixedJoint);
            }

            fixedJoint = collisionableObjects[i].gameObject.AddComponent<FixedJoint2D>();
            fixedJoint.autoConfigureConnectedAnchor = true;
            fixedJoint.frequency = 1000000.0f;
            fixedJoint.dampingRatio = 1.0f;
            fixedJoint.connectedBody = _rigidbody2D;
            fixedJoint.gameObject.layer = 25 + (int)layer;
            // An unassigned pinCentre is filled from the first child whose name contains
            // "PinCentre".
            if(pinCentre == null && collisionableObjects[i].name.Contains("PinCentre")) {
                pinCentre = collisionableObjects[i];
            }
        }
    }

    /// <summary>
    /// The delay is waited once. After it the shine loops until StopGlow or another StartGlow stops
    /// it.
    /// </summary>
    public void StartGlow(float delay = 0) {
        StopAllCoroutines();
        StartCoroutine(AnimateShine(animationTime, delay));
    }

    public void StopGlow() {
        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    private System.Collections.IEnumerator AnimateShine(float animationTime, float delay = 0) {
        if (delay != 0) {
            yield return new WaitForSeconds(delay);
        }

        // Each cycle plays the curves for animationTime and then pauses for twice that. For
        // example, with animationTime 3 there are 3 s of animation and a 6 s hold, a 9 s cycle.
        // Alpha peaks at 0.6 of the curve, and the angle curve maps 1 to a full turn.
        while (true) {
            float elapsedTime = 0.0f;

            while (elapsedTime <= animationTime) {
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

    private System.Collections.IEnumerator FadeOut() {
        float elapsedTime = 0.0f;
        float time = 0.5f;
        // The starting alpha is read from the regular material only and applied to both, so both
        // fade from the same value over 0.5 s.
        float previousAlpha = shineMaterialInstance.GetFloat("_EffectAlpha");

        while (elapsedTime <= time) {
            shineMaterialInstance.SetFloat("_EffectAlpha", Mathf.Lerp(previousAlpha, 0, elapsedTime / time));
            shineMaterialInstancePaintable.SetFloat("_EffectAlpha", Mathf.Lerp(previousAlpha, 0, elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        shineMaterialInstance.SetFloat("_EffectAlpha", 0.0f);
        shineMaterialInstancePaintable.SetFloat("_EffectAlpha", 0.0f);
    }

    void OnPausePhysics(bool pause)
    {
        if (pause)
        {
            // Going kinematic drops the spin, so the velocity is saved here to be pushed back in
            // after the pause.
            angularVelocityCopy = _rigidbody2D.angularVelocity;
            _rigidbody2D.isKinematic = true;
        }
        else
        {
            _rigidbody2D.isKinematic = false;
        }
    }

    private void FixedUpdate()
    {
        if(!_rigidbody2D.isKinematic && angularVelocityCopy != 0f)
        {
            // The saved velocity is given back to the body as its spin. The copy is then zeroed,
            // so it is applied only once.
            _rigidbody2D.angularVelocity = angularVelocityCopy;
            angularVelocityCopy = 0f;
        }
    }
}
