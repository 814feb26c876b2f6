/*
 * Popup that confirms quitting an event level. Show stores the two callbacks. Exit logs a "yes",
 * hides the popup and runs the lost callback; closing logs a "no" and runs the cancel callback.
 */
using UnityEngine;

public class LevelLostPopover : EventPopover
{
    protected System.Action _onLostCallback;
    protected System.Action _onCancelCallback;

    public void Show(System.Action onLostCallback = null, System.Action onCancelCallback = null)
    {
        _onLostCallback = onLostCallback;
        _onCancelCallback = onCancelCallback;
        base.Show();
    }

    protected override void RefreshData()
    {
        if(title != null)
        {
            title.text = Singleton<Localization>.Instance.Get("exit");
        }

        if(text1 != null)
        {
            text1.text = Singleton<Localization>.Instance.Get("level_lost_confirm");
        }

        if(progressDrawer != null)
        {
            // False here means the strip is drawn without the unlock animation.
            progressDrawer.Init(false);
        }
    }

    public void ExitButtonClicked()
    {
        if (progressDrawer != null)
        {
            // Particles are switched off before hiding so they do not stay visible.
            progressDrawer.TurnOffParticles();
        }
        Hide();
        Singleton<AnalyticsManager>.Instance.GameAction(Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext(), "challenge_fail_pop_up", "yes", string.Empty, Level.Instance.SelectedLevel.number, string.Empty);
        GameController.instance.Analytics(false);
        if (_onLostCallback != null)
        {
            _onLostCallback();
        }
    }

    public override void ClosePopover()
    {
        Singleton<AnalyticsManager>.Instance.GameAction(Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext(), "challenge_fail_pop_up", "no", string.Empty, Level.Instance.SelectedLevel.number, string.Empty);

        UIController.PopoverAction(null, Hide, UISound.CANCEL);
        // The cancel callback runs right after the popover action is started, not after Hide
        // finishes.
        if (_onCancelCallback != null)
        {
            _onCancelCallback();
        }
    }
}
