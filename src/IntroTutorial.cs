using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level-start cinematic, played the first time a level is played (until it is won) and off LOW
/// quality. The cannon, the characters, the board, the goal container and the power-up buttons
/// report in as they load; EnterAnimation waits for the goal container and the power-ups, plays the
/// entrance of every reported animator for introDuration (cut short by the skip button), loads the
/// cannon, lifts the cinema mask and starts the board reveal.
/// </summary>
public class IntroTutorial : MonoBehaviour
{
	public Cannon cannon;
	public CinematicUtil cinematicUtil;
	public bool enableCinemaMode = true;
	public string introTrigger = "Intro";
	public float introDuration = 2.5f;

	[HideInInspector]
	public bool skipButtonClicked;

	private List<Animator> _animators = new List<Animator>();
	private bool _goalContainerLoaded;
	private bool _powerupsLoaded;
	private int _balls;
	private List<Booster> _boosters;

	public static bool IsCharacterIntro()
	{
		return Level.Instance.SelectedLevel.maxScore == 0;
	}

	public void BackgroundsLoaded(Animator board)
	{
		_animators.Add(board);
	}

	public void CannonLoaded(Animator cannonAnimator)
	{
		_animators.Add(cannonAnimator);
	}

	public void CharacterLoaded(Animator animator, Character character)
	{
		_animators.Add(animator);
	}

	public void GoalContainerLoaded()
	{
		_goalContainerLoaded = true;
	}

	public void PowerupsLoaded()
	{
		_powerupsLoaded = true;
	}

	/// <summary>
	/// The cannon is loaded with these balls when the entrance ends.
	/// </summary>
	public void InitializeCannon(int balls, List<Booster> boosters)
	{
		_balls = balls;
		_boosters = boosters;
	}

	public void EnterAnimation()
	{
		StartCoroutine(Enter());
	}

	/// <summary>
	/// The skip button's action.
	/// </summary>
	public void Skip()
	{
		skipButtonClicked = true;
	}

	private IEnumerator Enter()
	{
		while (!_goalContainerLoaded || !_powerupsLoaded)
			yield return null;

		foreach (Animator animator in _animators)
		{
			if (animator != null)
				animator.SetTrigger(introTrigger);
		}

		float elapsed = 0f;
		while (elapsed < introDuration && !skipButtonClicked)
		{
			elapsed += Time.deltaTime;
			yield return null;
		}

		cannon.Initialize(_balls, _boosters);
		if (enableCinemaMode && cinematicUtil != null)
			cinematicUtil.HideMask();
		GameController.instance.EnterAnimation();
	}
}
