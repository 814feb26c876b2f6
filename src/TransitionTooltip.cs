using System;
using ElmeNex.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is direct UI controller.
/// </summary>
public class TransitionTooltip : MonoBehaviour
{
    public Animator animator;
    public Slider assetBundleSlider;
    public Button backButton;
    public Button acceptButton;
    public Text acceptButtonText;
    public Text connectionErrorText;
    public GameObject tooltip;

    private Action acceptButtonCallback;
    private Action backButtonCallback;
    private bool sliderInitialized;

    /// <summary>
    /// Reset the unit.
    /// </summary>
    public void Reset()
    {
        // Returns the overlay to hidden with no buttons, no error and no callbacks, and stops any
        // pending back-button reveal.
        gameObject.SetActive(false);
        tooltip.SetActive(true);
        assetBundleSlider.gameObject.SetActive(false);
        sliderInitialized = false;
        backButton.gameObject.SetActive(false);
        acceptButton.gameObject.SetActive(false);
        connectionErrorText.gameObject.SetActive(false);
        acceptButtonCallback = null;
        backButtonCallback = null;

        CancelInvoke();
    }

    /// <summary>
    /// Hide this instance.
    /// </summary>
    public void Hide()
    {
        // Triggering before the animator is set up is skipped, so Hide does nothing then.
        if (animator.isInitialized)
        {
            animator.SetTrigger("End");
        }
    }

    /// <summary>
    /// On accept button click callback.
    /// </summary>
    public void AcceptButtonClicked()
    {
        if (acceptButtonCallback != null)
        {
            acceptButtonCallback();
        }
    }

    /// <summary>
    /// On back button click callback.
    /// </summary>
    public void BackButtonClicked()
    {
        if (backButtonCallback != null)
        {
            backButtonCallback();
        }
    }

    private void ActivateBackButton()
    {
        backButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the progress of the asset bundle binded to the unit slider.
    /// </summary>
    /// <param name="progress">Progress.</param>
    public void SetProgressAssetBundleLoading(float progress)
    {
        // the unit should be shown
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // the slider should be shown
        if (!sliderInitialized)
        {
            assetBundleSlider.gameObject.SetActive(true);
            sliderInitialized = true;
        }

        // if the back button isn't initialized
        if (backButtonCallback == null && Overlay.Instance.loadedLevel == AppConfig.GAME_SCENE)
        {
            // bind the action: load map scene
            backButtonCallback = delegate()
            {
                backButton.gameObject.SetActive(false);
                Overlay.Instance.LoadLevel(AppConfig.MAP_SCENE);
                assetBundleSlider.gameObject.SetActive(false);
            };

            // hide the back button and show it four seconds later
            backButton.gameObject.SetActive(false);
            // Any progress of 1 or more cancels this reveal so the button doesn't appear after
            // loading ends.
            Invoke("ActivateBackButton", 4f);
        }

        tooltip.SetActive(true);
        assetBundleSlider.value = progress;

        // if it's the last progress
        if (progress >= 1f)
        {
            // hide progress UI
            assetBundleSlider.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);
            CancelInvoke("ActivateBackButton");
        }
    }

    /// <summary>
	/// Shows 'Level not downloaded' error with retry and back buttons.
    /// </summary>
    /// <param name="buttonCallback">Button callback.</param>
    public void ShowLevelNotDownloadedError(Action buttonCallback = null)
    {
        // the unit should be shown
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // hide progress UI
        tooltip.SetActive(false);
        assetBundleSlider.gameObject.SetActive(false);
        connectionErrorText.gameObject.SetActive(true);
        connectionErrorText.text = Localization.Instance.Get("level_not_downloaded");

        acceptButton.gameObject.SetActive(true);
        acceptButtonText.text = Localization.Instance.Get("try_again");
        acceptButtonCallback = delegate()
        {
            tooltip.SetActive(true);
            sliderInitialized = false;
            connectionErrorText.gameObject.SetActive(false);
            acceptButton.gameObject.SetActive(false);
            backButtonCallback = null;
            if (buttonCallback != null)
            {
                buttonCallback();
            }
        };

        // A pending timed reveal would be redundant here, since the back button is shown right
        // away.
        CancelInvoke("ActivateBackButton");
        backButton.gameObject.SetActive(true);
        backButtonCallback = delegate()
        {
            tooltip.SetActive(true);
            connectionErrorText.gameObject.SetActive(false);
            acceptButton.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);

            Overlay.Instance.LoadLevel(AppConfig.MAP_SCENE);
        };
    }

    /// <summary>
    /// Shows  fatal error.
    /// </summary>
    /// <param name="showButton">If set to <c>true</c> show retry button.</param>
    public void ShowFatalError(bool showButton = true)
    {
        // the unit should be shown
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // hide progress UI
        tooltip.SetActive(false);
        assetBundleSlider.gameObject.SetActive(false);
        connectionErrorText.gameObject.SetActive(true);
        connectionErrorText.text = Localization.Instance.Get("fatal_error");

        acceptButton.gameObject.SetActive(showButton);
        acceptButtonText.text = Localization.Instance.Get("accept");
        acceptButtonCallback = delegate()
        {
            tooltip.SetActive(true);
            sliderInitialized = false;
            connectionErrorText.gameObject.SetActive(false);
            acceptButton.gameObject.SetActive(false);
            Overlay.Instance.LoadLevel(AppConfig.MAP_SCENE);
        };
    }

    /// <summary>
    /// Shows retry level download.
    /// </summary>
    /// <param name="buttonCallback">Button callback.</param>
    public void ShowRetryDownload(Action buttonCallback)
    {
        // the unit should be shown
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // hide progress UI
        tooltip.SetActive(false);
        assetBundleSlider.gameObject.SetActive(false);
        connectionErrorText.gameObject.SetActive(true);
        // Two localized parts are joined with ". ".
        connectionErrorText.text = Localization.Instance.Get("connection_error") + ". " + Localization.Instance.Get("connection_error_detail");

        acceptButton.gameObject.SetActive(true);
        acceptButtonText.text = Localization.Instance.Get("try_again");
        acceptButtonCallback = delegate()
        {
            tooltip.SetActive(true);
            sliderInitialized = false;
            connectionErrorText.gameObject.SetActive(false);
            acceptButton.gameObject.SetActive(false);
            if (buttonCallback != null)
            {
                buttonCallback();
            }
        };
    }

    public void BroadcastGenerateLevel()
    {
        Messenger.Broadcast("GenerateLevel");
    }

    public void PlayTransitionOutSound()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.levelToMapTransition);
    }
}
