using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Concrete game mode where only falling down things count as goal achievements.
/// GoalTrollGems
/// GoalFightTheFreezing
/// GoalCrystalBall
/// </summary>
public class GameModeDrop : GameMode
{
    #region Variables
    protected int _numGoals = 0;
    protected int _totalGoals = 0;

    /// <summary>
    /// Seconds of real time to wait for droppables to settle or objects to finish dying.
    /// </summary>
    public float timeout = 10;

    #endregion

    #region Game Process

    /// <summary>
    /// Once set, the next NoMoreBalls shows the popover without waiting. It is cleared when play
    /// continues after the popover.
    /// </summary>
    private bool timeOutReached;

    /// <summary>
    /// Custom init
    /// </summary>
    public override void Init()
    {
        Messenger.AddListener<DroppableObject, Ball>("DroppableObjectDrop", OnDroppableObjectDrop);
        Messenger.AddListener<bool, bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);

        TrollGem[] trollGemsInLevel = GetComponentsInChildren<TrollGem>(true);
        _totalGoals = trollGemsInLevel.Length;

        UpdateGoal();
        gameController.goals = new List<GameObject>();
        foreach (TrollGem trollGems in trollGemsInLevel)
        {
            gameController.goals.Add(trollGems.gameObject);
        }

        // Every gem uses the colour count of the first gem.
        int cantColors = trollGemsInLevel.Length > 0 ? trollGemsInLevel[0].colors.Count : 0;
        if (trollGemsInLevel.Length == 1)
        {
            trollGemsInLevel[0].SetSprite(UnityEngine.Random.Range(0, cantColors));
        }
        else
        {
            List<TrollGem> tmp = new List<TrollGem>();
            tmp.AddRange(trollGemsInLevel);
            
            // Fisher–Yates shuffle. The int Random.Range excludes its max, so each slot swaps with
            // itself or a later one.
            for (int i = 0; i < tmp.Count; i++)
            {
                TrollGem tG = tmp[i];
                int rnd = UnityEngine.Random.Range(i, tmp.Count);
                tmp[i] = tmp[rnd];
                tmp[rnd] = tG;
            }

            // Colours go round-robin over the shuffled order. Worked example: 5 gems and 3 colours
            // give 0,1,2,0,1.
            for (int i = 0; i < tmp.Count; i++)
            {
                tmp[i].SetSprite(i % cantColors);
            }
        }
    }

    /// <summary>
    /// Unsubscribe events
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<DroppableObject, Ball>("DroppableObjectDrop", OnDroppableObjectDrop);
        Messenger.RemoveListener<bool, bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
        Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
    }

    public override bool CanWinInOneMove()
    { 
        return false;
    }

    public override int GetRemainingGoals()
    {
        return _totalGoals - _numGoals;
    }

    public override string GetGoalName()
    {
        return "TrollGems";
    }

    public override float GetRemainingGoalsPercentage()
    {
        // The float casts avoid integer division. Worked example: 2 of 5 dropped is 0.4, returns
        // 60.
        return 100 - Mathf.Round(Mathf.Clamp01((float)_numGoals / (float)_totalGoals) * 100);
    }

    public override void NoMoreBalls()
    {
        if (!_gameWon)
        {
            // The coroutines re-enter here. It waits for dying objects first, then moving
            // droppables, and only then shows the popover.
            if (timeOutReached)
            {
                gameController.ShowMoreBallsPopover();
                // Droppables are frozen so nothing can fall while the popover is open.
                SetDroppablesKinematic(true);
            }
            else
            {
                if (IsObjectDying())
                    StartCoroutine(CheckMortalsDying());
                else if (AnyDroppableMoving())
                    StartCoroutine(CheckDroppablesMovement());
                else
                {
                    gameController.ShowMoreBallsPopover();
                    SetDroppablesKinematic(true);
                }
            }
        }
    }

    protected void OnCloseMoreBallsPopUp(bool moreBalls, bool undoPending, int balls, string moreBallsInApp)
    {
        // Physics resumes only when play continues, through more balls or a pending undo.
        if (moreBalls || undoPending)
        {
            timeOutReached = false;
            SetDroppablesKinematic(false);
        }
    }

    protected void OnPowerUpSelected(PowerUpType powerUp)
    {
        if (powerUp == PowerUpType.UNDO)
        { 
            // Cancels pending waits so they cannot call NoMoreBalls on the restored state.
            StopAllCoroutines();
        }
    }

    #endregion

    #region Events Callbacks
    /// <summary>
    /// Update the goal display
    /// </summary>
    public override void UpdateGoal()
    {
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numGoals, _totalGoals);
    }

    protected void OnDroppableObjectDrop(DroppableObject objectDropped, Ball ball)
    {
        // Dropped candies never count toward the goal.
        if (!(objectDropped is Candy))
        {
            _numGoals++;

            UpdateGoal();

            if (!gameAlreadyLost && _numGoals >= _totalGoals)
            {
                _gameWon = true;

                // Stops any pending wait from showing the popover after the win.
                StopAllCoroutines();

                gameController.Win(objectDropped.gameObject, ball);
            }
        }
    }
    #endregion

    public bool AnyDroppableMoving()
    {
        bool anyMoving = false;

        foreach (DroppableObject drop in gameController.droppableObjects)
        {
            // Visits every droppable; the result is true if any one is moving.
            anyMoving = anyMoving || drop.IsMoving;
        }

        return anyMoving;
    }

    protected virtual void SetDroppablesKinematic(bool kinematic)
    {
        foreach (DroppableObject drop in gameController.droppableObjects)
        {
            // Every droppable must have a Rigidbody2D.
            drop.GetComponent<Rigidbody2D>().isKinematic = kinematic;
        }
    }

    IEnumerator CheckDroppablesMovement()
    {
        float time = Time.realtimeSinceStartup;

        // Polls every 0.1 s. The timeout uses realtimeSinceStartup, which ignores timeScale.
        while (AnyDroppableMoving() && (Time.realtimeSinceStartup - time < timeout))
            yield return new WaitForSeconds(0.1f);

        // Only the movement wait sets timeOutReached. The dying wait just checks again.
        if (Time.realtimeSinceStartup - time >= timeout)
        {
            timeOutReached = true;
        }

        // Short pause so the last drop can be counted before checking again.
        yield return new WaitForSeconds(0.25f);
        NoMoreBalls();
    }

    private bool IsObjectDying()
    {
        bool isDying = false;

        foreach (MortalObject obj in gameController.mortalObjects)
        {
            isDying = isDying || obj.IsDying;
        }

        return isDying;
    }

    IEnumerator CheckMortalsDying()
    {
        float time = Time.realtimeSinceStartup;

        while (IsObjectDying() && (Time.realtimeSinceStartup - time < timeout))
            yield return new WaitForSeconds(0.1f);

        yield return new WaitForSeconds(0.1f);
        NoMoreBalls();
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeBaseMemento mementoObj;
        mementoObj = new GameModeBaseMemento();
        // Only the count is saved, since _totalGoals is fixed after Init.
        mementoObj.numGoals = _numGoals;
        caretaker.AddMemento(this, mementoObj);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeBaseMemento mementoObj = memento as GameModeBaseMemento;
        _numGoals = mementoObj.numGoals;
        UpdateGoal();
    }
}
