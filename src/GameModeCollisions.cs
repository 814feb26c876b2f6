using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Concrete game mode that has into account collisions with mortal objects.
/// GoalColored
/// GoalTorches
/// GoalColoredAndTorches
/// GoalTrollCrystals
/// GoalTroll
/// </summary>
public class GameModeCollisions : GameMode
{
    #region Counters
    /// <summary>
    /// Each counter holds goals reached so far and each total holds goals found at Init, so
    /// remaining is total minus counter.
    /// </summary>
    private int _numYellowGoals = 0;
    private int _numTorchGoals = 0;
    private int _numTrollsCrystalsGoals = 0;
    private int _numTrollsGoals = 0;
    #endregion

    #region Totals
    private int _totalYellowGoals = 0;
    private int _totalTorchGoals = 0;
    private int _totalTrollsCrystalsGoals = 0;
    private int _totalTrollsGoals = 0;
    #endregion

    /// <summary>
    /// Crystals that must be reached. Worked example: 10 crystals with extra "3" gives 7.
    /// </summary>
    private int _minTrollCrystalGoals;

    /// <summary>
    /// Instance IDs of goals already counted, so a repeat hit on the same object is not counted
    /// twice.
    /// </summary>
    private List<int> processedGoals;

    #region Game Process

    /// <summary>
    /// Custom init
    /// </summary>
	public override void Init()
    {
        // Both listeners are removed in OnDestroy.
        Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
        Messenger.AddListener("TrollCrystalDestroyed", OnTrollCrystalDestroyed);

        for (int i=0; i < gameController.colObjects.Count; i++)
        {
            CollisionableObject colObj = gameController.colObjects[i];

            if (colObj.isGoal)
            {
                // Torch, TrollCrystal and Troll are tested first, so any other goal object counts
                // as a yellow block.
                if (colObj is Torch)
                    _totalTorchGoals++;
                else if (colObj is TrollCrystal)
                    _totalTrollsCrystalsGoals++;
                else if (colObj is Troll)
                    _totalTrollsGoals++;
                else
                    _totalYellowGoals++;

                gameController.goals.Add(colObj.gameObject);
            }
        }

        // Capacity is the number of goals, the most IDs that can be recorded.
        processedGoals = new List<int>(_totalTorchGoals + _totalTrollsCrystalsGoals + _totalTrollsGoals + _totalYellowGoals);
        // Must run after the totals are counted, because the crystal minimum is derived from the
        // crystal total.
        GetExtraInfo(Level.Instance.SelectedLevel.type, Level.Instance.SelectedLevel.extra);

        UpdateGoal();
    }
    public override bool CanWinInOneMove()
    {
        // Reads the estimates from the last memento save. True with at most one torch and one
        // block left, or no torch and up to two blocks.
        return ((lastRemainingTorches <= 1 && lastRemainingYellowGoals <= 1) || (lastRemainingYellowGoals <= 2 && lastRemainingTorches < 1));
    }

    /// <summary>
    /// Picks the goal kind by which totals are non-zero, not by level type: blocks (plus torches if
    /// any), then trolls, crystals, torches. Worked example: 5 blocks, 2 torches, 3 and 1 reached
    /// gives 7 - 4 = 3.
    /// </summary>
    public override int GetRemainingGoals()
    {
        int num = 0;
        int total = 0;
        
        if (_totalYellowGoals != 0)
        {
            num = _numYellowGoals;
            total = _totalYellowGoals;

            if (_totalTorchGoals != 0)
            {
                num += _numTorchGoals;
                total += _totalTorchGoals;
            }
        }
        else if (_totalTrollsGoals != 0)
        {
            num = _numTrollsGoals;
            total = _totalTrollsGoals;
        }
        else if (_totalTrollsCrystalsGoals != 0)
        {
            num = _numTrollsCrystalsGoals;
            total = _totalTrollsCrystalsGoals;
        }
        else if (_totalTorchGoals != 0)
        {
            num = _numTorchGoals;
            total = _totalTorchGoals;
        }

        return total - num;
    }

    /// <summary>
    /// Uses the same priority as GetRemainingGoals, and returns an empty string when no goal totals
    /// are set.
    /// </summary>
    public override string GetGoalName()
    {
        string goalName = string.Empty;
        
        if (_totalYellowGoals != 0)
        {
            if (_totalTorchGoals != 0)
            {
                goalName = "Blocks&Torches";
            }
            else
            {
                goalName = "Blocks";
            }
        }
        else if (_totalTrollsGoals != 0)
        {
            goalName = "Trolls";
        }
        else if (_totalTrollsCrystalsGoals != 0)
        {
            goalName = "TrollGems";
        }
        else if (_totalTorchGoals != 0)
        {
            goalName = "Torches";
        }

        return goalName;
    }

    public override float GetRemainingGoalsPercentage()
    {
        float num = 0f;
        float total = 0f;
        
        if (_totalYellowGoals != 0)
        {
            num = _numYellowGoals;
            total = _totalYellowGoals;

            if (_totalTorchGoals != 0)
            {
                num += _numTorchGoals;
                total += _totalTorchGoals;
            }
        }
        else if (_totalTrollsGoals != 0)
        {
            num = _numTrollsGoals;
            total = _totalTrollsGoals;
        }
        else if (_totalTrollsCrystalsGoals != 0)
        {
            num = _numTrollsCrystalsGoals;
            total = _totalTrollsCrystalsGoals;
        }
        else if (_totalTorchGoals != 0)
        {
            num = _numTorchGoals;
            total = _totalTorchGoals;
        }

        // Percentage still to go. Worked example: 3 of 8 reached is 0.375, rounds to 38, returns
        // 62.
        return 100 - Mathf.Round(Mathf.Clamp01(num / total) * 100);
    }

    /// <summary>
    /// Unsubscribe events
    /// </summary>
	protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
        Messenger.RemoveListener("TrollCrystalDestroyed", OnTrollCrystalDestroyed);
    }

    /// <summary>
    /// Mode-specific task when there are no more balls available but the level goal still can't be accomplished: random powerup, etc.
    /// </summary>
	public override void NoMoreBalls()
    {
        if (!_gameWon)
        {
            // lastRemainingTorches comes from the last memento save. With torches left, the
            // popover waits 1.2 seconds.
            if (lastRemainingTorches > 0)
            {
                StartCoroutine(MoreBallsDelayed());
            }
            else
            {
                gameController.ShowMoreBallsPopover();
            }
        }
    }

    IEnumerator MoreBallsDelayed()
    {
        yield return new WaitForSeconds(1.2f);
        gameController.ShowMoreBallsPopover();
    }
    
    #endregion

    /// <summary>
    /// Extra info from the level loaded from file.
    /// </summary>
    /// <param name="type">Level type</param>
    /// <param name="extra">Particular data</param>
    public void GetExtraInfo(LevelType type, string extra)
    {
        switch (type)
        {
            case LevelType.TROLLS_CRYSTALS:
                // int.Parse throws on non-numeric extra. The extra value is how many crystals may
                // be lost.
                _minTrollCrystalGoals = _totalTrollsCrystalsGoals - (string.IsNullOrEmpty(extra) ? 0 : int.Parse(extra));
                break;

            default:
                break;
        }
    }

    #region Events Callbacks

    /// <summary>
    /// A destroyed crystal is removed from both the counter and the total.
    /// </summary>
    private void OnTrollCrystalDestroyed()
    {
        _numTrollsCrystalsGoals--;
        _totalTrollsCrystalsGoals--;
        UpdateGoal();
        // Loses once too few crystals are left to reach the minimum. Worked example: min 7, total
        // 10, the fourth loss leaves 6.
        if (_minTrollCrystalGoals > _totalTrollsCrystalsGoals)
            gameController.Lose(LoseType.TROLL_CRYSTAL_DESTROYED);
    }

    private void OnObjectHit(CollisionableObject objectHit, Ball ball)
    {
        if (objectHit.isGoal)
        {
            // Trolls skip the repeat check because each hit toggles them.
            if (!(objectHit is Troll) && processedGoals.Contains(objectHit.GetInstanceID()))
            {
                return;
            }

            // Starts true and is cleared for hits that do not complete a goal. Those hits are not
            // recorded, so a later hit can still count.
            addObjectHit = true;

            if (objectHit is Torch)
            {
                _numTorchGoals++;
            }
            else if (objectHit is TrollCrystal)
            {
                // Counts the crystal only while GetActualHits is 0.
                if ((objectHit as TrollCrystal).GetActualHits == 0)
                {
                    _numTrollsCrystalsGoals++;
                }
                else
                {
                    addObjectHit = false;
                }
            }
            else if (objectHit is Troll)
            {
                // Hitting an unlit troll adds one and hitting a lit troll takes one back.
                if (!(objectHit as Troll).isIlluminated)
                {
                    _numTrollsGoals++;
                }
                else
                {
                    _numTrollsGoals--;
                }
                addObjectHit = false;
            }
            else if (objectHit is MortalObject)
            {
                // solo lo cuenta cuando la mata
                if ((objectHit as MortalObject).GetCurrentHits == (objectHit as MortalObject).hitsResistance)
                {
                    _numYellowGoals++;
                }
                else
                    addObjectHit = false;

            }

            if (addObjectHit)
            {
                processedGoals.Add(objectHit.GetInstanceID());
            }

            UpdateGoal();

            // _gameWon keeps Win from firing twice for the same level.
            if (!gameAlreadyLost && !_gameWon && IsLevelWon(Level.Instance.SelectedLevel.type))
            {
                if (SoundManager.Instance.GameSounds != null)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.lastHit);
                }

                _gameWon = true;
                gameController.Win(objectHit.gameObject, ball);
            }

        }
    }
	private bool addObjectHit;

    private bool IsLevelWon(LevelType levelType)
    {
        bool levelWon = false;

        switch (levelType)
        {
            case LevelType.COLORED:
                // Uses >= rather than ==, so counts above the total still win.
                levelWon = (_numYellowGoals >= _totalYellowGoals);
                break;
            case LevelType.TORCH:
                levelWon = (_numTorchGoals >= _totalTorchGoals);
                break;
            case LevelType.COLORED_AND_TORCH:
                levelWon = (_numYellowGoals >= _totalYellowGoals && _numTorchGoals >= _totalTorchGoals);
                break;
            case LevelType.TROLLS_CRYSTALS:
                // Crystal levels compare against the minimum, not the total.
                levelWon = (_numTrollsCrystalsGoals >= _minTrollCrystalGoals);
                break;
            case LevelType.TROLLS:
                levelWon = (_numTrollsGoals >= _totalTrollsGoals);
                break;
            default:
                break;
        }

        return levelWon;
    }

    #endregion

    /// <summary>
    /// Update goal sprites, images, labels, etc.
    /// </summary>
    public override void UpdateGoal()
    {
        // With no selected level, this falls back to the COLORED display.
        LevelType levelType = Level.Instance.SelectedLevel == null ? LevelType.COLORED : Level.Instance.SelectedLevel.type;

        switch (levelType)
        {
            case LevelType.COLORED:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numYellowGoals, _totalYellowGoals);
                break;
            case LevelType.TORCH:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numTorchGoals, _totalTorchGoals);
                break;
            case LevelType.COLORED_AND_TORCH:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numYellowGoals, _totalYellowGoals, _numTorchGoals, _totalTorchGoals);
                break;
            case LevelType.TROLLS_CRYSTALS:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numTrollsCrystalsGoals, _minTrollCrystalGoals);
                break;
            case LevelType.TROLLS:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numTrollsGoals, _totalTrollsGoals);
                break;
            default:
                break;
        }

        // Remaining goals are reported after every display update.
        RemainingGoalsUpdated(GetRemainingGoals());
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeCollisionsMemento mementoObj;
        // The memento array is sized to the current processed count.
        mementoObj = new GameModeCollisionsMemento(processedGoals.Count);
        mementoObj.numTorchGoals = _numTorchGoals;
        mementoObj.numTrollsCrystalsGoals = _numTrollsCrystalsGoals;
        mementoObj.numTrollsGoals = _numTrollsGoals;
        mementoObj.numYellowGoals = _numYellowGoals;
        // The crystal total is saved because destroyed crystals lower it. The other totals never
        // change after Init.
        mementoObj.totalTrollsCrystalsGoals = _totalTrollsCrystalsGoals;
        // Estimate used by CanWinInOneMove. Each active goal that is covered or needs two or more
        // hits adds one. Worked example: total 4, one such block, 1 reached gives 4 + 1 - 1 = 4.
        lastRemainingYellowGoals = _totalYellowGoals;
        foreach (GameObject candy in gameController.goals)
        {
            MortalObject mortalObj = candy.GetComponent<MortalObject>();
            if (mortalObj != null && candy.activeSelf)
                if (mortalObj.IsCovered || mortalObj.GetCurrentHits < mortalObj.hitsResistance - 1)
                    lastRemainingYellowGoals++;
        }

        lastRemainingYellowGoals -= _numYellowGoals;
        lastRemainingTorches = _totalTorchGoals - _numTorchGoals;

        for (int i = 0, length = processedGoals.Count; i < length; i++)
        {
            mementoObj.processedGoals[i] = processedGoals[i];
        }
        caretaker.AddMemento(this, mementoObj);
    }
    private int lastRemainingYellowGoals;
    private int lastRemainingTorches;
    

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeCollisionsMemento mementoObj = memento as GameModeCollisionsMemento;
        _numTorchGoals = mementoObj.numTorchGoals;
        _numTrollsCrystalsGoals = mementoObj.numTrollsCrystalsGoals;
        _numTrollsGoals = mementoObj.numTrollsGoals;
        _numYellowGoals = mementoObj.numYellowGoals;
        _totalTrollsCrystalsGoals = mementoObj.totalTrollsCrystalsGoals;

        // Cleared and refilled, so the same list instance is kept.
        processedGoals.Clear();
        for (int i = 0, length = mementoObj.processedGoals.Length; i < length; i++)
        {
            processedGoals.Add(mementoObj.processedGoals[i]);
        }
        UpdateGoal();
    }
}
