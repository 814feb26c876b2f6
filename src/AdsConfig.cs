using UnityEngine;
using AdsMoPub;

/// <summary>
/// Per-platform ad settings, with separate entries for iOS and Android.
/// </summary>
public class AdsConfig : MonoBehaviour {
	public AdsMoPubAdConfig[] mopubAds_iOS;
	public AdsMoPubAdConfig[] mopubAds_Android;

	public TapJoyConfig tapJoy_iOS;
	public TapJoyConfig tapJoy_Android;
}
