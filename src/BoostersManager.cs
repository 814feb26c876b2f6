/*
 * Static helpers that the booster effects call; each booster action increments
 * GameController.instance.usedBoosters once. The hit helpers compute a facing rotation and a
 * clockwise angle from the hit object toward the moving object. ShowDeathParticles uses these to
 * place and orient the effect objects, and later destroys them.
 */
using UnityEngine;

public static class BoostersManager 
{
	public static Quaternion CalculateHitRotation(Vector3 movingObjectPosition, Vector3 hitObjectPosition)
	{
		return Quaternion.LookRotation(Vector3.Normalize(movingObjectPosition - hitObjectPosition), Vector3.back);
	}
	
	public static float CalculateHitAngle(Vector3 movingObjectPosition, Vector3 hitObjectPosition)
	{
		// Subtracting the z Euler angle from 360 turns the counterclockwise angle from up into a
		// clockwise one: a direction pointing straight right gives 360 - 270 = 90.
		return 360f - Quaternion.FromToRotation(Vector3.up, Vector3.Normalize(movingObjectPosition - hitObjectPosition)).eulerAngles.z;
	}

	public static void ShowDeathParticles(GameObject deathParticles, GameObject hitParticles, 
	                                      Vector3 boosterPosition, Vector3 hitPosition, Quaternion rotation, float angle) 
	{
		GameObject deathEffects = GameObject.Instantiate(deathParticles) as GameObject;
		deathEffects.transform.position = boosterPosition;
		deathEffects.transform.rotation = rotation;

		GameObject hitEffects = GameObject.Instantiate(hitParticles) as GameObject;
		hitEffects.transform.position = hitPosition;

		RotableParticles rotable = deathEffects.GetComponent<RotableParticles>();

		if(rotable != null)
		{
			rotable.Rotate(angle);
		}

		// Both effect objects are removed after five seconds, whatever the particle duration.
		GameObject.Destroy(deathEffects, 5f);
		GameObject.Destroy(hitEffects, 5f);
	}

	public static void DoubleBall(Ball ball, Vector2 position, Vector2 direction)
	{
		ball.DuplicateBall(position, direction);
		GameController.instance.usedBoosters++;
	}

	public static void ModifyBall(Ball ball, BallType type)
	{
		// A BoosterBall is marked as used before its type changes.
		if(ball is BoosterBall)
			((BoosterBall)ball).SetUsed();
		
		// A GROWING_FIRE ball never changes, and a GROWING_SCORE ball ignores another GROWING
		// booster; the booster is still counted.
		bool keepType = ball.type == BallType.GROWING_FIRE ||
		                (ball.type == BallType.GROWING_SCORE && type == BallType.GROWING);
		
		if(!keepType)
		{
			// GROWING with FIRE in either order becomes GROWING_FIRE, and GROWING with
			// SCORE_MULTIPLIER becomes GROWING_SCORE. Anything else simply replaces the type, so
			// FIRE on a GROWING_SCORE ball yields FIRE.
			if((ball.type == BallType.GROWING && type == BallType.FIRE) ||
			   (ball.type == BallType.FIRE && type == BallType.GROWING))
			{
				ball.SetBallType(BallType.GROWING_FIRE);
			}
			else if((ball.type == BallType.GROWING && type == BallType.SCORE_MULTIPLIER) ||
			        (ball.type == BallType.SCORE_MULTIPLIER && type == BallType.GROWING))
			{
				ball.SetBallType(BallType.GROWING_SCORE);
			}
			else
			{
				ball.SetBallType(type);
			}
		}

		GameController.instance.usedBoosters++;
	}

	public static void ScoreMultiply(Vector3 position)
	{
		//Get multiplier from score categories
		int increase = (int) ScoreManager.GetDictionaryFromCategory("misc")["multiplierIncrease"];

		//When multiplier is one, the score will change to "x2.XX", so the incease must be one number smaller
		if(GameController.instance.scoreMultiplier == 1 && increase > 1)
		{
			// With an increase of 3, a multiplier of 1 passes 2 to IncreaseMultiplier, while a
			// multiplier of 2 passes 3.
			GameController.instance.IncreaseMultiplier(increase-1);
		}
		else
		{
			GameController.instance.IncreaseMultiplier(increase);
		}

		GameController.instance.scoreManager.scoreContainer.OnMultiplierChanged(position);
		
		if((SoundManager.Instance.GameSounds != null))
		{				
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.scoreMultiplierEffect);
		}
		
		GameController.instance.usedBoosters++;
	}

	public static void Shockwave(Ball ball, GameObject bombPrefab, Vector3 position)
	{
		GameObject bomb = GameObject.Instantiate(bombPrefab) as GameObject;
		bomb.transform.position = position;
		bomb.GetComponent<Bomb>().ball = ball;
		// The bomb explodes after half a second of unpaused time, and ExplodeDelayed runs before
		// the bomb's own Start.
		bomb.GetComponent<Bomb>().ExplodeDelayed(0.5f);
		GameController.instance.usedBoosters++;
	}
}
