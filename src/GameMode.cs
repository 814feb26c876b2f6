using System.Collections.Generic;
using UnityEngine;

/*
 This class encapsulates state and logic related to different game modes like build grid or destroy towers. Every time
 a new game mode wants to be added, you just need to add a component to the base script "GameMode"
*/
public abstract class GameMode : Originator
{
	/// <summary>
	/// Static, so every mode shares one win flag; OnEnable resets it.
	/// </summary>
	protected static bool _gameWon = false;

	public static bool GameWon()
	{
		return _gameWon;
	}

	protected bool gameAlreadyLost;

	protected int remainingGoals;

	public GameController gameController;

	public FinalBounceEffect finalBounceEffect;

	// The effect that shows the animated zoomed panel when the final goal is going to be achieved 
	// will be shown when remaining <= remainingGoalsToActivateZoom
	protected int remainingGoalsToActivateZoom = 3;

	public virtual void Init()
	{
	}

	public virtual void ObjectConverted (CollisionableObject oldObject, CollisionableObject newObject) {}

	public virtual void ObjectCreated (CollisionableObject newObject) {}

	public abstract bool CanWinInOneMove();
	public abstract int GetRemainingGoals();
	public abstract string GetGoalName();
	public abstract float GetRemainingGoalsPercentage();
	public abstract void UpdateGoal();

	public virtual void ShowMoreBallsPopover()
	{
		gameController.ShowMoreBallsPopover();
		// Marks the game lost so a later goal hit cannot declare a win.
		gameAlreadyLost = true;
	}

	protected virtual void OnEnable()
	{
		_gameWon = false;
	}

	public virtual void BallDied(Ball ball)
	{
	}

	public virtual void NoMoreBalls()
	{
		if (!_gameWon)
		{
			gameController.ShowMoreBallsPopover();
		}
	}

	public virtual void RemainingGoalsUpdated(int _remainingGoals)
	{
		remainingGoals = _remainingGoals;

		// If remaining goals is lower than a constant, check all active collectibles
		if (finalBounceEffect != null && remainingGoals > 0 && remainingGoals <= remainingGoalsToActivateZoom)
		{
			List<CollisionableObject> goalsToCheck = new List<CollisionableObject>();

			// Convert GameObjects to CollistionableObjects
			for (int i = 0; i < gameController.goals.Count; i++)
			{
				if (gameController.goals[i] != null)
				{
					CollisionableObject collisionableObject = gameController.goals[i].GetComponent<CollisionableObject>();

					if (collisionableObject.IsAlive)
					{
						// Only goals that one more hit could finish are checked.
						if (!(collisionableObject is MortalObject) ||
							(collisionableObject as MortalObject).LivesLeft <= 1)
						{
							goalsToCheck.Add(collisionableObject);

							collisionableObject.ActivateEffectCheck(gameController.ballsAlive);
						}
					}
				}
			}

			finalBounceEffect.ActivateEffectCheck(goalsToCheck);
		}
	}

	// Trigger this method from every GameMode to show the zoomed effect for the final collectible
	public virtual void OnTrajectoryPredicted(Ball ball, TrajectoryData? _trajectoryData)
	{
		if (!_trajectoryData.HasValue)
		{
			finalBounceEffect.ZoomOut(false);
			return;
		}

		TrajectoryData trajectoryData = _trajectoryData.Value;

		// Show every ball that intersects the last collectible
		if (GameMode._gameWon == false && trajectoryData.goalsCollided.Count >= remainingGoals)
		{
			finalBounceEffect.ZoomIn(ball, trajectoryData.lastGoalInTrajectory, trajectoryData.lastGoalPositionIndex, true);
		}
		// If there are 2 collectibles and 2 objects are predicted close to touching collectibles that still aren't touched, show almost effect
		else if (GameMode._gameWon == false && trajectoryData.goalsCollided.Count < remainingGoals && trajectoryData.goalsCollided.Count + trajectoryData.objectsCloseButNotCollided.Count >= remainingGoals && !(ball is Fireball))
		{
			if (trajectoryData.lastGoalPositionIndex < 5)
			{
				// If last goal is in a position lower than decided, don't show it because fireballs don't touch it
				return;
			}

			finalBounceEffect.ZoomIn(ball, trajectoryData.lastGoalInTrajectory, trajectoryData.lastGoalPositionIndex, false);
		}
		else 
		{
			// Check if new balls refresh the zoom
			if (GameMode._gameWon == false && trajectoryData.goalsCollided.Count < remainingGoals)
			{
				// A zoom held for another ball is not cancelled by this ball's prediction.
				if (finalBounceEffect.IsZoomed == false || finalBounceEffect.WinningBall == ball)
				{
					finalBounceEffect.ZoomOut(false);
				}
			}
		}
	}
}
