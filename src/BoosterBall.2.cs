/*
 * Ball subtype that turns a qualifying collision into a booster effect. BaseCollision filters hits
 * by layer, tag and component, converts the ball's type once through the _used flag, then triggers
 * per-hit effects and hit particles through BoostersManager. InstantiateNewBall picks a prefab
 * from the tile-to-booster table for converted types, or clones this object otherwise.
 */
using UnityEngine;

public class BoosterBall : Ball
{
    public GameObject deathParticles;
    public GameObject hitParticles;
    public GameObject bombPrefab;

    /// <summary>
    /// Set on the first qualifying hit, or by SetUsed, so the type conversion in BaseCollision runs
    /// once per ball.
    /// </summary>
    protected bool _used;

    public override void BaseCollision(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject collisionableObject)
    {
        base.BaseCollision(objectCollided, collisionNormal, incomingVelocity, contactPoint, collisionableObject);

        // Base handling may deactivate the ball; no effects are shown for an inactive one.
        if (!gameObject.activeSelf)
            return;

        // Scenario-layer objects count only when tagged Floor; objects on every other layer pass.
        if (objectCollided.layer != LayerMask.NameToLayer("Scenario") || objectCollided.CompareTag("Floor"))
        {
            // Bouncers, portals, unbreakable triggers and other booster balls never trigger
            // booster effects.
            if (objectCollided.GetComponent<BouncerObject>() == null && objectCollided.GetComponent<PortalObject>() == null && 
                objectCollided.GetComponent<TriggerUnbreakableObject>() == null && objectCollided.GetComponent<BoosterBall>() == null)
            {
                if(!_used)
                {
                    _used = true;

                    switch(type)
                    {
                        case BallType.FIRE:
                        case BallType.GROWING:
                        case BallType.SCORE_MULTIPLIER:
                        case BallType.GUMMY:

                            BoostersManager.ModifyBall(this, type);
                            break;

                        default:

                            SetBallType(BallType.NORMAL);
                            break;
                    }
                }

                // These checks run on every qualifying hit, not just the first, so a ball still of
                // SCORE_MULTIPLIER type multiplies again on each hit.
                if(type == BallType.SCORE_MULTIPLIER)
                    BoostersManager.ScoreMultiply(transform.position);

                else if(type == BallType.DOUBLE_BALL)
                    BoostersManager.DoubleBall(this, (Vector2)transform.position, -incomingVelocity.normalized);

                else if(type == BallType.SHOCKWAVE)
                    BoostersManager.Shockwave(this, bombPrefab, transform.position);

                Vector3 cp = new Vector3(contactPoint.x, contactPoint.y);
                Quaternion rot = BoostersManager.CalculateHitRotation(transform.position, cp);
                // Adding 180 degrees turns the computed hit angle to face the opposite way.
                float angle = BoostersManager.CalculateHitAngle(transform.position, cp) + 180f;

                BoostersManager.ShowDeathParticles(deathParticles, hitParticles, transform.position, cp, rot, angle);
            }
        }
    }

    public void SetUsed()
    {
        _used = true;
    }

    public override Ball InstantiateNewBall()
    {
        // An unused DOUBLE_BALL, SHOCKWAVE, GUMMY or any other type falls through to the plain
        // clone below.
        if (type == BallType.FIRE || type == BallType.GROWING || type == BallType.SCORE_MULTIPLIER || (type == BallType.DOUBLE_BALL && _used))
        {
            GameObject prefab = GameController.instance.specialShotsManager.tileToBooster.normalBallPrefab;

            // type wins over futureType, checked in the order fire, growing, score multiplier,
            // gummy; a used DOUBLE_BALL with futureType GUMMY gets the gummy prefab, and with no
            // match keeps the normal prefab.
            if (type == BallType.FIRE || futureType == BallType.FIRE)
                prefab = GameController.instance.specialShotsManager.tileToBooster.fireBallPrefab;

            else if (type == BallType.GROWING || futureType == BallType.GROWING)
                prefab = GameController.instance.specialShotsManager.tileToBooster.growingBallPrefab;

            else if (type == BallType.SCORE_MULTIPLIER || futureType == BallType.SCORE_MULTIPLIER)
                prefab = GameController.instance.specialShotsManager.tileToBooster.scoreMultiplierBallPrefab;

            else if (type == BallType.GUMMY || futureType == BallType.GUMMY)
                prefab = GameController.instance.specialShotsManager.tileToBooster.gummyBallPrefab;

            Ball newBall = (Instantiate(prefab, transform.position, transform.rotation) as GameObject).GetComponent<Ball>();
            newBall.CopyBallAttributes(this);

            return newBall;
        }
        else
            return (Instantiate(gameObject, transform.position, transform.rotation) as GameObject).GetComponent<Ball>();
    }
}
