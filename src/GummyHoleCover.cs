/*
 * A hole cover that throws balls back at a fixed speed and shows one of five sprites chosen by
 * hole id. Death plays an animation and broadcasts the loss instead of finishing the base death,
 * and Deactivate hides it so it can be reused.
 */
using UnityEngine;

public class GummyHoleCover : MortalObject
{
    public Animator animator;
    public Sprite[] sprites;
    public bool customSpeed = false;
    public float bounceSpeed = 18f;
    public float customBounceSpeed = 24f;
    public string holeId;
    private PhysicsMaterial2D physicsMaterial;

    protected override void Start()
    {
        base.Start();
        // The collider's shared material is cached here and used by BounceVelocityModifier.
        physicsMaterial = GetComponent<Collider2D>().sharedMaterial;
    }

    public void SetSprite(string _holeId)
    {
        InitializeRenderers();
        holeId = _holeId;
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        // Ids map to sprites 0–4 from left to right; an unknown id keeps the current sprite.
        if (holeId == "left") _spriteRenderer.sprite = sprites[0];
        else if (holeId == "leftcenter") _spriteRenderer.sprite = sprites[1];
        else if (holeId == "center") _spriteRenderer.sprite = sprites[2];
        else if (holeId == "rightcenter") _spriteRenderer.sprite = sprites[3];
        else if (holeId == "right") _spriteRenderer.sprite = sprites[4];

        if (animator != null) animator.enabled = true;
    }

    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
    {
        // Only the bounce direction comes from the physics material. Its length is always set to
        // bounceSpeed, or customBounceSpeed when customSpeed is set, and doubled for gummy balls.
        // With the defaults, any incoming speed leaves at 18, or 36 for a gummy ball.
        float speedFactor = 1;

        if (ball != null && ball.type == BallType.GUMMY)
        {
            speedFactor = 2;
        }

        Vector2 bounceVelocity = PhysicsSimulation.CalculateBounceVelocity(collisionNormal, incomingVelocity, physicsMaterial).normalized;

        if (!customSpeed)
        {
            velocityResult = bounceVelocity * bounceSpeed * speedFactor;
        }
        else
        {
            velocityResult = bounceVelocity * customBounceSpeed * speedFactor;
        }

        // The velocity is always replaced and the trajectory prediction recomputed.
        recalculatePrediction = true;

        return true;
    }

    #region Death
    override protected void DelayedDeath()
    {
        animator.Play("Death");
        _deathInvoked = false; //We stop the death proccess to do this jiji

        // The collider is disabled so balls pass through while the death animation plays.
        GetComponent<Collider2D>().enabled = false;

        Messenger.Broadcast<MortalObject>("ObjectDestroyed", this);
        Messenger.Broadcast<GummyHoleCover>("GummyHoleCoverDestroyed", this);
    }

    /// Deactivates the GameObject for reuse posteriorly
    public void Deactivate()
    {
        gameObject.SetActive(false);
        // The renderer object is hidden as well, when it is still active.
        if (_renderer != null && _renderer.gameObject.activeSelf) _renderer.gameObject.SetActive(false);
    }
    #endregion
}
