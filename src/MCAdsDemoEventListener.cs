/*
 * Logs the ad lifecycle callbacks it subscribes to on MCAdsManager and keeps a rewarded flag that
 * MCAdsDemoGUIManager reads. OnEnable attaches one private handler to each static event and
 * OnDisable detaches the same set, so callbacks arrive only while the component is enabled. Each
 * handler writes a console line naming its event, most with the ad unit id. Only the
 * rewarded-video appear and reward handlers change state: appearing clears rewarded and the reward
 * callback sets it, and the GUI manager copies that flag every frame to decide whether to show its
 * reward dialog.
 */
using UnityEngine;
using Cytera.MobileConnector;
using Cytera.MobileConnector.Ads;

public class MCAdsDemoEventListener : MonoBehaviour
{
	/// <summary>
	/// Public so MCAdsDemoGUIManager can read it each frame and clear it from its OK button; true
	/// means a reward callback arrived since the last video appeared or the last clear.
	/// </summary>
	public bool rewarded = false;
	/// <summary>
	/// Displayed as the currency type in the GUI manager's reward dialog and reset to empty when
	/// that dialog is dismissed.
	/// </summary>
	public string strRewardCurrencyType = string.Empty;
	/// <summary>
	/// Displayed as the amount in the same dialog and reset to empty together with rewarded.
	/// </summary>
	public string strCoin = string.Empty;


	/// <summary>
	/// The events are reached through the type name, so they are static and outlive this object;
	/// subscribing here pairs each += with a -= in OnDisable when the component is toggled.
	/// </summary>
	void OnEnable()
	{
		MCAdsManager.adViewDidLoadAdEvent += adViewDidLoadAdEvent;
		MCAdsManager.adViewDidFailToLoadAdEvent += adViewDidFailToLoadAdEvent;
		MCAdsManager.interstitialDidLoadAdEvent += interstitialDidLoadAdEvent;
		MCAdsManager.interstitialDidFailToLoadAdEvent += interstitialDidFailToLoadAdEvent;
		MCAdsManager.interstitialWillAppearAdEvent += interstitialWillAppearAdEvent;
		MCAdsManager.interstitialDidDismissEvent += interstitialDidDismissEvent;
		MCAdsManager.nativeAdDidLoadAdEvent += nativeAdDidLoadAdEvent;
		MCAdsManager.nativeAdDidFailToLoadAdEvent += nativeAdDidFailToLoadAdEvent;
		MCAdsManager.rewardedVideoAdDidLoadAdEvent += rewardedVideoAdDidLoadAdEvent;
		MCAdsManager.rewardedVideoAdDidFailToLoadEvent += rewardedVideoAdDidFailToLoadEvent;
		MCAdsManager.rewardedVideoAdDidAppearEvent += rewardedVideoAdDidAppearEvent;
		MCAdsManager.rewardedVideoAdDidFailToPlayEvent += rewardedVideoAdDidFailToPlayEvent;
		MCAdsManager.rewardedVideoAdDidDisappearEvent += rewardedVideoAdDidDisappearEvent;
		MCAdsManager.rewardedVideoAdShouldRewardEvent += rewardedVideoAdShouldRewardEvent;
		MCAdsManager.onAdClickedEvent += onAdClickedEvent;
		MCAdsManager.onAdExpandedEvent += onAdExpandedEvent;
		MCAdsManager.onAdCollapsedEvent += onAdCollapsedEvent;
		MCAdsManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
	}


	/// <summary>
	/// Removes exactly the handlers added in OnEnable; without this the static events would keep
	/// calling into a disabled or destroyed component. Any handler added above must also be removed
	/// here.
	/// </summary>
	void OnDisable()
	{
		MCAdsManager.adViewDidLoadAdEvent -= adViewDidLoadAdEvent;
		MCAdsManager.adViewDidFailToLoadAdEvent -= adViewDidFailToLoadAdEvent;
		MCAdsManager.interstitialDidLoadAdEvent -= interstitialDidLoadAdEvent;
		MCAdsManager.interstitialDidFailToLoadAdEvent -= interstitialDidFailToLoadAdEvent;
		MCAdsManager.interstitialWillAppearAdEvent -= interstitialWillAppearAdEvent;
		MCAdsManager.interstitialDidDismissEvent -= interstitialDidDismissEvent;
		MCAdsManager.nativeAdDidLoadAdEvent -= nativeAdDidLoadAdEvent;
		MCAdsManager.nativeAdDidFailToLoadAdEvent -= nativeAdDidFailToLoadAdEvent;
		MCAdsManager.rewardedVideoAdDidLoadAdEvent -= rewardedVideoAdDidLoadAdEvent;
		MCAdsManager.rewardedVideoAdDidFailToLoadEvent -= rewardedVideoAdDidFailToLoadEvent;
		MCAdsManager.rewardedVideoAdDidAppearEvent -= rewardedVideoAdDidAppearEvent;
		MCAdsManager.rewardedVideoAdDidFailToPlayEvent -= rewardedVideoAdDidFailToPlayEvent;
		MCAdsManager.rewardedVideoAdDidDisappearEvent -= rewardedVideoAdDidDisappearEvent;
		MCAdsManager.rewardedVideoAdShouldRewardEvent -= rewardedVideoAdShouldRewardEvent;
		MCAdsManager.onAdClickedEvent -= onAdClickedEvent;
		MCAdsManager.onAdExpandedEvent -= onAdExpandedEvent;
		MCAdsManager.onAdCollapsedEvent -= onAdCollapsedEvent;
		MCAdsManager.onInterstitialClickedEvent -= onInterstitialClickedEvent;
	}

	/// <summary>
	/// Every handler takes only the ad unit id, which is the signature the MCAdsManager events
	/// accept.
	/// </summary>
	private void adViewDidLoadAdEvent(string adUnitId)
	{
		Debug.Log("adViewDidLoadAdEvent, adUnitId: " + adUnitId);
	}
	private void adViewDidFailToLoadAdEvent(string adUnitId)
	{
		Debug.Log("adViewDidFailToLoadAdEvent, adUnitId: " + adUnitId);
	}
	private void interstitialDidLoadAdEvent(string adUnitId)
	{
		Debug.Log("interstitialDidLoadAdEvent, adUnitId: " + adUnitId);
	}
	private void interstitialDidFailToLoadAdEvent(string adUnitId)
	{
		Debug.Log("interstitialDidFailToLoadAdEvent");
	}

	private void interstitialWillAppearAdEvent(string adUnitId)
	{
		Debug.Log("interstitialWillAppearAdEvent, adUnitId: " + adUnitId);
	}
	private void interstitialDidDismissEvent(string adUnitId)
	{
		Debug.Log("interstitialDidDismissEvent, adUnitId: " + adUnitId);
	}
	private void nativeAdDidLoadAdEvent(string adUnitId)
	{
		Debug.Log("nativeAdDidLoadAdEvent, adUnitId: " + adUnitId);
	}
	private void nativeAdDidFailToLoadAdEvent(string adUnitId)
	{
		Debug.Log("nativeAdDidFailToLoadAdEvent, adUnitId: " + adUnitId);
	}
	private void rewardedVideoAdDidLoadAdEvent(string adUnitId)
	{
		Debug.Log("rewardedVideoAdDidLoadAdEvent, adUnitId: " + adUnitId);
	}
	private void rewardedVideoAdDidFailToLoadEvent(string adUnitId)
	{
		Debug.Log("rewardedVideoAdDidFailToLoadEvent, adUnitId: " + adUnitId);
	}

	/// <summary>
	/// Clears rewarded when a new rewarded video appears, so a flag left over from an earlier video
	/// cannot open the dialog for this one.
	/// </summary>
	private void rewardedVideoAdDidAppearEvent(string adUnitId)
	{
		Debug.Log("rewardedVideoAdDidAppearEvent, adUnitId: " + adUnitId);
		rewarded = false;
	}
	private void rewardedVideoAdDidFailToPlayEvent(string adUnitId)
	{
		Debug.Log("rewardedVideoAdDidFailToPlayEvent, adUnitId: " + adUnitId);
	}
	private void rewardedVideoAdDidDisappearEvent(string adUnitId)
	{
		Debug.Log("rewardedVideoAdDidDisappearEvent, adUnitId: " + adUnitId);
	}
	/// <summary>
	/// Setting rewarded here makes MCAdsDemoGUIManager open its Rewarded! dialog on its next
	/// Update, because that method copies this flag into showDialogBox.
	/// </summary>
	private void rewardedVideoAdShouldRewardEvent(string adUnitId)
	{
    Debug.Log("rewardedVideoAdShouldRewardEvent, adUnitId: " + adUnitId);
		rewarded = true;
	}
	private void onAdClickedEvent(string adUnitId)
	{
    Debug.Log("onAdClickedEvent, adUnitId: " + adUnitId);
	}

	private void onAdExpandedEvent(string adUnitId)
	{
		Debug.Log("onAdExpandedEvent, adUnitId: " + adUnitId);
	}
	private void onAdCollapsedEvent(string adUnitId)
	{
		Debug.Log("onAdCollapsedEvent, adUnitId: " + adUnitId);
	}
	private void onInterstitialClickedEvent(string adUnitId)
	{
		Debug.Log("onInterstitialClickedEvent, adUnitId: " + adUnitId);
	}
}
