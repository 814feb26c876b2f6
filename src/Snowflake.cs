/*
 * Defines an immortal snowflake that, when hit, marks itself active, plays its sound, turns on its
 * shine and passes the hit on to a child ForceField. Later calls swap the shine for a particle
 * effect and, only for flakes that were hit, start a burst whose sound follows 0.7 s later. Both
 * memento methods are empty, so nothing about a snowflake is saved or restored.
 */
using UnityEngine;

public class Snowflake : ImmortalObject
{
    public GameObject particle;
    public GameObject shine;
    public GameObject burstParticle;
    public float delayBetweenAnimations = 0.4f;

    public Hole hole;
    ForceField waveEffect;

    bool holeIlluminated = false;

    bool _hit = false;

    public void IlluminateHole()
    {
        // The flag makes the hole illuminate once, however often this is called.
        if (!holeIlluminated && hole != null)
        {
            holeIlluminated = true;
            hole.Illuminate();
        }
    }

    public bool IsActive
    {
        get
        {
            return _hit;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        // The caller's hitPower is ignored: zero goes to both the base and the force field.
        base.Hit(ball, contactPoint, incomingVelocity, 0);
        _hit = true;
        SoundManager.Instance.PlaySnowflakeSound();
        shine.SetActive(true);
        // The ForceField lookup is cached on the first hit that finds one. A missing one is
        // searched for again on the next hit.
        if (waveEffect == null)
        {
            waveEffect = GetComponentInChildren<ForceField>();
        }
        if (waveEffect != null)
        {
            waveEffect.Hit(ball, contactPoint, incomingVelocity, 0);
        }
    }

    public void AllSnowflakesHit()
    {
       
        shine.SetActive(false);
        particle.SetActive(true);
    }

    public void Burst()
    {
        // Flakes that were never hit show no burst.
        if (_hit)
        {
            Invoke("PlayBurstSound", 0.7f);
            burstParticle.SetActive(true);
        }

    }

    void PlayBurstSound()
    {
        // The burst sound is skipped when no game sound set is loaded.
        if (SoundManager.Instance.GameSounds == null)
            return;
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.snowflakeBurst);

    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
    }

    public override void RestoreFromMemento(Memento memento)
    {
    }
}
