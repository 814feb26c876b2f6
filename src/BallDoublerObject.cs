/*
 * Splits a ball in two at the booster's position. The new ball's direction is a random pick from
 * exitAngles, and a ball that is already a double ball just rebounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallDoublerObject : BoosterObject {
    public List<float> exitAngles;

    public override void BoosterEffect(Ball ball)
    {
        // exitAngles must not be empty. The integer Random.Range excludes its upper end, so any
        // index in the list can come out.
        float angle = exitAngles[Random.Range(0, exitAngles.Count)];
        // The angle is in degrees from the +x axis. For example, 90 sends the new ball straight
        // up.
        Vector2 velocity = Quaternion.Euler(0, 0, angle) * Vector2.right;
        BoostersManager.DoubleBall(ball, transform.position, velocity.normalized);
    }

    protected override void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity)
    {
        if(SoundManager.Instance.GameSounds == null)
        {
            return;
        }

        // Stereo pan follows the contact's x across the level bounds. xMin gives -0.5, the
        // midpoint gives 0 and xMax gives 0.5.
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.doubleBallEffect, 1, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if(ball == null)
            return;

        if(ball.type == BallType.DOUBLE_BALL)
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
