using UnityEngine;
using System;

[DisallowMultipleComponent]
public class AdsManager : Singleton<AdsManager> {

	public AdsProvider adsProvider;
	public AdsPolicy adsPolicy;
	public bool enableLogs = true;

	#region Video Events Forwarder
	/// <summary>
	/// Handlers attach straight to adsProvider, so it must be assigned before subscribing. A
	/// provider assigned later will not carry these handlers.
	/// </summary>
	public event Action OnVideoWillAppear {
		add {
			adsProvider.VideoWillAppear += value;
		} remove {
			adsProvider.VideoWillAppear -= value;
		}
	}
	
	public event Action OnVideoDidDisappear {
		add {
			adsProvider.VideoDidDisappear += value;
		} remove {
			adsProvider.VideoDidDisappear -= value;
		}
	}
	
	public event System.Action<string> OnVideoShouldReward {
		add {
			adsProvider.VideoShouldReward += value;
		} remove {
			adsProvider.VideoShouldReward -= value;
		}
	}
	#endregion

	#region MonoBehaviour Methods

	/// <summary>
	/// Only the first instance registers and survives scene loads. A later copy leaves _instance
	/// unchanged.
	/// </summary>
	void Awake() {
		if (Singleton<AdsManager>._instance == null) { 
			Singleton<AdsManager>._instance = this; 
			DontDestroyOnLoad(gameObject);
			// No scene holds the provider: the manager adds its own before anyone subscribes.
			if (adsProvider == null)
				adsProvider = gameObject.AddComponent<AdsProvider>();
		}
	}

	/// <summary>
	/// Non-debug builds always turn logging off, whatever the inspector says. Calls made before
	/// Start still use the inspector value.
	/// </summary>
	void Start () {
		if (!Debug.isDebugBuild) {
			enableLogs = false;
		}
	}
	#endregion
	
	#region Banner Methods
	/// <summary>
	/// Each method returns early with an error when adsProvider is unset. A null or empty name only
	/// produces a warning.
	/// </summary>
	public void ShowBanner(string banner) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return;
		}
		
		if (!string.IsNullOrEmpty(banner)) {
			adsProvider.ShowBanner(banner);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] ShowBanner("+banner+")");
			}
		} else {
			Debug.LogWarning("[AdsManager] ShowBanner: banner is null or empty");
		}
	}

	public void DestroyBanner(string banner) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return;
		}
		
		if (!string.IsNullOrEmpty(banner)) {
			adsProvider.DestroyBanner(banner);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] DestroyBanner("+banner+")");
			}
		} else {
			Debug.LogWarning("[AdsManager] DestroyBanner: banner is null or empty");
		}
	}
	#endregion
	
	#region Interstitial Methods
	public void RequestInterstitial(string interstitial) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return;
		}
		if (!string.IsNullOrEmpty(interstitial)) {
			adsProvider.RequestInterstitial(interstitial);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] RequestInterstitial("+interstitial+")");
			}
		} else {
			Debug.LogWarning("[AdsManager] RequestInterstitial: interstitial is null or empty");
		}
	}

	/// <summary>
	/// Returns false when the provider is missing or the name is empty; otherwise it returns the
	/// provider's result. The log line is written whether or not the show succeeded.
	/// </summary>
	public bool ShowInterstitial(string interstitial) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return false;
		}
		bool success = false;
		if (!string.IsNullOrEmpty(interstitial)) {
			success = adsProvider.ShowInterstitial(interstitial);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] ShowInterstitial("+interstitial+")");
			}
		} else {
			Debug.LogWarning("[AdsManager] ShowInterstitial: interstitial is null or empty");
		}
		return success;
	}
	#endregion

	#region Video Methods
	public void RequestVideo(string video) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return;
		}
		if (!string.IsNullOrEmpty(video)) {
			adsProvider.RequestVideo(video);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] RequestVideo("+video+")");
			}
		} else {
			Debug.LogWarning("[AdsManager] RequestVideo: video is null or empty");
		}
	}

	public bool ShowVideo(string video) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return false;
		}
		bool success = false;
		if (!string.IsNullOrEmpty(video)) {
			success = adsProvider.ShowVideo(video);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] ShowVideo("+video+")");
			}
		} else {
			Debug.LogWarning("[AdsManager] ShowVideo: video is null or empty");
		}
		return success;
	}

	/// <summary>
	/// Logs the result on every call while logs are enabled, so frequent polling fills the log.
	/// </summary>
	public bool IsVideoReady(string video) {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return false;
		}
		bool ready = false;
		if (!string.IsNullOrEmpty(video)) {
			ready = adsProvider.IsVideoReady(video);
			
			if (enableLogs) {
				Debug.Log("[AdsManager] IsVideoReady("+video+"): "+ready);
			}
		} else {
			Debug.LogWarning("[AdsManager] AdsManager - ShowVideo: video is null or empty");	
		}
		return ready;
	}
	
	public void SetUserPayer() {
		if (adsProvider == null) {
			Debug.LogError("[AdsManager] adsProvider is null");
			return;
		}
		adsProvider.SetUserPayer();
		
		if (enableLogs) {
			Debug.Log("[AdsManager] Payer User Set");
		}
	}
	#endregion
}
