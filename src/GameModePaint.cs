using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Paint goal. Tiles painted per colour are counted against targets read from the level's extra
/// field, and a colour with target 0 is always satisfied.
/// </summary>
public class GameModePaint : GameMode {

    public bool OneColorLeft
    {
        get;
        private set;
    }

    public PaintColor LastColor
    {
        get;
        private set;
    }

    private int[] _numColorGoals;
    private int[] _totalColorGoals;

    public void OnTileColored(CollisionableObject collisionable, Ball ball, PaintColor color)
    {
        if (!_gameWon)
        { 
            // Counts every painted tile, including ones beyond the colour's target. Indexing by
            // (int)color needs PaintColor values in 0..count-1, matching the array size set in
            // Init.
            _numColorGoals[(int)color]++;

			UpdateGoal();

			if (!gameAlreadyLost && !_gameWon && IsLevelWon)
			{
                if(SoundManager.Instance.GameSounds != null)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.lastHit);
                }

				_gameWon = true;
				gameController.Win(collisionable.gameObject, ball);
			}
		}
    }

    public bool IsLevelWon
    {
        get
        {
            return _numColorGoals[(int)PaintColor.GREEN] >= _totalColorGoals[(int)PaintColor.GREEN]
                && _numColorGoals[(int)PaintColor.RED] >= _totalColorGoals[(int)PaintColor.RED]
                && _numColorGoals[(int)PaintColor.PURPLE] >= _totalColorGoals[(int)PaintColor.PURPLE]
                && _numColorGoals[(int)PaintColor.YELLOW] >= _totalColorGoals[(int)PaintColor.YELLOW];
        }
    }

    public override void Init()
    {
        Messenger.AddListener<CollisionableObject, Ball, PaintColor>("TileColored", OnTileColored);

        // extra is "green_red_purple_yellow", and missing trailing values mean 0. Example: "5_0_3"
        // sets green 5, red 0, purple 3, yellow 0. A non-numeric part makes int.Parse throw.
        string[] values = Level.Instance.SelectedLevel.extra.Split('_');

        _numColorGoals = new int[Enum.GetValues(typeof(PaintColor)).Length];
        _totalColorGoals = new int[Enum.GetValues(typeof(PaintColor)).Length];

        _totalColorGoals[(int)PaintColor.GREEN] = values.Length >= 1 ? int.Parse(values[0]) : 0;
        _totalColorGoals[(int)PaintColor.RED] = values.Length >= 2 ? int.Parse(values[1]) : 0;
        _totalColorGoals[(int)PaintColor.PURPLE] = values.Length >= 3 ? int.Parse(values[2]) : 0;
        _totalColorGoals[(int)PaintColor.YELLOW] = values.Length >= 4 ? int.Parse(values[3]) : 0;

        foreach (CollisionableObject collisionable in gameController.colObjects)
        {
            if (collisionable is CanvasObject)
            {
                gameController.goals.Add(collisionable.gameObject);
            }
        }

        UpdateGoal();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<CollisionableObject, Ball, PaintColor>("TileColored", OnTileColored);
    }

    public override bool CanWinInOneMove()
    {
        return false;
    }

    public override int GetRemainingGoals()
    {
        // Each colour counts at most its target, so a surplus in one colour cannot offset another.
        // Example: green 7 of 5 and red 1 of 3 give 6 of 8, so 2 remain.
        int currentGoals = 0, totalColorGoals = 0;

        if (_totalColorGoals[(int)PaintColor.GREEN] != 0)
        {
            currentGoals += Mathf.Min(_numColorGoals[(int)PaintColor.GREEN], _totalColorGoals[(int)PaintColor.GREEN]);
            totalColorGoals += _totalColorGoals[(int) PaintColor.GREEN];
        }

        if (_totalColorGoals[(int)PaintColor.RED] != 0)
        {
            currentGoals += Mathf.Min(_numColorGoals[(int)PaintColor.RED], _totalColorGoals[(int)PaintColor.RED]);
            totalColorGoals += _totalColorGoals[(int)PaintColor.RED];
        }

        if (_totalColorGoals[(int)PaintColor.PURPLE] != 0)
        {
            currentGoals += Mathf.Min(_numColorGoals[(int)PaintColor.PURPLE], _totalColorGoals[(int)PaintColor.PURPLE]);
            totalColorGoals += _totalColorGoals[(int)PaintColor.PURPLE];
        }

        if (_totalColorGoals[(int)PaintColor.YELLOW] != 0)
        {
            currentGoals += Mathf.Min(_numColorGoals[(int)PaintColor.YELLOW], _totalColorGoals[(int)PaintColor.YELLOW]);
            totalColorGoals += _totalColorGoals[(int)PaintColor.YELLOW];
        }

        return totalColorGoals - currentGoals;
    }

    public override string GetGoalName()
    {
        return "Paint";
    }

    public override float GetRemainingGoalsPercentage()
    {
        // Here the counts are summed uncapped and only the overall ratio is clamped.
        float currentGoals = 0;
        float totalColorGoals = 0;

        if (_totalColorGoals[(int)PaintColor.GREEN] != 0)
        {
            currentGoals = _numColorGoals[(int)PaintColor.GREEN];
            totalColorGoals = _totalColorGoals[(int)PaintColor.GREEN];
        }

        if (_totalColorGoals[(int)PaintColor.RED] != 0)
        {
            currentGoals += _numColorGoals[(int)PaintColor.RED];
            totalColorGoals += _totalColorGoals[(int)PaintColor.RED];
        }

        if (_totalColorGoals[(int)PaintColor.PURPLE] != 0)
        {
            currentGoals += _numColorGoals[(int)PaintColor.PURPLE];
            totalColorGoals += _totalColorGoals[(int)PaintColor.PURPLE];
        }

        if (_totalColorGoals[(int)PaintColor.YELLOW] != 0)
        {
            currentGoals += _numColorGoals[(int)PaintColor.YELLOW];
            totalColorGoals += _totalColorGoals[(int)PaintColor.YELLOW];
        }

        return 100 - Mathf.Round(Mathf.Clamp01(currentGoals / totalColorGoals) * 100);
    }

    public override void UpdateGoal()
    {
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel,
                                            _numColorGoals[(int)PaintColor.GREEN], _totalColorGoals[(int)PaintColor.GREEN],
                                            _numColorGoals[(int)PaintColor.RED], _totalColorGoals[(int)PaintColor.RED],
                                            _numColorGoals[(int)PaintColor.PURPLE], _totalColorGoals[(int)PaintColor.PURPLE],
                                            _numColorGoals[(int)PaintColor.YELLOW], _totalColorGoals[(int)PaintColor.YELLOW]);

        // LastColor ends as the last unfinished colour in green, red, purple, yellow order, which
        // is the only one when OneColorLeft holds. With no colour unfinished it keeps its previous
        // value.
        int numActiveColors = 0;
        if(_totalColorGoals[(int)PaintColor.GREEN] != 0 && _numColorGoals[(int)PaintColor.GREEN] < _totalColorGoals[(int)PaintColor.GREEN])
        {
            numActiveColors++;
            LastColor = PaintColor.GREEN;
        }

        if(_totalColorGoals[(int)PaintColor.RED] != 0 && _numColorGoals[(int)PaintColor.RED] < _totalColorGoals[(int)PaintColor.RED])
        {
            numActiveColors++;
            LastColor = PaintColor.RED;
        }

        if(_totalColorGoals[(int)PaintColor.PURPLE] != 0 && _numColorGoals[(int)PaintColor.PURPLE] < _totalColorGoals[(int)PaintColor.PURPLE])
        {
            numActiveColors++;
            LastColor = PaintColor.PURPLE;
        }

        if(_totalColorGoals[(int)PaintColor.YELLOW] != 0 && _numColorGoals[(int)PaintColor.YELLOW] < _totalColorGoals[(int)PaintColor.YELLOW])
        {
            numActiveColors++;
            LastColor = PaintColor.YELLOW;
        }

        OneColorLeft = numActiveColors == 1;

        RemainingGoalsUpdated(GetRemainingGoals());
    }

    public override void RemainingGoalsUpdated(int _remainingGoals)
    { 
        remainingGoals = _remainingGoals;

        // The final zoom arms only when exactly one colour is unfinished and the remaining count
        // is within remainingGoalsToActivateZoom.
        if (finalBounceEffect != null && remainingGoals > 0 && remainingGoals <= remainingGoalsToActivateZoom && OneColorLeft)
        {
            List<CollisionableObject> collisionableObjectsFinalBounce = new List<CollisionableObject>();

            for (int i = 0; i < gameController.goals.Count; i++)
            {
                if (gameController.goals[i] != null)
                {
                    var cObj = gameController.goals[i].GetComponent<CollisionableObject>();
                    if (cObj is CanvasObject)
                    {
                        collisionableObjectsFinalBounce.Add(cObj);
                        cObj.ActivateEffectCheck(gameController.ballsAlive);
                    }
                }
            }

            finalBounceEffect.ActivateEffectCheck(collisionableObjectsFinalBounce);
        }
    }

    public override void OnTrajectoryPredicted(Ball ball, TrajectoryData? _trajectoryData)
    {
        // A missing predicted trajectory always zooms out.
        if (!_trajectoryData.HasValue)
        {
            finalBounceEffect.ZoomOut();
            return;
        }

        TrajectoryData trajectoryData = _trajectoryData.Value;

        //Camera zoom
        if (!_gameWon && trajectoryData.paintedTiles[LastColor].Keys.Count >= remainingGoals) //last goal
        {
            // The remainingGoals-th predicted tile of LastColor is the one that would finish the
            // level. Example: with 2 remaining and 3 predicted tiles, the second is picked.
            var cObj = new List<CollisionableObject>(trajectoryData.paintedTiles[LastColor].Keys)[remainingGoals-1];

            finalBounceEffect.ZoomIn(ball,
                                     cObj,
                                     trajectoryData.paintedTiles[LastColor][cObj]);
        }
        else
        {
            if (!_gameWon && trajectoryData.paintedTiles[LastColor].Keys.Count < remainingGoals)
            {
                // Another ball's prediction must not cancel a zoom held by the winning ball.
                if (!finalBounceEffect.IsZoomed || finalBounceEffect.WinningBall == ball)
                {
                    finalBounceEffect.ZoomOut();
                }
            }
        }
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModePaintMemento memento = new GameModePaintMemento();
        // Cloned so the snapshot and the live counters never share an array.
        memento.numColorGoals = this._numColorGoals != null ? (int[])this._numColorGoals.Clone() : null;
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModePaintMemento mem = memento as GameModePaintMemento;

        this._numColorGoals = mem.numColorGoals != null ? (int[])mem.numColorGoals.Clone() : null;
    }

}
