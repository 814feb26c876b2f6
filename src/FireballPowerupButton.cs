/*
 * Booster button bound only to fireBall, usable while at least one pooled cannon ball is not
 * already a FIRE ball.
 */
using System.Collections.Generic;
using ElmeNex;
using UnityEngine;

/// <summary>
/// Fireball powerup button.
/// </summary>
public class FireballPowerupButton : BoostersPackPowerUpButton
{
    public override bool CanBeUsed
    {
        get
        {
            // Counts FIRE balls in the cannon pool. Three balls with two FIRE give true; all three
            // FIRE give false. Null entries and objects without a Ball count as non-fire. An empty
            // pool gives 0 equal to 0, so false.
            int triggeredFireballsCount = 0;
            List<GameObject> balls = GameController.instance.cannon.pool.GetBalls();
            Ball ball;
            for (int i = 0; i < balls.Count; i++)
            {
                if (balls[i] != null)
                {
                    ball = balls[i].GetComponent<Ball>();
                    if (ball != null && ball.type == BallType.FIRE)
                    {
                        triggeredFireballsCount++;
                    }
                }
            }
            return triggeredFireballsCount != balls.Count;
        }
    }

    /// <summary>
    /// Load the binded booster types to this multi button
    /// </summary>
    protected override void LoadBoosterTypes(out List<Booster> boosterTypes)
    {
        boosterTypes = new List<Booster> { Booster.fireBall };
    }
}
