/*
 * Shows a notifications opt-in popover in one of three modes. Each mode picks which illustration
 * is shown and which localized text appears, and records a PlayerPrefs flag or an onboarding log.
 * Showing the popover also starts a looping animator trigger and logs an analytics event.
 * RegisterForNotifications (accept) and Close (deny) both close the popover through
 * MapUIController and log the choice. Outside settings mode, both then continue to the next level
 * summary.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NotificationsPopover : Popover
{
    public enum NotificationsMode { settings, spin, nolives };

    public Animator _olafAnimator;
    public Text contentText;
    public GameObject snowgiesWheel;
    public GameObject hearts;
    public RectTransform contentTextTransform;

    [System.NonSerialized] public NotificationsMode notificationsMode;
    Vector2 originalAnchorMax;
    bool shown;

    /// <summary>
    /// Replaces the base Update and only handles Escape. Escape counts as a deny, but it is ignored
    /// while the alerts loading popover is showing.
    /// </summary>
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!UIController.Instance.alertsLoadingPopover.IsShowed)
            {
                Close();
            }
        }
    }

    public override void Show()
    {
        switch(notificationsMode)
        {
            case NotificationsMode.settings:
                snowgiesWheel.SetActive(false);
                hearts.SetActive(false);

                // The shown flag limits this layout change to the first settings show. Without it,
                // each show would raise the top anchor by another 0.1.
                if (!shown)
                {
                    // The original anchor is saved before the text's top anchor is raised by 0.1.
                    // For example, 0.8 becomes 0.9, and offsetMax is reset so the text fills the
                    // new anchors.
                    originalAnchorMax = contentTextTransform.anchorMax;

                    var newAnchorMax = originalAnchorMax;
                    newAnchorMax.y += 0.1f;
                    contentTextTransform.anchorMax = newAnchorMax;
                    contentTextTransform.offsetMax = Vector2.zero;

                    shown = true;
                }

                contentText.text = Localization.Instance.Get("notifications_content");

                FTUELogsManager.Instance.LogFTUE("_notifications_popup_showed");
                break;
            case NotificationsMode.spin:
                PlayerPrefs.SetInt("LocalNotificationsShown", 1);

                snowgiesWheel.SetActive(true);
                hearts.SetActive(false);

                // A zero value means no settings show has saved the anchor yet, so there is
                // nothing to restore. Otherwise the text box returns to its pre-settings size.
                if (originalAnchorMax != Vector2.zero)
                {
                    contentTextTransform.anchorMax = originalAnchorMax;
                    contentTextTransform.offsetMax = Vector2.zero;
                }

                contentText.text = Localization.Instance.Get("notifications_spin");

                break;
            case NotificationsMode.nolives:
                PlayerPrefs.SetInt("LocalNotificationsLivesShown", 1);

                snowgiesWheel.SetActive(false);
                hearts.SetActive(true);

                if (originalAnchorMax != Vector2.zero)
                {
                    contentTextTransform.anchorMax = originalAnchorMax;
                    contentTextTransform.offsetMax = Vector2.zero;
                }

                contentText.text = Localization.Instance.Get("notifications_lives");

                break;
        }

        base.Show();
        StartCoroutine(AnimateOlaf());

        AnalyticsManager.Instance.GameAction("notification", "subscribe_notification", "popup", notificationsMode.ToString());
    }

    private IEnumerator AnimateOlaf()
    {
        _olafAnimator.SetTrigger("Notifications");

        // The trigger fires, then after 5 seconds a new coroutine fires it again. This keeps
        // repeating while coroutines keep running on this component.
        yield return new WaitForSeconds(5f);

        StartCoroutine(AnimateOlaf());
    }

    public void RegisterForNotifications()
    {
        PlayerPrefs.SetInt("LocalNotificationsChecked", 1);

        LocalNotificationManager.Instance.RegisterForNotifications();
        MapUIController.Instance.CloseNotificationsPopover();

        AnalyticsManager.Instance.GameAction("notification", "subscribe_notification", "accept", notificationsMode.ToString());

        // Only spin mode logs the onboarding hide step, matching the deny path in Close.
        if(notificationsMode == NotificationsMode.spin)
        {
            FTUELogsManager.Instance.LogFTUE("_notifications_popup_hide");
        }

        // Settings mode was opened on its own, so only the other modes continue to the next level
        // summary.
        if(notificationsMode != NotificationsMode.settings)
        {
            MapController.instance.ShowNextLevelSummary();
        }
    }

    public void Close()
    {
        MapUIController.Instance.CloseNotificationsPopover();

        AnalyticsManager.Instance.GameAction("notification", "subscribe_notification", "deny", notificationsMode.ToString());

        if (notificationsMode == NotificationsMode.spin)
        {
            FTUELogsManager.Instance.LogFTUE("_notifications_popup_hide");
        }

        if (notificationsMode != NotificationsMode.settings)
        {
            MapController.instance.ShowNextLevelSummary();
        }
    }
}
