/*
 * Booster that, when triggered, sets off a shockwave from a bomb prefab at its position and
 * broadcasts a "BoosterHit" when hit. When caught in an explosion while covered, it first strikes
 * its cover and then hits itself with no ball.
 */
using UnityEngine;

public class ShockWaveObject : BoosterObject
{
    public GameObject bombPrefab;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // Draws the radius of the prefab's Bomb component, so the prefab must have one or the
        // gizmo fails.
        Gizmos.DrawWireSphere(transform.position, bombPrefab.GetComponent<Bomb>().radius);
    }

    public override void BoosterEffect(Ball ball)
    {
        BoostersManager.Shockwave(ball, bombPrefab, transform.position);
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        base.Hit(ball, contactPoint, incomingVelocity, hitPower);

        Messenger.Broadcast<Booster>("BoosterHit", Booster.shockWaveBall);
    }

    public override void Explode(Bomb bomb)
    {
        if (IsCovered)
        {
            cover.GetHit(null, Vector2.zero);
        }
        
        // The self-hit uses a null ball with zero vectors, because the explosion has no ball or
        // contact point.
        Hit(null, Vector2.zero, Vector2.zero, 0);

    }
}
