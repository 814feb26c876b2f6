/*
 * Runs the out-of-balls continue popover: showing it picks a quit button and title, and quit, buy
 * and Escape go to the landscape level popover, while snowgie stays hidden until a purchase
 * result.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraBallsPopover : Popover {

	public Text normalPrice;
	public Text offerPrice;
	public Text quantity;
	public Text title;
	public GameObject heart;
	public GameObject quitButtonBig;
	public GameObject quitButtonSmall;
	public GameObject snowgie;
	
	private LevelPopoverLandscape levelPopover;
	
	protected override void Start()
	{
		base.Start();
		levelPopover = UIController.Instance.levelPopover as LevelPopoverLandscape;
	}
	
	public override void Show()
	{
		base.Show();
		
		quitButtonBig.SetActive(!Singleton<AppConfig>.Instance.SimpleContinueSmallButton);
		quitButtonSmall.SetActive(Singleton<AppConfig>.Instance.SimpleContinueSmallButton);

        // At or below 15 percent of goals remaining the undo title is used, so 10 gives undo_title
        // and 20 gives no_more_balls_1.
        string key = (GameController.instance.gameMode.GetRemainingGoalsPercentage () <= 15f ? "undo_title" : "no_more_balls_1");
		title.text = Singleton<Localization>.Instance.Get(key);
	}
	
	protected override void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
		{
			// The close is called by name half a second later, and not at all while the alerts
			// loading popover shows.
			levelPopover.Invoke("CloseContinueButtonClicked", 0.5f);
		}
	}
	
	public void Quit()
	{
		levelPopover.CloseContinueButtonClicked();
		snowgie.SetActive(false);
	}
	
	public void Buy()
	{
		levelPopover.BuyBallsButtonClicked(PurchaseResult);
		snowgie.SetActive(false);
	}
	
	private void PurchaseResult()
	{
		snowgie.SetActive(true);
	}
	
	public void ShowSnowgie()
	{
		snowgie.SetActive(true);
	}
}
