/*
 * Gives a ball the booster's BallType through BoostersManager. If the ball already has that
 * effect, the booster only rebounds. Otherwise it is used up and broadcasts which boosters were
 * hit.
 */
using UnityEngine;

public class BallModifierObject : BoosterObject {
    public BallType ballType;

    public override void BoosterEffect(Ball ball)
    {
        BoostersManager.ModifyBall(ball, ballType);
    }

    protected override void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity)
    {
        if (SoundManager.Instance.GameSounds == null)
        {
            return;
        }

        // GUMMY and any type without its own case fall back to the base bounce sound.
        switch (ballType)
        {
            case BallType.FIRE:
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.fireBallEffect);
                break;
            case BallType.GROWING:
            case BallType.GROWING_FIRE:
            case BallType.GROWING_SCORE:
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.growingBallEffect);
                break;
            case BallType.GUMMY:
                base.BounceSoundEffect(contactPoint, incomingVelocity);
                break;
            default:
                base.BounceSoundEffect(contactPoint, incomingVelocity);
                break;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if(ball == null)
            return;

        // The ball rebounds when it already carries this booster's effect. A FIRE booster skips
        // fire, growing-fire and gummy balls. A GROWING booster skips any growing kind and gummy
        // balls. A GUMMY booster skips every type except double, score-multiplier, normal and
        // shockwave balls.
        if ((ballType == BallType.FIRE &&
            (ball.type == BallType.FIRE || ball.type == BallType.GROWING_FIRE || ball.type == BallType.GUMMY)) ||
            (ballType == BallType.GROWING &&
            (ball.type == BallType.GROWING || ball.type == BallType.GROWING_FIRE || ball.type == BallType.GROWING_SCORE || ball.type == BallType.GUMMY)) ||
            (ballType == BallType.GUMMY && 
            (ball.type != BallType.DOUBLE_BALL && ball.type != BallType.SCORE_MULTIPLIER && ball.type != BallType.NORMAL && ball.type != BallType.SHOCKWAVE)))
        {
            Rebound(contactPoint, incomingVelocity);
        }
        else
        {
            base.Hit(ball, contactPoint, incomingVelocity, hitPower);
            // Only FIRE, GROWING and GROWING_FIRE broadcast, and GROWING_FIRE sends both messages.
            // Other types, GUMMY among them, are used up silently.
            if (ballType == BallType.FIRE)
            {
                Messenger.Broadcast<Booster>("BoosterHit", Booster.fireBall);
            }
            else if (ballType == BallType.GROWING)
            {
                Messenger.Broadcast<Booster>("BoosterHit", Booster.growingBall);
            }
            else if (ballType == BallType.GROWING_FIRE)
            {
                Messenger.Broadcast<Booster>("BoosterHit", Booster.growingBall);
                Messenger.Broadcast<Booster>("BoosterHit", Booster.fireBall);
            }
        }
    }
}
