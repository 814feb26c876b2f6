/*
 * Popover for the friend requests list. Escape closes it through UIController unless the loading
 * popover is up, and Show and Hide keep UIController.showingDailySendLives true exactly while it
 * is shown.
 */
using UnityEngine;
using ElmeNex;

public class FacebookRequestsPopover : Popover
{
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            CloseButtonClicked();
        }
    }
    public void CloseButtonClicked()
    {
        LevelPopover.popUpOverlayed = false;
        UIController.Instance.CloseFacebookRequestsButtonClicked();
    }
    public override void Show ()
    {
        base.Show();
        UIController.Instance.showingDailySendLives = true;
	}
    public override void Hide()
    {
        base.Hide();
        UIController.Instance.showingDailySendLives = false;
    }
}
