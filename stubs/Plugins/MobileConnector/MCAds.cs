// Stand-in for the MobileConnector ads SDK: no ad is ever ready; every request answers with its did-fail-to-load event, shows do nothing.
using System;

namespace Cytera.MobileConnector
{
	public class MCAdsManager
	{
		public static event Action<string> adViewDidLoadAdEvent;
		public static event Action<string> adViewDidFailToLoadAdEvent;
		public static event Action<string> interstitialDidLoadAdEvent;
		public static event Action<string> interstitialDidFailToLoadAdEvent;
		public static event Action<string> interstitialWillAppearAdEvent;
		public static event Action<string> interstitialDidDismissEvent;
		public static event Action<string> nativeAdDidLoadAdEvent;
		public static event Action<string> nativeAdDidFailToLoadAdEvent;
		public static event Action<string> rewardedVideoAdDidLoadAdEvent;
		public static event Action<string> rewardedVideoAdDidFailToLoadEvent;
		public static event Action<string> rewardedVideoAdDidAppearEvent;
		public static event Action<string> rewardedVideoAdDidFailToPlayEvent;
		public static event Action<string> rewardedVideoAdDidDisappearEvent;
		public static event Action<string> rewardedVideoAdShouldRewardEvent;
		public static event Action<string> onAdClickedEvent;
		public static event Action<string> onAdExpandedEvent;
		public static event Action<string> onAdCollapsedEvent;
		public static event Action<string> onInterstitialClickedEvent;

		internal static void BannerFailed(string adUnitId) => adViewDidFailToLoadAdEvent?.Invoke(adUnitId);

		internal static void InterstitialFailed(string adUnitId) => interstitialDidFailToLoadAdEvent?.Invoke(adUnitId);

		internal static void NativeAdFailed(string adUnitId) => nativeAdDidFailToLoadAdEvent?.Invoke(adUnitId);

		internal static void RewardedVideoFailed(string adUnitId) => rewardedVideoAdDidFailToLoadEvent?.Invoke(adUnitId);
	}
}

namespace Cytera.MobileConnector.Ads
{
	public enum MCAdsAdPlacement
	{
		TopRight,
		Custom
	}

	public enum MCAdsBannerType
	{
		Size320x50
	}

	public class MCAdsBinding
	{
		protected MCAdsBinding()
		{
		}

		public static void InitializeRewardedVideo()
		{
		}

		public static void PauseRewardedVideo()
		{
		}

		public static void ResumeRewardedVideo()
		{
		}

		public static void SetGuestAge(int age)
		{
		}

		public static void SetGuestPreferredLanguage(string language)
		{
		}

		public static void SetGuestIsPayer(bool isPayer)
		{
		}

		public static void InitializeTapjoy(string appId, string secretKey)
		{
		}

		/// <summary>
		/// Each request here raises its fail event before returning, so handlers run inside the
		/// caller's request call; the SDK answers only after its load attempt.
		/// </summary>
		public static void CreateBanner(string adUnitId, MCAdsAdPlacement placement, MCAdsBannerType bannerType, string keywords, int x, int y, int width, int height) => MCAdsManager.BannerFailed(adUnitId);

		public static void DestroyBanner(string adUnitId)
		{
		}

		public static void ShowBanner(string adUnitId, bool shouldShow)
		{
		}

		public static void HideBanner(string adUnitId)
		{
		}

		public static void SetAutoRefreshBannerEnabled(string adUnitId, bool enabled)
		{
		}

		public static void RefreshBannerWithKeywords(string keywords)
		{
		}

		public static void RequestRewardedVideo(string adUnitId, string keywords) => MCAdsManager.RewardedVideoFailed(adUnitId);

		/// <summary>
		/// Always false here, as no ad ever loads; in the SDK it turns true once a requested ad has
		/// loaded.
		/// </summary>
		public static bool IsRewardedVideoReady(string adUnitId) => false;

		public static void ShowRewardedVideo(string adUnitId)
		{
		}

		public static void RequestInterstitialAd(string adUnitId, string keywords) => MCAdsManager.InterstitialFailed(adUnitId);

		public static bool IsInterstitalAdReady(string adUnitId) => false;

		public static void ShowInterstitialAd(string adUnitId)
		{
		}

		public static void RequestNativeAd(string adUnitId, string keywords) => MCAdsManager.NativeAdFailed(adUnitId);

		public static string GetNativeAdImageURL(string adUnitId) => "";

		public static string GetNativeAdClickURL(string adUnitId) => "";

		public static string GetNativeAdTitle(string adUnitId) => "";

		public static void ShowOfferWall(string currencyId)
		{
		}

		public static void ReportApplicationOpen(string appStoreId)
		{
		}

		public static void EnableLocationSupport(bool enabled)
		{
		}

		public static string GetAdvertisingId() => "";
	}
}

// The same SDK under its older namespaces.
namespace Disney.MobileConnector
{
	public class MCAdsManager : Cytera.MobileConnector.MCAdsManager
	{
	}
}

namespace Disney.MobileConnector.Ads
{
	public class MCAdsBinding : Cytera.MobileConnector.Ads.MCAdsBinding
	{
	}
}
