/*
 * Turns a non-double ball that hits it into two balls, sending the new one out along an angle
 * picked from a configured list, and plays a sound placed by where the hit landed. Hit routes the
 * collision: double balls only rebound, while other balls go through the base booster hit and a
 * "BoosterHit" broadcast.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallDoublerObject : BoosterObject
{
    public List<float> exitAngles;

    public override void BoosterEffect(Ball ball)
    {
        // Random.Range with int bounds excludes the upper bound, so each entry in exitAngles is
        // equally likely. The list needs at least one entry, or indexing it fails.
        float randomAngle = exitAngles[Random.Range(0, exitAngles.Count)];
        // The angle is in degrees around the z axis, applied to (1,0): for example 90 gives (0,1),
        // which is straight up, and 180 gives (-1,0).
        Vector2 dim = Quaternion.Euler(0, 0, randomAngle) * Vector2.right;
        BoostersManager.DoubleBall(ball, transform.position, dim.normalized);
    }

    /// <summary>
    /// With no GameSounds set, the method returns without playing anything.
    /// </summary>
    protected override void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity)
    {
        if (SoundManager.Instance.GameSounds == null)
        {
            return;
        }

        // The contact x is remapped from the level's x limits onto -0.5..0.5 and passed as the
        // third PlayOneShot argument. A hit at xMin gives -0.5 and one at xMax gives 0.5.
        SoundManager.Instance.PlayOneShot(
            SoundManager.Instance.GameSounds.doubleBallEffect, 1f, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f)
        );
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if (ball == null)
        {
            return;
        }

        // Double balls only rebound, so a ball made by this booster cannot trigger it again.
        if (ball.type == BallType.DOUBLE_BALL)
        {
            Rebound(contactPoint, incomingVelocity);
        }
        else
        {
            base.Hit(ball, contactPoint, incomingVelocity, hitPower);

            Messenger.Broadcast<Booster>("BoosterHit", Booster.doubleBall);
        }
    }
}
