/*
 * Offers to continue a level with extra balls after the player runs out. It forwards quit and buy
 * actions to the landscape level popover and hides the snowgie object while those actions run.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraBallsPopover : Popover {
    public UnityEngine.UI.Text normalPrice;
    public UnityEngine.UI.Text offerPrice;
    public UnityEngine.UI.Text quantity;

    public Text title;
	public GameObject heart;
    public GameObject quitButtonBig;
    public GameObject quitButtonSmall;
	public GameObject snowgie;

    LevelPopoverLandscape levelPopover;

    protected override void Start() {
        base.Start();
        levelPopover = UIController.Instance.levelPopover as LevelPopoverLandscape;
    }

    public override void Show() {
        base.Show();
        quitButtonBig.SetActive(!AppConfig.Instance.SimpleContinueSmallButton);
        quitButtonSmall.SetActive(AppConfig.Instance.SimpleContinueSmallButton);
        // The title switches to the "undo_title" text when 15 percent or less of the goals remain.
        string titleKey = GameController.instance.gameMode.GetRemainingGoalsPercentage() <= 15f ? "undo_title" : "no_more_balls_1";
        title.text = Localization.Instance.Get(titleKey);
    }

    protected override void Update() {
        // Replaces the base Update. Escape closes the offer after 0.5 s, except while the alerts
        // loading popover is showing.
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed) {
            levelPopover.Invoke("CloseContinueButtonClicked", 0.5f);
        }
    }

    public void Quit() {
        levelPopover.CloseContinueButtonClicked();
		snowgie.SetActive(false);
    }

    public void Buy() {
        // PurchaseResult is passed as a callback, and that callback shows the snowgie again.
        levelPopover.BuyBallsButtonClicked(PurchaseResult);
		snowgie.SetActive(false);
    }

	void PurchaseResult () {
		snowgie.SetActive(true);
	}

	public void ShowSnowgie() {
		snowgie.SetActive(true);
	}
}
