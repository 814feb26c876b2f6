using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each hole cover is a goal with a resistance read from the level's extra string. The level is won
/// when no covered holes remain.
/// </summary>
public class GameModeHoles : GameMode
{
    bool _initialized;
    HoleCovers _holeCovers;
    int _coveredHoles = 0;
    int _initialCoveredHoles = 0;
    int lastCoveredHoles = 0;
    int lastRequiredHits = 0;

    Dictionary<int, int> _holeCoversResistances;

    public override void Init() 
    {
        Messenger.AddListener("HoleHit", UpdateGoal);
        Messenger.AddListener<HoleCover>("HoleUncovered", OnHoleUncovered);
        Messenger.AddListener<float>("StartAnimationInProgress", StartAnimationInProgress);

        _holeCovers = gameController.holeCovers;

        string levelMap = Level.Instance.SelectedLevel.extra;
        _coveredHoles = 0;
        _initialCoveredHoles = 0;
        _holeCoversResistances = new Dictionary<int, int>();

        // Each character is one digit giving a resistance, indexed by position, and values above 1
        // count as covered holes. Example: "1320" gives resistances 1, 3, 2, 0 and 2 covered
        // holes. A non-digit character makes int.Parse throw.
        foreach (char symbol in levelMap)
        {
            int ind = _holeCoversResistances.Count;
            _holeCoversResistances[ind] = int.Parse(symbol.ToString());
            if (_holeCoversResistances[ind] > 1)
            {
                _coveredHoles++;
                _initialCoveredHoles++;
            }

        }

        UpdateGoal();
    }

    void StartAnimationInProgress(float percentaje) 
    { 
        // Only the first progress callback starts the sneeze. The covers and goal list are built
        // when the sneeze finishes.
        if (percentaje >= 0 && !_initialized)
        {
            _initialized = true;
            Messenger.RemoveListener<float>("StartAnimationInProgress", StartAnimationInProgress);
            GameController.instance.elsaController.SneezeHoles(() =>
            {
                _holeCovers.Init(_holeCoversResistances, true);
                gameController.goals = new List<GameObject>();
                foreach (HoleCover holeCover in _holeCovers.covers)
                {
                    gameController.goals.Add(holeCover.gameObject);
                }
            });
        }
            
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("HoleHit", UpdateGoal);
        Messenger.RemoveListener<HoleCover>("HoleUncovered", OnHoleUncovered);
        Messenger.RemoveListener<float>("StartAnimationInProgress", StartAnimationInProgress);
    }

    public override bool CanWinInOneMove()
    {
        int totalPossibleHits = 0;
        int possibleHitsForThisSquare = 0;
        for (int i = 0; i < _holeCovers.covers.Length; i++)
        {
            possibleHitsForThisSquare = _holeCovers.covers[i].GetLives - _holeCovers.covers[i].GetCurrentHits;
            if (possibleHitsForThisSquare > 0)
                totalPossibleHits += possibleHitsForThisSquare;
        }

        // True only when exactly one hit is left now and the last snapshot had one covered hole
        // needing one hit.
        return totalPossibleHits == 1 && lastCoveredHoles == 1 && lastRequiredHits == 1;
    }

    public override int GetRemainingGoals()
    {
        return _coveredHoles;
    }

    public override string GetGoalName()
    {
        return "IceCovers";
    }

	public override float GetRemainingGoalsPercentage()
	{
		// Example: 3 of 4 initial holes still covered gives 0.75, so 25 is returned.
		return (100 - Mathf.Round(Mathf.Clamp01((float)_coveredHoles / (float)_initialCoveredHoles) * 100));
	}

    public override void NoMoreBalls()
    {
        // The one-second delay lets a win from the final hit be set first.
        Invoke("DelayedNoMoreBalls", 1f);
    }

    private void DelayedNoMoreBalls()
    { 
        if (!_gameWon)
            gameController.ShowMoreBallsPopover();
    }

    private void OnHoleUncovered(HoleCover holeCover)
    {
        _coveredHoles--;

        gameController.goals.Remove(holeCover.gameObject);

        UpdateGoal();

        if (!gameAlreadyLost && !_gameWon && _coveredHoles <= 0)
        {
            _gameWon = true;
            gameController.Win();
        }
    }

    public override void UpdateGoal()
    {
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _initialCoveredHoles - _coveredHoles, _initialCoveredHoles);

        RemainingGoalsUpdated(GetRemainingGoals());
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeBaseMemento memento = new GameModeBaseMemento();

        memento.numGoals = _coveredHoles;
        // These values feed CanWinInOneMove.
        lastCoveredHoles = _coveredHoles;
        lastRequiredHits = 0;
        int possibleHitsForThisSquare = 0;

        for (int i = 0; i < _holeCovers.covers.Length; i++)
        {
            possibleHitsForThisSquare = _holeCovers.covers[i].GetLives - _holeCovers.covers[i].GetCurrentHits;
            if (possibleHitsForThisSquare > 0)
                lastRequiredHits += possibleHitsForThisSquare;
        }

        caretaker.AddMemento(this, memento);
    }
    public override void RestoreFromMemento(Memento memento)
    {
        GameModeBaseMemento _m = memento as GameModeBaseMemento;
        _coveredHoles = _m.numGoals;
        UpdateGoal();
    }

}
