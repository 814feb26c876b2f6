using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ComingPopover : Popover {

	public Text title;
	public Text description;
	public Text daysLeftText;
	public GameObject daysLeft;
	public GameObject update;
	public GameObject closeButton;
	private int time;

	protected override void Update() {
		// Escape is ignored during a forced update, so the popup cannot be dismissed that way.
		if(Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed && !AppConfig.Instance.updateAvailable.forceUpdate) {
			Close();
		}
	}

	public override void Show() {
		bool update = AppConfig.Instance.updateAvailable.enable;
		string title = update ? "update" : "coming_soon";
		string description = update ? "new_update" : "coming_soon_new";

		if (update) {
			daysLeft.SetActive(false);
			this.update.SetActive(true);
		} else {
			time = ComingSoonButton.ComingSoonTime();
			// No time left: a different message and no countdown.
			if (time <= 0) {
				description = "coming_soon_levels";
				daysLeft.SetActive(false);
			} else {
				daysLeftText.text = ComingSoonButton.FormattedTimer(time);
				StartCoroutine(Timer());
			}
			this.update.SetActive(false);
		}

		this.title.text = Singleton<Localization>.Instance.Get(title);
		this.description.text = Singleton<Localization>.Instance.Get(description);

		if (AppConfig.Instance.updateAvailable.forceUpdate) {
			closeButton.SetActive(false);
		}
		base.Show();
	}

	private IEnumerator Timer() {
		WaitForSeconds wait = new WaitForSeconds(1f);
		// Closes the popover once the remaining time drops to 1 or below.
		while (time > 1) {
			time = ComingSoonButton.ComingSoonTime();
			daysLeftText.text = ComingSoonButton.FormattedTimer(time);
			yield return wait;
		}
		Close();
	}

	public void UpdateApp() {
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
		// With a forced update the popup stays open after opening the store.
		if (!AppConfig.Instance.updateAvailable.forceUpdate) {
			Close();
		}
	}

	public void Close() {
		// Also stops Timer, so the popup is not closed a second time.
		StopAllCoroutines();
		UIController.PopoverAction(false, Hide, UISound.CANCEL);
	}
}
