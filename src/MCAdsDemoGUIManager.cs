/*
 * Draws an immediate-mode test panel that drives the ad binding: a left column of banner, rewarded
 * video, native ad and offer wall controls and a right column of interstitial and general settings
 * controls. Start initializes rewarded video, guest targeting and mediation once, and
 * OnApplicationPause pauses and resumes rewarded video with the app. Update copies reward state
 * from the attached MCAdsDemoEventListener each frame, OnGUI opens the reward dialog from it, and
 * DialogWindow's OK button clears that state in both objects. Ready labels come from polling the
 * binding on every OnGUI pass.
 */
using System;
using UnityEngine;
using Cytera.MobileConnector;
using Cytera.MobileConnector.Ads;

public class MCAdsDemoGUIManager : MonoBehaviour
{


	/// <summary>
	/// Not assigned anywhere in this class, so it has to be set in the scene; Update and
	/// DialogWindow dereference it, and a missing reference throws there.
	/// </summary>
	public MCAdsDemoEventListener eventListener;
	private bool rewarded = false;
	private bool showDialogBox = false;
	/// <summary>
	/// Centers a 300x100 dialog horizontally near the bottom of the screen using integer division;
	/// a 1280x720 screen gives a rect starting at (490, 620).
	/// </summary>
	private Rect windowRect = new Rect((Screen.width - 300) / 2, Screen.height - 100, 300, 100);

	// AdUnitIds for each platforms. Fill these out with the ids provided by the ad network
	// For Amazon use Amazon App Callback keys

	private string _bannerAdUnitId_1 = "YOUR_BANNER_AD_UNIT_ID";
	private string _bannerAdUnitId_2 = "YOUR_BANNER_AD_UNIT_ID";
	private string _interstitialAdUnitId_1 = "YOUR_INTERSTITIAL_AD_UNIT_ID_1";
	private string _interstitialAdUnitId_2 = "YOUR_INTERSTITIAL_AD_UNIT_ID_2";
	private string _nativeAdUnitId = "YOUR_NATIVE_AD_UNIT_ID";
	private string _rewardedVideoAdUnitId = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";
	private string _rewardedVideoAdUnitId_google = "YOUR_GOOGLE_REWARDED_VIDEO_AD_UNIT_ID";
	private string _tapjoyAppId = "YOUR_TAPJOY_APP_ID";
	private string _tapjoySecretyKey = " ";
	private string _tapjoyCurrencyId = "YOUR_TAPJOY_CURRENCY_ID";


	string strInterstitialStatus1 = "Not Ready";
	string strInterstitialStatus2 = "Not Ready";
	private string strRewardCurrencyType = string.Empty;
	private string strCoin = string.Empty;


	string strRewardedVideoStatus = "Not Ready";
	string strNativeAdTitle = string.Empty;
	string strNativeAdImageURL = string.Empty;
	string strNativeAdClickURL = string.Empty;
	/// <summary>
	/// Unity passes true when the application pauses and false when it resumes, keeping rewarded
	/// video playback in step with the app.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			MCAdsBinding.PauseRewardedVideo();
		}
		else
		{
			MCAdsBinding.ResumeRewardedVideo();
		}
	}
	// Use this for initialization
	void Start()
	{
		// Overwrites the generic rewarded id, so every later request, readiness check and show in
		// this class uses the value of _rewardedVideoAdUnitId_google.
		_rewardedVideoAdUnitId = _rewardedVideoAdUnitId_google;
		// Start runs before the first OnGUI, so this initialization happens before any rewarded
		// button can be pressed.
		MCAdsBinding.InitializeRewardedVideo();
		// Usually you want to do this in the app initialize after you know the user age and language
		MCAdsBinding.SetGuestAge(18);
		MCAdsBinding.SetGuestPreferredLanguage("en");
		MCAdsBinding.SetGuestIsPayer(true);
		//Tap joy is being used for mediation.
		MCAdsBinding.InitializeTapjoy(_tapjoyAppId, _tapjoySecretyKey);
	}

	// Update is called once per frame
	void Update()
	{
		// Pulls reward state from the listener each frame, so showDialogBox ends up mirroring
		// eventListener.rewarded and any value set by Open lasts only until the next Update unless
		// that flag is true.
		strRewardCurrencyType = eventListener.strRewardCurrencyType;
		strCoin = eventListener.strCoin;
		rewarded = eventListener.rewarded;
		strCoin = eventListener.strCoin;
		if (rewarded)
		{
			showDialogBox = true;
		}
		else
		{
			showDialogBox = false;
		}
	}

	void OnGUI()
	{
		float buttonY = 5;
		float buttonX = 5;
		// Uses larger buttons when either dimension reaches 960 pixels: 1280x720 gives 310x80
		// buttons and a 90-pixel step between rows, while 800x480 gives 150x40 and a 50-pixel
		// step.
		float buttonW = Screen.width >= 960 || Screen.height >= 960 ? 310 : 150;
		float buttonH = Screen.width >= 960 || Screen.height >= 960 ? 80 : 40;
		float buttonPadding = buttonH + 10;
		// Window id 0 is the only window this class opens; assigning the result keeps whatever
		// rect GUI.Window returns for the next pass.
		if (showDialogBox)
		{
			windowRect = GUI.Window(0, windowRect, DialogWindow, "Rewarded!");
		}


		if (GUI.Button(new Rect(buttonX, buttonY, buttonW, buttonH), "Create Banner (custom)"))
		{
			// Each press first destroys and then recreates the banner for this id; the custom
			// placement takes the explicit numeric arguments that the TopRight banner below leaves
			// at zero.
			MCAdsBinding.DestroyBanner(_bannerAdUnitId_1);
			MCAdsBinding.CreateBanner(_bannerAdUnitId_1, MCAdsAdPlacement.Custom, MCAdsBannerType.Size320x50
				, "DAS_cp_clev:12,DAS_cp_hlev:1", 220, 100, 57, 57);
		}
		// Each later control advances buttonY by the row step inside its own Rect expression, so
		// reordering or removing a control shifts every control below it in that column.
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Create Banner (top right)"))
		{
			MCAdsBinding.DestroyBanner(_bannerAdUnitId_2);
			MCAdsBinding.CreateBanner(_bannerAdUnitId_2, MCAdsAdPlacement.TopRight, MCAdsBannerType.Size320x50, string.Empty, 0, 0, 0, 0);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Destroy All Banners"))
		{
			MCAdsBinding.DestroyBanner(_bannerAdUnitId_1);
			MCAdsBinding.DestroyBanner(_bannerAdUnitId_2);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Show Banner"))
		{
			MCAdsBinding.ShowBanner(_bannerAdUnitId_1, true);
			MCAdsBinding.ShowBanner(_bannerAdUnitId_2, true);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Hide Banner"))
		{
			MCAdsBinding.HideBanner(_bannerAdUnitId_1);
			MCAdsBinding.HideBanner(_bannerAdUnitId_2);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Auto Refresh Enabled"))
		{
			MCAdsBinding.SetAutoRefreshBannerEnabled(_bannerAdUnitId_1, true);
			MCAdsBinding.SetAutoRefreshBannerEnabled(_bannerAdUnitId_2, true);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Request Rewarded Ad"))
		{
			MCAdsBinding.RequestRewardedVideo(_rewardedVideoAdUnitId, "DAS_cp_clev:12,DAS_cp_hlev:1");
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Show Rewarded Ad"))
		{
			// Showing is gated on readiness, so a press before the video has loaded does nothing.
			if (MCAdsBinding.IsRewardedVideoReady(_rewardedVideoAdUnitId))
			{
				MCAdsBinding.ShowRewardedVideo(_rewardedVideoAdUnitId);
			}
		}
		// Polled on every OnGUI pass, which runs at least once per frame, so the label follows
		// load state without any listener callback.
		if (MCAdsBinding.IsRewardedVideoReady(_rewardedVideoAdUnitId))
		{
			strRewardedVideoStatus = "Ready";
		}
		else
		{
			strRewardedVideoStatus = "Not Ready";
		}
		// Status labels step down by the row step less 10 pixels, which puts them just under the
		// button above; with 80-pixel buttons that step is 80.
		GUI.Label(new Rect(buttonX + 50, buttonY += (buttonPadding - 10), buttonW, buttonH), strRewardedVideoStatus);
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Request Native Ad"))
		{
			MCAdsBinding.RequestNativeAd(_nativeAdUnitId, null);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Get Native Ad info"))
		{
			// Native ad fields are read only when this button is pressed, so the labels keep what
			// the binding returned at that moment until the next press.
			strNativeAdImageURL = "ImageURL:" + MCAdsBinding.GetNativeAdImageURL(_nativeAdUnitId);
			strNativeAdClickURL = "ClickURL:" + MCAdsBinding.GetNativeAdClickURL(_nativeAdUnitId);
			strNativeAdTitle = "Title:" + MCAdsBinding.GetNativeAdTitle(_nativeAdUnitId);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Show Offer Wall"))
		{
			MCAdsBinding.ShowOfferWall(_tapjoyCurrencyId);
		}
		GUI.Label(new Rect(buttonX + 50, buttonY += (buttonPadding - 10), buttonW, buttonH), strNativeAdImageURL);
		// These two labels use the row step minus 30, stacking the image, click and title lines
		// closer: 60 pixels apart with 80-pixel buttons, 20 with 40-pixel ones.
		GUI.Label(new Rect(buttonX + 50, buttonY += (buttonPadding - 30), buttonW, buttonH), strNativeAdClickURL);
		GUI.Label(new Rect(buttonX + 50, buttonY += (buttonPadding - 30), buttonW, buttonH), strNativeAdTitle);


		// Restarts layout at the top for a right-aligned column; a 1280-pixel-wide screen with
		// 310-pixel buttons puts its x at 965.
		buttonX = (Screen.width - buttonW) - 5;
		buttonY = 5;

		if (GUI.Button(new Rect(buttonX, buttonY, buttonW, buttonH), "Request Interstitial 1"))
		{
			MCAdsBinding.RequestInterstitialAd(_interstitialAdUnitId_1, "DAS_cp_clev:12,DAS_cp_hlev:1");
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Show Interstitial 1"))
		{
			MCAdsBinding.ShowInterstitialAd(_interstitialAdUnitId_1);
		}
		if (MCAdsBinding.IsInterstitalAdReady(_interstitialAdUnitId_1))
		{
			strInterstitialStatus1 = "Ready";
		}
		else
		{
			strInterstitialStatus1 = "Not Ready";
		}
		GUI.Label(new Rect(buttonX + 50, buttonY += (buttonPadding - 10), buttonW, buttonH), strInterstitialStatus1);
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Request Interstitial 2"))
		{
			MCAdsBinding.RequestInterstitialAd(_interstitialAdUnitId_2, "DAS_cp_clev:12,DAS_cp_hlev:1");
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Show Interstitial 2"))
		{
			MCAdsBinding.ShowInterstitialAd(_interstitialAdUnitId_2);
		}
		if (MCAdsBinding.IsInterstitalAdReady(_interstitialAdUnitId_2))
		{
			strInterstitialStatus2 = "Ready";
		}
		else
		{
			strInterstitialStatus2 = "Not Ready";
		}
		GUI.Label(new Rect(buttonX + 50, buttonY += (buttonPadding - 10), buttonW, buttonH), strInterstitialStatus2);
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Report App Open"))
		{
			MCAdsBinding.ReportApplicationOpen("YOUR_APP_STORE_ID");
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Refresh/Keywords"))
		{
			MCAdsBinding.RefreshBannerWithKeywords("DAS_cp_clev:12,DAS_cp_hlev:1");
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Enable Location Support"))
		{
			MCAdsBinding.EnableLocationSupport(true);
		}
		if (GUI.Button(new Rect(buttonX, buttonY += buttonPadding, buttonW, buttonH), "Auto Refresh Disabled"))
		{
			MCAdsBinding.SetAutoRefreshBannerEnabled(_bannerAdUnitId_1, false);
			MCAdsBinding.SetAutoRefreshBannerEnabled(_bannerAdUnitId_2, false);
		}
	}

	/// <summary>
	/// GUI.Window calls this to draw the dialog contents, and the fixed offsets are relative to
	/// windowRect, not to the screen.
	/// </summary>
	void DialogWindow(int windowID)
	{
		GUI.Label(new Rect(5, 20, windowRect.width - 10, 20), "Reward Currency Type:    " + strRewardCurrencyType);
		GUI.Label(new Rect(5, 40, windowRect.width - 10, 20), "Amount:    " + strCoin);

		if (GUI.Button(new Rect(5, 70, windowRect.width - 10, 20), "OK"))
		{
			// Clears the reward state and writes it back to the listener; without the write-back,
			// the next Update would copy rewarded as true again and reopen the dialog.
			showDialogBox = false;
			strRewardCurrencyType = string.Empty;
			strCoin = string.Empty;
			rewarded = false;
			eventListener.strRewardCurrencyType = strRewardCurrencyType;
			eventListener.strCoin = strCoin;
			eventListener.rewarded = rewarded;
		}
	}

	public void Open()
	{
		// Update reassigns showDialogBox from the listener's rewarded flag every frame, so this
		// forced open lasts only until then when that flag is false.
		this.showDialogBox = true;
	}
}
