using UnityEngine;
using System;
using UnityEngine.UI;

public class BuyPowerupPopover : Popover
{
    public Text title;
    public Text itemsNumber;
    public Text description;
    public Text price;

    public GameObject superAim;
    public GameObject airDrop;
    public GameObject fireBall;
    public GameObject sunBlast;

    private string _virtualCoinInApp;
    private Action<string> _purchaseDone;
    private Action _purchaseFailed;
    private bool _saveUser;
    private bool _checkDeal;

    private bool buying;

    private string quantity;

    /// <summary>
    /// Replaces the base Update. Escape acts as Close unless the loading alert is showing.
    /// </summary>
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && (!UIController.Instance.alertsLoadingPopover.IsShowed))
        {
            Close();
        }
    }

    public void Show(PowerUpType powerUpType, string virtualCoinInApp, Action<string> purchaseDone, Action purchaseFailed, bool saveUser = true, bool checkDeal = true)
    {
        _virtualCoinInApp = virtualCoinInApp;
        _purchaseDone = purchaseDone;
        _purchaseFailed = purchaseFailed;
        _saveUser = saveUser;
        _checkDeal = checkDeal;

        // Only the four types listed have an icon. Any other type shows none.
        switch (powerUpType)
        {
            case PowerUpType.SUPER_AIM:
                superAim.SetActive(true);
                break;
            case PowerUpType.BOOSTERS_PACK:
                airDrop.SetActive(true);                
                break;
            case PowerUpType.FIREBALL:
                fireBall.SetActive(true);
                break;
            case PowerUpType.SUN_BLAST:
                sunBlast.SetActive(true);
                break;
        }

        title.text = Singleton<Localization>.Instance.Get(PowerUpsManager.Instance.GetPluralTranslationKey(powerUpType));
        
        // Kept as a string because it is what purchaseDone receives.
        quantity = InAppsManager.Instance.GetVirtualInAppQuantities(virtualCoinInApp).ToString();
        itemsNumber.text = quantity;
        description.text = string.Format(Singleton<Localization>.Instance.Get("add_powerup"), title.text);

        price.text = InAppsManager.Instance.GetVirtualInAppPrice(virtualCoinInApp, true).ToString();

        Show();

        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "show_buy_powerups_popover", powerUpType.ToString(), string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
    }

    public void Buy()
    {
        // Blocks repeated taps until the store reports success or failure.
        if (buying)
            return;

        buying = true;

        InAppsManager.Instance.BuyWithVirtualCoin(_virtualCoinInApp, PurchaseDone, PurchaseFailed, _saveUser, _checkDeal);
    }

    public void Close()
    {
        // Closing counts as a failed purchase for the caller.
        _purchaseFailed();
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }

    /// <summary>
    /// The store's argument is ignored. The caller gets the quantity read in Show.
    /// </summary>
    private void PurchaseDone(string useless)
    {
        _purchaseDone(quantity);
        buying = false;
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
    private void PurchaseFailed()
    {
        buying = false;
    }
}
