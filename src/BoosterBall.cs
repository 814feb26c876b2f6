/*
 * Runs a booster ball's power on impact. The base Ball collision runs first, and pass-through
 * scenario objects are ignored. The first hit that counts sets _used and either converts the ball
 * through BoostersManager or sets it to NORMAL. Every hit that counts then fires the matching
 * effect and plays particles. InstantiateNewBall picks a prefab from type or futureType when it
 * spawns the replacement.
 */
using UnityEngine;

public class BoosterBall : Ball 
{
	public GameObject deathParticles;
	public GameObject hitParticles;
	public GameObject bombPrefab;

	protected bool _used;

	public override void BaseCollision(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject collisionableObject)
	{
		base.BaseCollision(objectCollided, collisionNormal, incomingVelocity, contactPoint, collisionableObject);

		// If the ball is inactive after the base handling, no booster effect or particles play.
		if (!gameObject.activeSelf)
			return;

		// Floor hits always count. Other scenario objects with a bouncer, portal, unbreakable
		// trigger or BoosterBall component are skipped, so they neither use up the booster nor
		// show particles.
		if (objectCollided.layer == LayerMask.NameToLayer("Scenario") && !objectCollided.CompareTag("Floor"))
		{
			// los siguientes componentes de los objetos de escenario deben ser ignorados, así la booster ball puede pasar a través de ellos
			if (objectCollided.GetComponent<BouncerObject>() != null || objectCollided.GetComponent<PortalObject>() != null || objectCollided.GetComponent<TriggerUnbreakableObject>() != null ||objectCollided.GetComponent<BoosterBall>() != null)
				return;
		}

		// modificar la bola cuando choca la primera vez
		if (!_used)
		{
			// Setting _used first makes this switch run once per ball. SetUsed can mark it without
			// a collision.
			_used = true;
			switch (type)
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

		// aplicar el efecto del booster
		if (type == BallType.SCORE_MULTIPLIER)
		{
			BoostersManager.ScoreMultiply(transform.position);
		}
		else if (type == BallType.DOUBLE_BALL)
		{
			BoostersManager.DoubleBall(this, transform.position, -incomingVelocity.normalized);
		}
		else if (type == BallType.SHOCKWAVE)
		{
			BoostersManager.Shockwave(this, bombPrefab, transform.position);
		}

		// reproducir animación de colisión
		Vector3 contactPointV3 = new Vector3(contactPoint.x, contactPoint.y);
		
		Quaternion hitRotation = BoostersManager.CalculateHitRotation(transform.position, contactPointV3);
		// The 180-degree offset turns a returned 30 into 210.
		float hitAngle = BoostersManager.CalculateHitAngle(transform.position, contactPointV3) + 180;
		
		BoostersManager.ShowDeathParticles(deathParticles, hitParticles, transform.position, contactPointV3, hitRotation, hitAngle);
	}

	public void SetUsed()
	{
		_used = true;
	}

	public override Ball InstantiateNewBall()
	{
		// Only these cases build a fresh prefab and copy attributes. Every other case clones this
		// GameObject.
		if (type == BallType.FIRE || type == BallType.GROWING || type == BallType.SCORE_MULTIPLIER || (type == BallType.DOUBLE_BALL && _used))
		{
			// Normal prefab is the fallback, for example for a used DOUBLE_BALL whose futureType
			// picks no booster.
			GameObject newBallGO = GameController.instance.specialShotsManager.tileToBooster.normalBallPrefab;

			// Branch order settles conflicts: type GROWING with futureType FIRE yields the fire
			// prefab.
			if (type == BallType.FIRE || futureType == BallType.FIRE)
			{
				newBallGO = GameController.instance.specialShotsManager.tileToBooster.fireBallPrefab;
			}
			else if (type == BallType.GROWING || futureType == BallType.GROWING)
			{
				newBallGO = GameController.instance.specialShotsManager.tileToBooster.growingBallPrefab;
			}
			else if (type == BallType.SCORE_MULTIPLIER || futureType == BallType.SCORE_MULTIPLIER)
			{
				newBallGO = GameController.instance.specialShotsManager.tileToBooster.scoreMultiplierBallPrefab;
			}
			else if (type == BallType.GUMMY || futureType == BallType.GUMMY)
			{
				newBallGO = GameController.instance.specialShotsManager.tileToBooster.gummyBallPrefab;
			}

			Ball newBall = (Instantiate(newBallGO, transform.position, transform.rotation) as GameObject).GetComponent<Ball>();
			newBall.CopyBallAttributes(this);

			return newBall;
		}
		else
		{
			return (Instantiate(gameObject, transform.position, transform.rotation) as GameObject).GetComponent<Ball>();
		}
	}
}
