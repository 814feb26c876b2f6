using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
  This class manages the undo effect.
*/
public class UndoEffects : MonoBehaviour 
{
	/// <summary>
	/// Undo sweeps a restore height from MIN_Y up to MAX_Y, so objects reappear bottom-up.
	/// </summary>
	const float MIN_Y = 7f;
	const float MAX_Y = 14f;

	public float animationTime;

 	public Animator animator;
 	public Animator characterAnimator;

	public ParticleSystem particles;

	public ParticleSystem ballSpawnParticles;

	public SplineBase ballPoolSpline;
	public Transform firstBallPos;
	public GameObject rewindBallParticles;

	Action _callback;

	GameController gameController;

	// A mask representing balls previously returned (usefull for mechanics like illuminable walls)
	GameObject[] ballsReturned;

	TileToBooster tileToBooster;

	void Start()
	{
		Messenger.AddListener<Animator, AnimatorStateInfo> ("AnimationEnded", OnAnimationEnded);

		gameController = GetComponent<GameController>();

		tileToBooster = GetComponentInChildren<TileToBooster>();
	}

	void OnDestroy()
	{
		StopAllCoroutines();

		Messenger.RemoveListener<Animator, AnimatorStateInfo> ("AnimationEnded", OnAnimationEnded);
	}

	// Start an animation
	public void Play(Dictionary<Originator, Memento> objectsToRestore, Action callback)
	{
		// Restore objects in mementos (like iterating cubes back to their original position)
		if (objectsToRestore != null)
		{
			Dictionary<Originator, Transform> transforms = new Dictionary<Originator, Transform>();

			foreach(var m in objectsToRestore)
			{
				// Destroyed originators compare equal to null under Unity's overload and are left
				// out, so they are never restored.
				if (m.Key != null)
				{
					transforms.Add(m.Key, m.Key.transform);
				}
			}

			StartCoroutine(RestoreMementosByHeight(objectsToRestore, transforms));
		}

		_callback = callback;

		if (characterAnimator != null)
		{
			characterAnimator.Play("PowerUp");	
		}

		if (this.particles != null)
			this.particles.gameObject.SetActive(true);

		int index = 0;

		BallType[] ballValues = new BallType[gameController.ballsToUndo.Count];
		// Filled from the end because the record is a stack: the most recent shot is popped first
		// into the last slot, keeping ballValues in the same order as ballsToUndo.
		for (int i = ballValues.Length - 1; i >= 0; i--)
		{
			ballValues[i] = Cannon.ballTypesRecord.Pop ();
		}

		foreach (Vector3 pos in gameController.ballsToUndo)
		{
			// Returned balls are spaced 2.1 radii apart along the pool curve; with radius 0.5,
			// index 2 sits at distance 2.1.
			Vector2 cachedPosition = (Vector2) ballPoolSpline.PositionAtDistance(gameController.cannon.drawer.ballRadius * 2.1f * index);

			StartCoroutine(UndoBallAnimation(pos, cachedPosition, index, ballValues[index]));

			// Spawn particles are staggered 0.3 s per ball at each ball's target slot.
			StartCoroutine (ReturnBall(cachedPosition, index * 0.3f));

			index++;
		}

		// Each UndoBallAnimation fills its own index once its ball arrives; slots of balls still
		// in flight stay null.
		ballsReturned = new GameObject[index];

		// The pool is pushed back 2.2 radii per returned ball, slightly more than their 2.1
		// spacing; 3 balls of radius 0.5 give 3.3.
		float distance = index * gameController.cannon.drawer.ballRadius * 2.2f;

		StartCoroutine(
				gameController.cannon.pool.MoveBallsAlongCurve(
						gameController.cannon.pool.GetBalls(),
						ballPoolSpline, distance, animationTime * 0.2f, 0)
		);

		// Ball flights last 0.6 and the pool shift 0.2 of animationTime, so by this call the
		// returned balls are normally in place.
		Invoke("OnAnimEnd", animationTime);
	}

	/// <summary>
	/// After a 0.25 s pause the height rises linearly over 1.1 s; at accum 0.55 it is 10.5. Objects
	/// above the final height are not restored here.
	/// </summary>
	IEnumerator RestoreMementosByHeight(Dictionary<Originator, Memento> mementos, Dictionary<Originator, Transform> transforms)
	{
		float accum = 0;

		float currentHeight = 0;

		List<Originator> originatorsToRemove = new List<Originator>();

		yield return new WaitForSeconds(0.25f);

		while (accum < 1.1f)
		{
			accum += Time.deltaTime;

			currentHeight = MIN_Y + (MAX_Y - MIN_Y) * (accum / 1.1f);

			foreach (var pair in transforms)
			{
				if (pair.Key is Snowgie)
				{
					// Snowgies are tested by their saved position, other objects by where they are
					// now.
					SnowgieMemento memento = mementos[pair.Key] as SnowgieMemento;

					if (memento.position.y <= currentHeight)
					{
						pair.Key.RestoreFromMemento(mementos[pair.Key]);
						originatorsToRemove.Add(pair.Key);
					}
				}
				else if (pair.Key is CollisionableObject)
				{
					if (pair.Value.position.y <= currentHeight)
					{
						if (pair.Key is SunflowerObject)
						{
							pair.Key.RestoreFromMemento (mementos[pair.Key]);
							originatorsToRemove.Add(pair.Key);
						}
						else if (!(pair.Key as CollisionableObject).IsAlive ||
							(pair.Key is MultiStateMortalObject && ((pair.Key as MultiStateMortalObject).GetCurrentHits > 0)))
						{
							pair.Key.RestoreFromMemento(mementos[pair.Key]);
							(pair.Key as CollisionableObject).Respawn(0, 1);
	
							if (pair.Key is IlluminableObject)
							{
								(pair.Key as IlluminableObject).illuminatedByBomb = false;
							}

							originatorsToRemove.Add(pair.Key);
						}
					}
				}
				else
				{
					pair.Key.RestoreFromMemento (mementos[pair.Key]);
					originatorsToRemove.Add(pair.Key);
				}
			}

			// Removal happens after the loop because a dictionary cannot change while it is being
			// enumerated.
			for (int i = 0; i < originatorsToRemove.Count; i++)
			{
				mementos.Remove(originatorsToRemove[i]);
				transforms.Remove(originatorsToRemove[i]);
			}

			originatorsToRemove.Clear();

			yield return null;
		}
	}

				
	void OnAnimEnd()
	{
		// Registered from last to first, each at 0; null slots are skipped.
		for (int i = ballsReturned.Length - 1; i >= 0; i--)
		{
			if (ballsReturned[i] != null)
				gameController.cannon.pool.RegisterBall(ballsReturned[i], 0);
		}

		gameController.cannon.pool.RestoreBallsCollider();
		_callback();

		// The aim line is drawn only while balls remain.
		gameController.cannon.DrawLine = gameController.cannon.RemainingBalls() > 0;

		if (particles != null)
			particles.gameObject.SetActive(false);

		GameController.instance.cannon.drawer.ChangeConfig(GameController.instance.cannon.pool.GetFirstBall().type, false);
	}

	void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
	{
		if (this.animator == animator)
		{
			_callback();
		}
	}

	IEnumerator UndoBallAnimation(Vector2 fromPosition, Vector2 toPosition, int index, BallType lastShotBallType)
	{
		float elapsedTime = 0;

		Ball newBall = null;

		switch (lastShotBallType)
		{
		case BallType.DOUBLE_BALL :

			newBall = ((GameObject) GameObject.Instantiate(tileToBooster.doubleBoosterBallPrefab)).GetComponent<Ball>();

			break;
		case BallType.FIRE :

			newBall = ((GameObject) GameObject.Instantiate(tileToBooster.fireBoosterBallPrefab)).GetComponent<Ball>();

			break;
		case BallType.GROWING :

			newBall = ((GameObject) GameObject.Instantiate(tileToBooster.growingBoosterBallPrefab)).GetComponent<Ball>();

			break;
		case BallType.SCORE_MULTIPLIER :

			newBall = ((GameObject) GameObject.Instantiate(tileToBooster.scoreBoosterBallPrefab)).GetComponent<Ball>();

			break;
		case BallType.SHOCKWAVE :

			newBall = ((GameObject) GameObject.Instantiate(tileToBooster.shockwaveBoosterBallPrefab)).GetComponent<Ball>();

			break;
		default :

			newBall = ((GameObject) GameObject.Instantiate(tileToBooster.normalBallPrefab)).GetComponent<Ball>();

			break;
		}

		newBall.RigidBody.isKinematic = true;
		newBall.Collider.enabled = false;
		newBall.transform.position = fromPosition;
		// Undoes the level scale so the clone matches the level's ball size.
		newBall.transform.localScale /= Level.Instance.SelectedLevel.scale;

		// There seems to be a bug trailrending with a trail received in a clone
		if (newBall.trail != null)
		{
			newBall.trail.SetActive(false);
		}

		GameObject instantiatedBallParticles = (GameObject) Instantiate(rewindBallParticles);
		instantiatedBallParticles.transform.parent = newBall.transform;
		instantiatedBallParticles.transform.localPosition = Vector3.zero;

		// Stops on arrival or at 0.6 of animationTime, whichever comes first.
		while (Vector2.Distance(newBall.transform.position, toPosition) > 0 && elapsedTime < animationTime * 0.6f)
		{
			newBall.transform.position = Vector2.Lerp(fromPosition, toPosition, elapsedTime / (animationTime * 0.6f));
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// Just to be sure, so the ball doesn't get lost
		newBall.transform.position = toPosition;
		ballsReturned[index] = newBall.gameObject;

		// Rewind particles outlive the flight by 1.7 s.
		Destroy(instantiatedBallParticles, 1.7f);
	}

	float DistanceByTime(float elapsedTime)
	{
		// Maps 0..animationTime to 0.05..0.4; half of animationTime gives 0.225.
		return Mathf.Lerp(0.05f, 0.4f, elapsedTime / animationTime);
	}

	IEnumerator ReturnBall(Vector2 position, float offset)
	{
		float elapsedTime = 0;

		while (elapsedTime < offset)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		ParticleSystem particles = (ParticleSystem) Instantiate(ballSpawnParticles);
		particles.transform.position = position;

		Destroy(particles.gameObject, 3);
	}
}
