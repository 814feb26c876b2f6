using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Does not call base.Init, so only crystal balls become goals and no gem sprites are assigned. The
/// inherited OnDestroy removes the listeners.
/// </summary>
public class GameModeCrystalBall : GameModeDrop
{
    #region Game Process
    /// <summary>
    /// Custom init
    /// </summary>
    public override void Init()
    {
        Messenger.AddListener<DroppableObject, Ball>("DroppableObjectDrop", OnDroppableObjectDrop);
        Messenger.AddListener<bool, bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);

        // With true, inactive crystal balls are counted too.
        CrystalBall[] crystalBallsInLevel = GetComponentsInChildren<CrystalBall>(true);
        _totalGoals = crystalBallsInLevel.Length;

        UpdateGoal();
        gameController.goals = new List<GameObject>();
        foreach (CrystalBall crystalBall in crystalBallsInLevel)
        {
            gameController.goals.Add(crystalBall.gameObject);
        }
    }

    #endregion

    public override string GetGoalName()
    {
        return "CrystalBalls";
    }
}
