/*
 * Shared base for one-shot power-ups. Hit applies the subclass's BoosterEffect once, starts
 * DelayedDeath and stores the hit geometry that ShowDeathParticles later uses. Subclasses call
 * Rebound instead of Hit's base when the ball already has their effect. RestoreFromMemento makes
 * the booster usable again.
 */
using UnityEngine;

public abstract class BoosterObject : MortalObject
{
    public GameObject hitParticles;
    public GameObject trail;

    private Animator _animator;
    private Quaternion _hitRotation;
    private float _hitAngle;
    private Vector3 _hitPosition;
    /// <summary>
    /// Set on the first hit and cleared only by RestoreFromMemento. Until then, further hits do
    /// nothing.
    /// </summary>
    private bool _used;

    public abstract void BoosterEffect(Ball ball);

    protected override void Start()
    {
        base.Start();

        canBeCovered = false;

        _animator = GetComponent<Animator>();
    }

    public bool IsActive
    {
        // True only when the object and all its parents are active.
        get { return gameObject.activeSelf && gameObject.activeInHierarchy; }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if(_used)
            return;

        _used = true;

        // Shockwave and score-multiplier boosters also work with no ball, which is how Explode
        // sets them off. In that path there is no hit geometry and no sound. Every other booster
        // needs a ball.
        if(this is ShockWaveObject || this is ScoreMultiplierObject)
        {
            BoosterEffect(ball);

            DelayedDeath();
        }
        else if(ball != null)
        {
            Vector3 with_BallPosition = ball.transform.position;
            Vector3 with_TargetPosition = transform.position;
            // Matching z keeps the rotation and angle in the 2D plane.
            with_TargetPosition.z = with_BallPosition.z;

            this._hitPosition = new Vector3(contactPoint.x,contactPoint.y);

            _hitRotation = BoostersManager.CalculateHitRotation(with_BallPosition, with_TargetPosition);
            _hitAngle = BoostersManager.CalculateHitAngle(with_BallPosition, with_TargetPosition);

            BoosterEffect(ball);

            DelayedDeath();

            BounceSoundEffect(contactPoint, incomingVelocity);
        }
    }

    protected override void ShowDeathParticles()
    {
        if(deathParticles != null && hitParticles != null)
        {
            BoostersManager.ShowDeathParticles(deathParticles, hitParticles, transform.position, _hitPosition, _hitRotation, _hitAngle);
        }
    }

    protected void Rebound(Vector2 contactPoint, Vector2 incomingVelocity)
    {
        if (_animator != null)
        {
            base.BounceSoundEffect(contactPoint, incomingVelocity);

            // The blend scales with impact speed. For example, speed 2.5 gives 0.5. Without an
            // Animator, Rebound does nothing, not even the sound.
            _animator.SetFloat("Blend", incomingVelocity.magnitude / 5.0f);
            _animator.Play("rebound");
        }
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        // Only shockwave and score-multiplier boosters pass trigger contacts on to the base class.
        if(this is ShockWaveObject || this is ScoreMultiplierObject)
        {
            base.OnTriggerEnter2D(other);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        base.RestoreFromMemento(memento);
        _used = false;
    }
}
