/*
 * Raises the score at the booster and tags the ball with a score-type BallType that keeps its
 * existing fire or growing effects. A ball that is already a score multiplier only rebounds.
 */
using UnityEngine;

public class ScoreMultiplierObject : BoosterObject
{
    public override void BoosterEffect(Ball ball)
    {
        BallType multiplierBallType = BallType.NORMAL;

        if(ball != null)
        {
            // Fire and growing-score kinds keep their type, plain growing becomes GROWING_SCORE,
            // and normal, score, double and gummy balls become SCORE_MULTIPLIER. Any other type is
            // left as NORMAL.
            if(ball.type == BallType.FIRE || ball.type == BallType.GROWING_FIRE || ball.type == BallType.GROWING_SCORE)
            {
                multiplierBallType = ball.type;
            }
            else if(ball.type == BallType.GROWING)
            {
                multiplierBallType = BallType.GROWING_SCORE;
            }
            else if (ball.type == BallType.NORMAL || ball.type == BallType.SCORE_MULTIPLIER || ball.type == BallType.DOUBLE_BALL || ball.type == BallType.GUMMY)
            {
                multiplierBallType = BallType.SCORE_MULTIPLIER;
            }

            // This ensures an item change on the ball stating score multipllier
            // It also justifies the attach of a sprite to the ball during boosterball transitions
            if (ball.type != multiplierBallType || ball is BoosterBall)
            {
                BoostersManager.ModifyBall(ball, multiplierBallType);
            }
        }

        // The score boost happens even with no ball, as when Explode sets this off.
        BoostersManager.ScoreMultiply(transform.position);
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if(ball != null && ball.type == BallType.SCORE_MULTIPLIER)
        {
            Rebound(contactPoint, incomingVelocity);
        }
        else
        {
            base.Hit(ball, contactPoint, incomingVelocity, hitPower);
            Messenger.Broadcast<Booster>("BoosterHit", Booster.scoreMultBall);
        }
    }

    public override void Explode(Bomb bomb)
    {
        if (IsCovered)
        {
            // A cover is broken first, then the booster fires with no ball.
            cover.GetHit(null, new Vector2());
        }
        Hit(null, new Vector2(), new Vector2());
    }
}
