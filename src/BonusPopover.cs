using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class BonusPopover : Popover
{
    public Text bonusText;
    public GameObject rewardBoxPrefab;
    public Transform rewardBoxesParent;
    public Sprite[] bonusSprites;
    /// <summary>
    /// Power-up rewards are stored under their PowerUpType value, so a real power-up enum value of
    /// -1 would be mistaken for coins.
    /// </summary>
    private Dictionary<int, int> rewards; //la key representa la powerUp de la que es la reward, si es una reward de coins es un -1, y el valor la cantidad de la reward
    private GameObject[] rewardBoxes;
    public Level.LevelIndex index;

    protected override void Start()
    {
        index = MapController.LevelWon;
        // A Number of -1 means no level was just won. Only this path runs base.Start and returns.
        if (index.Number == -1)
        {
            base.Start();
            return;
        }

        // A level without a rewards table shows no dialog at all.
        if (Level.Instance.levelsData[index].rewards == null)
            return;

        // Shows the dialog 0.25 s later through UIController rather than straight away.
        base.Invoke("DelayedShow", 0.25f);
    }

    void DelayedShow()
    {
        UIController.PopoverAction(true, Show);
    }

    public override void Show()
    {
        base.Show();

        bonusText.text = "For having completed this level, you get the following rewards:";
        rewards = new Dictionary<int, int>();
        rewardBoxes = new GameObject[Level.Instance.levelsData[index].rewards.Count];

        int i = 0;
        
        foreach (var item in Level.Instance.levelsData[index].rewards)
        {
            int powerUp;
            //Comprobamos si la key del diccionario tiene el nombre de una powerUp, si no es así es una reward de coins y se guarda como -1
            try
            {
                powerUp = (int)Enum.Parse(typeof(PowerUpType), item.Key);
            }
            catch
            {
                powerUp = -1;
            }
            int quantity = item.Value;
            // Every parsed key must be distinct. A second coin entry, or a power-up listed twice,
            // makes Add throw.
            rewards.Add(powerUp, quantity);

            rewardBoxes[i] = (GameObject)GameObject.Instantiate(rewardBoxPrefab);
            rewardBoxes[i].transform.SetParent(rewardBoxesParent, false);
            rewardBoxes[i].GetComponentInChildren<Text>().text = quantity.ToString();
            Image image = rewardBoxes[i].GetComponentInChildren<Image>();

            // A coin entry (-1) matches no case, so coins and any power-up not listed here fall to
            // sprite 0.
            switch ((PowerUpType)powerUp)
            {
                case PowerUpType.SNOWGIES:
                    image.sprite = bonusSprites[3];
                    break;
                case PowerUpType.SUPER_AIM:
                    image.sprite = bonusSprites[4];
                    break;
                case PowerUpType.UNDO:
                    image.sprite = bonusSprites[5];
                    break;
                default:
                    image.sprite = bonusSprites[0];
                    break;
            }
            i++;
        }
    }

    public void AcceptBonus()
    {
        UIController.PopoverAction(false, Hide, UISound.CLICK);
    }

    /// <summary>
    /// Rewards are granted when the dialog closes, not when it opens. Coins use the overload
    /// without a PowerUpType.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        foreach (var reward in rewards)
        {
            if (reward.Key == -1)
                InAppsManager.Instance.GetBonusPrize(reward.Value);
            else
                InAppsManager.Instance.GetBonusPrize(reward.Value, (PowerUpType)reward.Key);
        }
    }
}
