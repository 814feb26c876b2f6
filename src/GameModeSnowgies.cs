using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ElmeNex.Core;
using System.Linq;

/// <summary>
/// Game mode where the goal is destroying snowgies; the level is won once the destroyed count
/// reaches the level's TOTAL value.
/// </summary>
public class GameModeSnowgies : GameModeCollisions
{
    public int SnowgiesInFloor = 0;
    public int SnowgiesInHoles = 0;

    protected LevelType _levelType = LevelType.SNOWGIE;
    protected int _totalSnowgiesGoals;
    protected int _numSnowgiesGoals;
    protected int _maxSnowgiesInScreen;
    protected bool _moveSnowgies;
    private int _turns = 0;
    private RandomSnowgies _randomSnowgies;
    public override void Init()
    {
        Messenger.AddListener<Snowgie>("SnowgieDestroyed", OnSnowgieDestroyed);
        Messenger.AddListener("SnowgieInFloor", OnSnowgieInFloor);
        Messenger.AddListener("SnowgieInHole", OnSnowgieInHole);
        int aux;
        // With no TOTAL entry the goal count keeps its default of 0.
        if (Level.Instance.SelectedLevel.snowgies.TryGetValue("TOTAL", out aux))
        {
            _totalSnowgiesGoals = aux;
        }
        Level.Instance.SelectedLevel.snowgies.TryGetValue("MAX", out _maxSnowgiesInScreen);
        _moveSnowgies = Level.Instance.SelectedLevel.snowgies["MOVE"] != 0 ? true : false;

        _levelType = Level.Instance.SelectedLevel.type;
        _randomSnowgies = gameController.GetComponentInChildren<RandomSnowgies>();
        _randomSnowgies.Init(_maxSnowgiesInScreen, _levelType);

        //La meta es cazar a los pollitos
        foreach (Snowgie goal in GameObject.FindObjectsOfType(typeof(Snowgie)))
        {
            GameObject gobject = (goal as Snowgie).gameObject;
            gameController.goals.Add(gobject);
        }
        GetExtraInfo(Level.Instance.SelectedLevel.type, Level.Instance.SelectedLevel.extra);
        UpdateGoal();
    }

    private void OnSnowgieInFloor()
    {
        SnowgiesInFloor ++;
    }

    private void OnSnowgieInHole()
    {
        SnowgiesInHoles ++;
    }

    public override void UpdateGoal()
    {
        switch (_levelType)
        {
            case LevelType.SNOWGIE:
            case LevelType.DUCKLINGS:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numSnowgiesGoals, _totalSnowgiesGoals);
                break;
        }
        RemainingGoalsUpdated(GetRemainingGoals());
    }

    public override int GetRemainingGoals()
    {
        return _totalSnowgiesGoals - _numSnowgiesGoals;
    }

    public override string GetGoalName()
    {
        return string.Empty;
    }

    public int CurrentGoals()
    {
        return _numSnowgiesGoals;
    }

    public override bool CanWinInOneMove()
    {
        return false;
    }

    public override float GetRemainingGoalsPercentage()
    {
		return 100 - Mathf.Round(Mathf.Clamp01((float)_numSnowgiesGoals / _totalSnowgiesGoals) * 100);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<Snowgie>("SnowgieDestroyed", OnSnowgieDestroyed);
        Messenger.RemoveListener("SnowgieInFloor", OnSnowgieInFloor);
        Messenger.RemoveListener("SnowgieInHole", OnSnowgieInHole);
    }

    public override void BallDied(Ball ball)
    {
        // Runs once per turn: only after the last ball in play has died, never during an undo or
        // after a win.
        if (!GameMode._gameWon && !gameController.undoInProgress && gameController.numBallsAlive == 0)
        {
            bool somethingMoved = false;
            bool refilled = false;
            _turns++;
            Object[] snowgies = GameObject.FindObjectsOfType(typeof(Snowgie));
            int snowgiesAlive = 0;
            foreach(Object obj in snowgies)
            {
                if(!(obj as Snowgie).dead)
                {
                    snowgiesAlive++;
                }
            }
            int maxTurns = Level.Instance.SelectedLevel.snowgies["TURNS"];
            // New snowgies are placed every TURNS turns, or sooner once no live snowgie remains;
            // the turn counter then restarts from 0.
            if (_turns >= maxTurns || snowgiesAlive == 0)//Si se completan todos los turnos o no quedan pollitos
            {
                _turns = 0;
                // Snowgies are counted among the MortalObjects, so they are subtracted to leave
                // only the objects a new snowgie can spawn from.
                int mortalObjects = GameObject.FindObjectsOfType(typeof(MortalObject)).Length - snowgies.Length;
                if (mortalObjects == 0) //Si no hay objetos para generar el pollito el nivel no se puede ganar
                {
                    gameController.Lose(LoseType.SNOWGIES_NOT_RESCUED);
                    return;
                }
                // The spawn count is the smallest of MAX, the snowgies still to generate and the
                // free objects, e.g. MAX 3, 5 still needed and 2 objects gives 2.
                int maxNewSnowgies = MaxRandomSnowgies();
                if (mortalObjects < maxNewSnowgies)
                {
                    maxNewSnowgies = mortalObjects;
                }

				//Crear pollito
                refilled = _randomSnowgies.RefillSnowgies(maxNewSnowgies);
                somethingMoved = true;
            }
            if(_moveSnowgies) // Mover pollitos
            {
                // After a refill, movement waits the refill time plus 0.1 s so it starts only once
                // the new snowgies are in place.
                StartCoroutine(MoveSnowgies(true, refilled ? _randomSnowgies.snowgiesRefillTime + 0.1f : 0));
            }
            else if(somethingMoved)
            {
                // Even without movement, a refill still goes through MoveSnowgies so the "can
                // still win" check runs.
                StartCoroutine(MoveSnowgies(false, _randomSnowgies.snowgiesRefillTime + 0.1f));
            }
        }
    }

    private IEnumerator MoveSnowgies(bool moveSnowgies, float delay)
    {
        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        // Finger input is filtered while snowgies move. The filter is cleared at the end, after a
        // 1.3 s pause when the level is still winnable, or at once on a loss.
        Messenger.Broadcast<string[], bool>("FilterMessages", new string[] { "FingerMoved", "FingerUp" }, false);
        bool canWin = _randomSnowgies.MoveSnowgies(moveSnowgies);

        if (!canWin)
        {
            gameController.Lose(LoseType.SNOWGIES_NOT_RESCUED);
        }
        else
        {
            yield return new WaitForSeconds(1.3f);
        }
        Messenger.Broadcast<string[], bool>("FilterMessages", new string[]{}, false);
    }

    private void OnSnowgieDestroyed(Snowgie snowgie)
    {
        _numSnowgiesGoals++;
        UpdateGoal();
        // The flags make Win fire only once, even if more snowgies are destroyed after the goal is
        // met.
        if (!gameAlreadyLost && !GameMode._gameWon && _numSnowgiesGoals >= _totalSnowgiesGoals)
        {
            GameMode._gameWon = true;
            gameController.Win(snowgie.gameObject);
            return;
        }

    }

    private int MaxRandomSnowgies()
    {
        return (GetRemainingSnowgiesToGenerate() < _maxSnowgiesInScreen) ? GetRemainingSnowgiesToGenerate() : _maxSnowgiesInScreen;
    }

    /// <summary>
    /// In duckling levels, every duckling that went into a hole (rescued or not) is subtracted
    /// from the total, e.g. 5 goals with 2 in holes leaves 3 to generate.
    /// </summary>
    public int GetRemainingSnowgiesToGenerate()
    {         
        if(_levelType == LevelType.DUCKLINGS)
            return _totalSnowgiesGoals - SnowgiesInHoles;
        else
            return GetRemainingGoals();
    }


    public override void OnTrajectoryPredicted(Ball ball, TrajectoryData? _trajectoryData)
    {
        // Duckling levels skip the base trajectory handling.
        if (_levelType == LevelType.DUCKLINGS)
        {
            return;
        }
        base.OnTrajectoryPredicted(ball, _trajectoryData);
    }

    #region Memento
    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeSnowgiesMemento memento = new GameModeSnowgiesMemento();
        memento.numSnowgiesGoals = _numSnowgiesGoals;
        memento.turns = _turns;
        // A new list is built so later changes to actualSnowgies do not alter the snapshot.
        memento.actualSnowgies = new List<Snowgie>();
        foreach(Snowgie snowgie in _randomSnowgies.actualSnowgies)
        {
            memento.actualSnowgies.Add(snowgie);
        }
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeSnowgiesMemento mem = memento as GameModeSnowgiesMemento;
        _numSnowgiesGoals = mem.numSnowgiesGoals;
        _turns = mem.turns;
        List<Snowgie> snowgiesToBeDestroyed = new List<Snowgie>();
        foreach (Snowgie snowgie in _randomSnowgies.actualSnowgies)
        {
            // The null check skips snowgies whose objects were already destroyed. Any snowgie
            // missing from the snapshot was spawned after it and is removed.
            if(snowgie != null && !mem.actualSnowgies.Contains(snowgie))
            {
                snowgiesToBeDestroyed.Add(snowgie);
            }
        }
        // Removal happens in a second loop because changing actualSnowgies while enumerating it
        // would break the first loop.
        foreach(Snowgie snowgieToBeDestroyed in snowgiesToBeDestroyed)
        {
            _randomSnowgies.actualSnowgies.Remove(snowgieToBeDestroyed);
            Destroy(snowgieToBeDestroyed.gameObject);
        }
        UpdateGoal();
    }
    #endregion
}
