using UnityEngine;
using System.Collections.Generic;
using ElmeNex.Core;

/// <summary>
/// Win comes when the number of fully opened sunflowers equals the target. _numGoals holds the
/// target from the level's extra field, and _totalGoals holds the opened count.
/// </summary>
public class GameModeSunflowers : GameMode
{
    private SunflowerObject[] _sunflowers;
    private int _numGoals;
    private int _totalGoals;

    public override void Init()
    {
        Messenger.AddListener<SunflowerObject, Ball>("SunflowerHit", OnSunflowerHit);
        _sunflowers = GetComponentsInChildren<SunflowerObject>();
        string goal = Level.Instance.SelectedLevel.extra;
        // If extra is not an integer, TryParse leaves the target at 0.
        int.TryParse(goal, out _numGoals);
        _totalGoals = 0;
        foreach (SunflowerObject sunflower in _sunflowers)
        {
            gameController.goals.Add(sunflower.gameObject);
        }

        UpdateGoal();
    }

    private void OnSunflowerHit(SunflowerObject sunflower, Ball ball)
    {
        // A hit counts toward the goal only when the flower reports the Opened state.
        if (sunflower.state == SunflowerState.Opened)
        {
            _totalGoals++;
        }
        UpdateGoal();

        // The test is exact equality, so the win fires on the hit that makes the count match the
        // target.
        if (_numGoals == _totalGoals)
        {
            if (!gameAlreadyLost && !GameMode._gameWon)
            {
                if (SoundManager.Instance.GameSounds != null)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.lastHit, 1f);
                }
                GameMode._gameWon = true;
                gameController.Win(sunflower.gameObject, ball);
                return;
            }
        }
    }

    public override void UpdateGoal()
    {
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _totalGoals, _numGoals); 
        RemainingGoalsUpdated(GetRemainingGoals());
    }

    public override bool CanWinInOneMove()
    {
        bool win = false;

        // A one-move win is reported only when at most one flower is still needed and some flower
        // is in SemiOpened2.
        if (_numGoals - _totalGoals < 2)
        {
            foreach (SunflowerObject sunflower in _sunflowers)
            {
                if (sunflower.state == SunflowerState.SemiOpened2)
                {
                    win = true;
                    break;
                }
            }
        }

        return win;
    }

    public override int GetRemainingGoals()
    {
        return _numGoals - _totalGoals;
    }

    public override float GetRemainingGoalsPercentage()
    {
        return 100 - Mathf.Round(Mathf.Clamp01((float) _totalGoals / _numGoals) * 100);
    }

    public override string GetGoalName()
    {
        return "Sunflowers";
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<SunflowerObject, Ball>("SunflowerHit", OnSunflowerHit);
    }

    public override void RemainingGoalsUpdated(int _remainingGoals)
    {
        remainingGoals = _remainingGoals;
        // The final bounce effect runs only while 1 to remainingGoalsToActivateZoom goals remain.
        // It considers only unopened flowers and skips destroyed goal objects.
        if (finalBounceEffect != null && remainingGoals > 0 && remainingGoals <= remainingGoalsToActivateZoom)
        {
            List<CollisionableObject> flowers = new List<CollisionableObject>();
            for (int i = 0; i < gameController.goals.Count; i++)
            {
                if (gameController.goals[i] != null)
                {
                    SunflowerObject flower = gameController.goals[i].GetComponent<SunflowerObject>();
                    if (flower.state != SunflowerState.Opened)
                    {
                        flowers.Add(flower);
                        flower.ActivateEffectCheck(gameController.ballsAlive);
                    }
                }
            }
            finalBounceEffect.ActivateEffectCheck(flowers);
        }
    }

    #region Memento
    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Only the opened count is saved; the target does not change during play.
        GameModeBaseMemento memento = new GameModeBaseMemento();
        memento.numGoals = _totalGoals;
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeBaseMemento mem = memento as GameModeBaseMemento;
        _totalGoals = mem.numGoals;
        UpdateGoal();
    }
    #endregion
}
