using System;
using UnityEngine;

public class AndroidReferalStore : ReferalStore
{
	public override void ShowReferalView ()
	{
		// Set before the connectivity check, so it stays set on the offline return too.
		AdsPolicy.coverUserInteraction = true ;

		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Messenger.Broadcast<string, System.Action>("ShowMessage", Singleton<Localization>.Instance.Get("connection_error"), null);			
			return ;
		}

		AndroidJavaClass unityPlayerActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayerActivity.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaClass rsActivityClass = new AndroidJavaClass ("com.mobilenetwork.referralstore.DMNReferralStoreActivity"); 
		AndroidJavaObject rsIntent = new AndroidJavaObject("android.content.Intent",currentActivity,rsActivityClass);

		AndroidJavaObject bundle = new AndroidJavaObject("android.os.Bundle");
		// The bundle key is the activity's own APP_ID constant, and the value is this app's
		// package name.
		bundle.Call ("putString", rsActivityClass.GetStatic<string>("APP_ID"), currentActivity.Call<string>("getPackageName"));
		rsIntent.Call<AndroidJavaObject>("putExtras",bundle).Dispose();
		currentActivity.Call ("startActivity", rsIntent);

		bundle.Dispose();
		rsIntent.Dispose();
		rsActivityClass.Dispose();
		currentActivity.Dispose();
		unityPlayerActivity.Dispose();
	}

	/// <summary>
	/// Any resume fires the closed event, not only a return from the store.
	/// </summary>
	public void OnApplicationPause (bool _paused)
	{
		if (!_paused) {
			_CallOnReferalStoreClosed() ;
		}
	}
}
