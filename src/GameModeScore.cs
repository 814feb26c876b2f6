using UnityEngine;
using System.Collections;

public class GameModeScore : GameMode
{
	private int goalScore;

	public override void Init()
	{
		Messenger.AddListener("ScoreChanged", OnScored);
		Messenger.AddListener<MonoBehaviour, Ball>("Scored", OnScored);

		string extraInfo = Level.Instance.SelectedLevel.extra;

		goalScore = int.Parse(extraInfo);

		OnScored();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger.RemoveListener("ScoreChanged", OnScored);
		Messenger.RemoveListener<MonoBehaviour, Ball>("Scored", OnScored);
	}

	public override bool CanWinInOneMove()
	{
		return false;
	}

	/// <summary>
	/// Goes negative once the score passes the target.
	/// </summary>
	public override int GetRemainingGoals()
	{
		return goalScore - gameController.scoreManager.Score;
	}

	public override string GetGoalName()
	{
		return string.Empty;
	}

	public override float GetRemainingGoalsPercentage()
	{
		// Raw point difference, the same value as GetRemainingGoals.
		return goalScore - gameController.scoreManager.Score;
	}

	public override void UpdateGoal()
	{
		RemainingGoalsUpdated(GetRemainingGoals());

		gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, -1, goalScore, -1, -1, -1, -1, -1, -1);
	}

	private void OnScored()
	{
		OnScored(null, null);
	}

	private void OnScored(MonoBehaviour objMonobehaviour, Ball ball)
	{
		UpdateGoal();

		if (!gameAlreadyLost && !_gameWon && gameController.scoreManager.Score >= goalScore)
		{
			// Set before the coroutine so later score events cannot start a second win.
			_gameWon = true;
			StartCoroutine(WaitForBalls(objMonobehaviour, ball));
		}
	}

	private IEnumerator WaitForBalls(MonoBehaviour objMonobehaviour, Ball ball)
	{
		// Win waits until no ball is alive, polling every 0.05 seconds.
		while (gameController.numBallsAlive > 0)
		{
			yield return new WaitForSeconds(0.05f);
		}

		gameController.Win(objMonobehaviour == null ? null : objMonobehaviour.gameObject, ball);
	}

	/// <summary>
	/// The score is held by scoreManager, so the snapshot carries no data and restoring just
	/// re-evaluates the goal.
	/// </summary>
	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		Memento memento = new Memento();
		caretaker.AddMemento(this, memento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		OnScored();
	}
}
