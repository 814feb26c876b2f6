using System.Collections.Generic;
using UnityEngine;

/*
 Every level will have a smarter behavior than just destroying these objects. This class encapsulates some 
 #collectible logic#
*/
public class GameModeBuild : GameMode
{
	private int _numBuildingGoals;
	private int _totalBuildingGoals;

	private List<int> sculpture;

	// Copies of the placed pieces, kept per memento
	private Dictionary<Memento, List<int>> sculptureSnapshots = new Dictionary<Memento, List<int>>();

	// Register the last time an object has been hit
	private float lastHit = -1;
	
	public override void Init()
	{
		this.sculpture = new List<int>();

		// Removed again in OnDestroy.
		Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);

		BuildingObject[] buildingBricks = GetComponentsInChildren<BuildingObject>();

		_totalBuildingGoals = buildingBricks.Length;

		this.gameController.goals = new List<GameObject>();

		// Unreference object removes an item from a list. To avoid to lose the number we set first all references, so
		// when we destroy the objects, the count of this list remains the same.
		// Also, we must take in account the WIN CONDITION NUMBER and the ORDER in which they are inserted
		foreach(BuildingObject buildingBrick in buildingBricks)
		{
			this.gameController.goals.Add(buildingBrick.gameObject);
		}
		
		UpdateGoal();
	}

	public override bool CanWinInOneMove()
	{
		return true;
	}

	public override int GetRemainingGoals()
	{
		return _totalBuildingGoals - _numBuildingGoals;
	}

	public override string GetGoalName()
	{
		return string.Empty;
	}

	public override float GetRemainingGoalsPercentage()
	{
		// 3 of 8 built gives 37.5, rounded to 38, so 62 is returned.
		return 100 - Mathf.Round(Mathf.Clamp01(((float) this._numBuildingGoals) / this._totalBuildingGoals) * 100);
	}

	public override void UpdateGoal()
	{
		LevelType levelType = Level.Instance.SelectedLevel.type;

		if (levelType == LevelType.BUILD_A_SCULPTURE)
		{
			this.gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, this._numBuildingGoals, this._totalBuildingGoals, -1, -1, -1, -1, -1, -1);
		}
		else
		{
			Debug.LogWarning(name + ", GameModeBuild component: level type is different to a build objective.");
		}

		RemainingGoalsUpdated(GetRemainingGoals());
	}

	void OnObjectHit(CollisionableObject objectHit, Ball ball)
	{
		if (_gameWon)
		{
			return;
		}

		if (objectHit.isGoal)
		{
			if (objectHit is BuildingObject)
			{
				int value = (objectHit as BuildingObject).order;

				// A repeat hit on an already placed piece within 1 s is ignored.
				if ((Time.time - lastHit) < 1.0f)
				{
					if (sculpture.Contains(value))
					{
						return;
					}
				}

				lastHit = Time.time;

				// A repeat hit after that moves its order value to the end without counting it
				// again.
				if (sculpture.Contains(value))
				{
					sculpture.Remove(value);
				}
				else
				{
					this._numBuildingGoals++;
				}

				sculpture.Add(value);
			}

			UpdateGoal();

			// No win after the more-balls popover has marked the game lost.
			if (gameAlreadyLost == false && _gameWon == false)
			{
				if (IsLevelWon())
				{
					_gameWon = true;
					gameController.Win (objectHit.gameObject, ball);
				}
			}
		}
	}

	private bool IsLevelWon()
	{
		bool result = false;

		if (this._numBuildingGoals == this._totalBuildingGoals)
		{
			result = true;

			// The win also needs the pieces hit in strictly ascending order.
			if (sculpture.Count >= 2)
			{
				for (int i = 1; i < sculpture.Count; i++)
				{
					result = sculpture[i-1] < sculpture[i];

					if (!result)
					{
						break;
					}
				}
			}

			if (!result)
			{
				ResetBuilding();
			}
		}

		return result;
	}

	private void ResetBuilding()
	{
		// Wrong order keeps only the last piece hit: [1, 3, 2] becomes [2] with a count of 1.
		int lastValue = sculpture[sculpture.Count - 1];

		sculpture.Clear();
		sculpture.Add(lastValue);

		_numBuildingGoals = 1;

		BuildingObject[] buildingBricks = GetComponentsInChildren<BuildingObject>();
		for (int i = 0; i < buildingBricks.Length; i++)
		{
			buildingBricks[i].ResetBuilding();
		}

		UpdateGoal();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
	}

	protected override void OnSaveToMemento(Caretaker caretaker) 
	{
		// Only the two counters go into the memento; the placed pieces are kept alongside it.
		GameModeBuildMemento memento = new GameModeBuildMemento ();
		sculptureSnapshots[memento] = new List<int>(this.sculpture);
		memento.numBuildingGoals = this._numBuildingGoals;
		memento.totalBuildingGoals = this._totalBuildingGoals;
		caretaker.AddMemento (this, memento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		GameModeBuildMemento gameModeBuildMemento = memento as GameModeBuildMemento;
		_numBuildingGoals = gameModeBuildMemento.numBuildingGoals;
		_totalBuildingGoals = gameModeBuildMemento.totalBuildingGoals;
		List<int> savedSculpture;
		if (sculptureSnapshots.TryGetValue(memento, out savedSculpture))
		{
			sculpture = new List<int>(savedSculpture);
		}
		UpdateGoal();
	}
}
