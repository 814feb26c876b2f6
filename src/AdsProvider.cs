/*
 * Wraps the connector's ads SDK behind name-based calls. Rewarded video is initialized on Awake.
 * The SDK's video events are relayed as this component's own C# events while it is enabled. Video
 * playback pauses and resumes with the application.
 */
using System;
using UnityEngine;
using Cytera.MobileConnector;
using Cytera.MobileConnector.Ads;

/// <summary>
/// Serves AdsManager through the mobile connector ads SDK. Each placement name is passed to the SDK
/// as its ad unit id; shows go ahead only when the SDK reports the ad ready.
/// </summary>
public class AdsProvider : MonoBehaviour
{
	/// <summary>
	/// Raised from the SDK's did-appear event, with the ad unit id dropped.
	/// </summary>
	public event Action VideoWillAppear;
	public event Action VideoDidDisappear;
	/// <summary>
	/// Carries the ad unit id the SDK asks to reward.
	/// </summary>
	public event Action<string> VideoShouldReward;

	void Awake()
	{
		MCAdsBinding.InitializeRewardedVideo();
	}

	void OnEnable()
	{
		// The SDK's events are static, so the matching removals in OnDisable stop them calling
		// this component once it is disabled or destroyed.
		MCAdsManager.rewardedVideoAdDidAppearEvent += OnVideoDidAppear;
		MCAdsManager.rewardedVideoAdDidDisappearEvent += OnVideoDidDisappear;
		MCAdsManager.rewardedVideoAdShouldRewardEvent += OnVideoShouldReward;
	}

	void OnDisable()
	{
		MCAdsManager.rewardedVideoAdDidAppearEvent -= OnVideoDidAppear;
		MCAdsManager.rewardedVideoAdDidDisappearEvent -= OnVideoDidDisappear;
		MCAdsManager.rewardedVideoAdShouldRewardEvent -= OnVideoShouldReward;
	}

	void OnApplicationPause(bool paused)
	{
		if (paused)
			MCAdsBinding.PauseRewardedVideo();
		else
			MCAdsBinding.ResumeRewardedVideo();
	}

	void OnVideoDidAppear(string adUnitId)
	{
		// With no subscriber the event is null, and raising it would throw.
		if (VideoWillAppear != null)
			VideoWillAppear();
	}

	void OnVideoDidDisappear(string adUnitId)
	{
		if (VideoDidDisappear != null)
			VideoDidDisappear();
	}

	void OnVideoShouldReward(string adUnitId)
	{
		if (VideoShouldReward != null)
			VideoShouldReward(adUnitId);
	}

	public void ShowBanner(string banner)
	{
		// Each call destroys the banner of that name and creates it anew at the top right in the
		// 320x50 size.
		MCAdsBinding.DestroyBanner(banner);
		MCAdsBinding.CreateBanner(banner, MCAdsAdPlacement.TopRight, MCAdsBannerType.Size320x50, string.Empty, 0, 0, 0, 0);
	}

	public void DestroyBanner(string banner)
	{
		MCAdsBinding.DestroyBanner(banner);
	}

	public void RequestInterstitial(string interstitial)
	{
		MCAdsBinding.RequestInterstitialAd(interstitial, string.Empty);
	}

	public bool ShowInterstitial(string interstitial)
	{
		if (!MCAdsBinding.IsInterstitalAdReady(interstitial))
			return false;
		MCAdsBinding.ShowInterstitialAd(interstitial);
		return true;
	}

	public void RequestVideo(string video)
	{
		MCAdsBinding.RequestRewardedVideo(video, string.Empty);
	}

	public bool ShowVideo(string video)
	{
		if (!IsVideoReady(video))
			return false;
		MCAdsBinding.ShowRewardedVideo(video);
		return true;
	}

	public bool IsVideoReady(string video)
	{
		return MCAdsBinding.IsRewardedVideoReady(video);
	}

	/// <summary>
	/// Only ever sets the payer flag to true; nothing here clears it.
	/// </summary>
	public void SetUserPayer()
	{
		MCAdsBinding.SetGuestIsPayer(true);
	}
}
