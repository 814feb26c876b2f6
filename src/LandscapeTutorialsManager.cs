using UnityEngine;

/// <summary>
/// Runs the in-game side of a level's tutorial. The tutorial holds the controls until the board
/// has been revealed (noRestoreControlAfterPause keeps a pause from handing them back earlier),
/// then gives them to the player. The blizzard tutorial then lets the blizzard start; the snowgies
/// tutorial ends with the first shot.
/// </summary>
public class LandscapeTutorialsManager : MonoBehaviour
{
	public static bool noRestoreControlAfterPause;

	private Tutorials _tutorial;

	void Start()
	{
		_tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		noRestoreControlAfterPause = _tutorial != Tutorials.NONE;
		Messenger.AddListener("StartAnimationEnded", OnStartAnimationEnded);
		Messenger.AddListener<GameObject>("BallShot", OnBallShot);
	}

	void OnDestroy()
	{
		noRestoreControlAfterPause = false;
		Messenger.RemoveListener("StartAnimationEnded", OnStartAnimationEnded);
		Messenger.RemoveListener<GameObject>("BallShot", OnBallShot);
	}

	/// <summary>
	/// Lights up the level's goals, creating their glows when the level has none yet.
	/// </summary>
	public void HighlightGoalsIntroTutorial()
	{
		if (GameController.instance.goalGlows.Count == 0)
			GameController.instance.ActivateGoalGlow();
		GameController.instance.ForceGoalGlow();
	}

	private void OnStartAnimationEnded()
	{
		if (_tutorial == Tutorials.NONE)
			return;

		noRestoreControlAfterPause = false;
		Messenger.Broadcast<bool>("EnableControl", !GameController.instance.PhysicsPaused);
		if (_tutorial == Tutorials.BLIZZARD)
			Messenger.Broadcast("BlizzardTutorialEnd");
	}

	private void OnBallShot(GameObject ball)
	{
		if (_tutorial == Tutorials.SNOWGIES)
		{
			_tutorial = Tutorials.NONE;
			Messenger.Broadcast("SnowgiesTutorialFinished");
		}
	}
}
