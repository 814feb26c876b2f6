using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;

public class BoostersPackPowerUpButton : PowerUpButton {
    public TileToBooster tileToBooster;
    public AnimationCurve explosionCurve;
    public AnimationCurve dampingCurve;

    public GameObject board;
    public GameObject particles;
    protected int animationsPending = 0;

    public Vector2 maskSize = new Vector2(2.46f, 2.08f);
    protected const float minX = -6.17f;
    protected const float maxX = 5.96f;

    public float attractionDelay = 1f;

    protected bool overrideTutorial;

    public bool blockedByTutorial;

    private Action _onAllAnimationsFinished;

    /// <summary>
    /// The power-up needs more than two balls queued in the cannon pool.
    /// </summary>
    public virtual bool CanBeUsed
    {
        get
        {
            return GameController.instance.cannon.pool.GetBalls().Count > 2;
        }
    }

    protected override void Start()
    {
        base.Start();
        // Both listeners are removed in OnDestroy. Keep the two lists matched.
        Messenger.AddListener ("RemainingBallsUpdated", Refresh);
        Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    protected override void OnDestroy ()
    {
        base.OnDestroy ();
        Messenger.RemoveListener ("RemainingBallsUpdated", Refresh);
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    protected void OnLevelLoaded(Camera mainCamera)
    {
        Refresh ();
    }

    public override void Refresh ()
    {
        OnPowerUpsAdded (powerUpType);
        // The button stays locked while any booster from the last tap is still flying.
        button.interactable = !blockedByTutorial && !GameController.instance.GameWon && animationsPending == 0 && CanBeUsed;

        Image[] images = GetComponentsInChildren<Image>();
        foreach (Image image in images)
        {
            image.color = !GameController.instance.GameWon && IsAvailable && CanBeUsed ? button.colors.normalColor : disabledColor;
        }
    }

    protected override void PowerUpSelected ()
    {
        base.PowerUpSelected();
        if (IsAvailable && animationsPending == 0 && CanBeUsed)
        {
            ScaleUp ();
            button.interactable = false;
            // Boosters burst out from a fixed world point above the board.
            OnTap(new Vector3(0, 10.14f, 0));
        }
    }

    protected override void Deactivate ()
    {
        Messenger.Broadcast("CannonLoseFocus", false);
        ScaleDown();
        base.Deactivate();
    }    

    /// <summary>
    /// Subclasses override this to supply a different set of boosters.
    /// </summary>
    protected virtual void LoadBoosterTypes(out List<Booster> boosterTypes)
    {
        boosterTypes = new List<Booster>
        {
            Booster.growingBall,
            Booster.fireBall,
            Booster.doubleBall,
            Booster.scoreMultBall,
        };
    }

    public void OnTap (Vector3 worldPosition)
    {
        if(active && animationsPending == 0 && CanBeUsed)
        {
            List<Booster> boosterTypes;
            LoadBoosterTypes(out boosterTypes);

            int numberOfScoreMultipliers = 0;

            List<GameObject> balls = GameController.instance.cannon.pool.GetBalls();
            for(int i = 0; i < balls.Count; i++)
            {
                if(balls[i] != null)
                {
                    Ball ball = balls[i].GetComponent<Ball>();
                    if (ball != null && ball.type == BallType.SCORE_MULTIPLIER)
                        numberOfScoreMultipliers++;
                }
            }

            // Example: 4 types and 1 score-multiplier ball give 3, which removes scoreMultBall.
            // The extra Remove calls do nothing. The multiplier survives only when the pool
            // already holds at least as many score-multiplier balls as there are types.
            int difference = boosterTypes.Count - numberOfScoreMultipliers;
            if(difference > 0)
            {
                for (int i = 0; i < difference; i++)
                {
                    boosterTypes.Remove(Booster.scoreMultBall);
                }
            }

            // Fisher-Yates shuffle. Range(int, int) excludes its upper bound, so pos lies in [i,
            // Count-1].
            for (int i = 0; i < boosterTypes.Count; i++)
            {
                Booster boosterType = boosterTypes[i];
                int pos = UnityEngine.Random.Range(i, boosterTypes.Count);
                boosterTypes[i] = boosterTypes[pos];
                boosterTypes[pos] = boosterType;
            }
            
            AnimateBoosters(false, boosterTypes, worldPosition);
        }
    }

	public void AnimateBoosters(bool preLevel, List<Booster> boosterTypes, Vector2 initialPosition) {
		List<Transform> boosters = new List<Transform>();
		List<Vector3> destinationBalls = new List<Vector3>();
		List<int> targetIndexes = new List<int>();
		List<Booster> assignedTypes = new List<Booster>();
		int i;

		// Booster i aims at pool ball i. Balls that fail the candidate check, or yield no tile,
		// get no booster.
		for (i = 0; i < boosterTypes.Count; i++) {
			List<GameObject> ballList = GameController.instance.cannon.pool.GetBalls ();
			if (ballList.Count > i) {
				Ball destinationBall = ballList [i].GetComponent<Ball> ();

				if (tileToBooster.CheckBoosterCandidateConditions (destinationBall, true)) {
					Transform booster = tileToBooster.CreateBoosterTile (boosterTypes[i]);

					if (booster == null) {
						continue;
					}

					boosters.Add (booster);
					destinationBalls.Add (destinationBall.transform.position);
					targetIndexes.Add (i);
					assignedTypes.Add (boosterTypes[i]);
				}
			}
		}

		if (boosters == null || boosters.Count == 0)
			return;

		// Cleared before a new batch so unlock callbacks from an earlier batch are not run again.
		_onAllAnimationsFinished = null;
		for (i = 0; i < boosters.Count; i++) {
			// Integer division. 3 boosters leave at 0, 120 and 240 degrees. 7 boosters step 51
			// degrees, leaving a small gap.
			int angle = (360 / boosters.Count) * i;
			Vector2 direction = Quaternion.Euler (0f, 0f, -angle) * Vector2.up;
			StartCoroutine (AnimateBooster (preLevel, targetIndexes [i], boosters [i], direction, initialPosition, destinationBalls [i], assignedTypes [i]));
			// Each coroutine decrements this when it lands. The last one to land runs the shared
			// callback.
			animationsPending++;
		}

		Instantiate (particles, new Vector3(initialPosition.x, initialPosition.y, 0), Quaternion.Euler (90f, 0f, 0f));
	}
    
    protected IEnumerator AnimateBooster (bool preLevel, int targetIndex, Transform tile, Vector2 exitDirection, Vector2 origin, Vector3 destinationBall, Booster boosterType) {
        // Unparented so Translate and position work in world space.
        tile.SetParent(null);

        tile.position = new Vector3(origin.x, origin.y, tile.position.z);

        BoosterObject booster = tile.GetComponent<BoosterObject>();
        // The collider is off during flight so the tile cannot hit anything on the way.
        booster.GetComponent<Collider2D>().enabled = false;
        booster.trail.SetActive(true);

        float time = 0;
        // The outward push applies only until the last key of explosionCurve. After that only
        // attraction moves the tile.
        float endTime = explosionCurve.keys[explosionCurve.keys.Length-1].time;
        Vector2 destinationBallTruncated = (Vector2)destinationBall;
        // Loops until the tile is within 0.025 units of the target ball. There is no time limit.
        while ((destinationBallTruncated - (Vector2)tile.position).magnitude > 0.025f) {
            if(time < endTime)
            {
                tile.Translate(exitDirection * explosionCurve.Evaluate(time) / 100);
            }

            float attractionSpeed = 0.4f;

            // Each frame the tile moves at most 0.4 units and never past the target. Movement is
            // scaled by 1 - dampingCurve(time - attractionDelay).
            tile.Translate((destinationBallTruncated - (Vector2)tile.position).normalized * Mathf.Min(attractionSpeed, (destinationBallTruncated - (Vector2)tile.position).magnitude) * (1f - dampingCurve.Evaluate(time - attractionDelay)));

            time += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        
        // Any booster not listed below leaves the ball NORMAL.
        BallType type = BallType.NORMAL;

        switch (boosterType)
        {
            case Booster.doubleBall:
                type = BallType.DOUBLE_BALL;
                break;
            case Booster.fireBall:
                type = BallType.FIRE;
                break;
            case Booster.scoreMultBall:
                type = BallType.SCORE_MULTIPLIER;
                break;
            case Booster.growingBall:
                type = BallType.GROWING;
                break;
            case Booster.shockWaveBall:
                type = BallType.SHOCKWAVE;
                break;
            case Booster.gummyBall:
                type = BallType.GUMMY;
                break;
        }

        Destroy(booster.gameObject);

        TileToBooster tileToBooster = this.tileToBooster;
        int target = targetIndex;

        Ball newBooster = tileToBooster.ReplaceBall (tileToBooster.GetBoosterCandidate (target, true, true), type, false, target);
        // The new ball stays locked until every booster in the batch has landed. The lambda
        // captures this coroutine's own ball.
        tileToBooster.SetBallLock (newBooster, true);
        _onAllAnimationsFinished += () => {
                tileToBooster.SetBallLock(newBooster, false);
        };


        animationsPending--;

        // Only the last booster to land unlocks the balls, consumes the power-up (pre-level use
        // does not) and refreshes the ball count.
        if(animationsPending == 0)
        {
            _onAllAnimationsFinished();

            if (!preLevel)
            {
                base.OnPowerUpUsed(powerUpType);
            }

            Messenger.Broadcast("RemainingBallsUpdated");
        }
    }
}
