using UnityEngine;
using UnityEngine.UI;

public class RateAppPopover : Popover
{
    public Animator snowgiesAnimator;


    protected override void Update()
    {
        // Escape is ignored while the alerts loading popover is showing.
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            CloseRateAppPopover();
        }
    }

    public override void Show()
    {
        base.Show();

        snowgiesAnimator.Play("RateUp");
    }

    public void RateApp()
    {
        MapUIController.Instance.CloseRateAppPopover();
        // The rating is recorded before the app is left for the store page.
        Singleton<SaveManager>.Instance.User.SetIntUserPref( "UserRatedApp", 1 );

        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.mapgame");

        // Rating and closing both continue to the next level summary. The feedback path does not.
        ShowNextLevelSummary();
    }

    public void CloseRateAppPopover()
    {
        UIController.PopoverAction(false, MapUIController.Instance.rateAppPopover.Hide, UISound.CANCEL);
        ShowNextLevelSummary();
    }

    public void ShowFeedbackPopover()
    {
        HidePopupFTUE();

        // Hides silently so that only the feedback popover's click sound plays.
        UIController.PopoverAction(false, MapUIController.Instance.rateAppPopover.Hide, UISound.NONE);
        UIController.PopoverAction(true, MapUIController.Instance.feedbackPopover.Show, UISound.CLICK);
    }

    private void ShowNextLevelSummary()
    {
        HidePopupFTUE();

        MapController.instance.ShowNextLevelSummary();
    }

    private void HidePopupFTUE()
    {
        LevelData l = Level.Instance.SelectedLevel;
        Singleton<FTUELogsManager>.Instance.LogFTUE("_rate_popup_hide", l);
    }
}
