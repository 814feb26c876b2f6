/*
 * Fires a shockwave by spawning bombPrefab through BoostersManager, and it can be set off by a
 * ball or by another explosion.
 */
using UnityEngine;

public class ShockWaveObject : BoosterObject
{
    public GameObject bombPrefab;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // The gizmo radius is taken from the Bomb on bombPrefab, so the prefab must have one.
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
            cover.GetHit(null, new Vector2());
        }
        // With no ball, BoosterObject.Hit still runs the effect, so an explosion can set off this
        // shockwave.
        Hit(null, new Vector2(), new Vector2());
    }
}
