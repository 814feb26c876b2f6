// Stand-in for the Android Java classes that the game reaches through AndroidJavaClass/AndroidJavaObject (the Unity player
// activity, intents, bundles, the permissions activity and the referral-store activity): a device is not rebuilt here;
// the permissions are held, and a started activity is written with Debug.Log.
using System;
using UnityEngine;

namespace android.app
{
	public class Activity
	{
		public string getPackageName()
		{
			return Application.identifier;
		}

		public void startActivity(android.content.Intent intent)
		{
			Debug.Log("[Android] startActivity " + intent.Target.FullName + " " + string.Join(",", intent.Extras.Values));
		}
	}
}

namespace android.content
{
	public class Intent
	{
		public readonly Type Target;
		public android.os.Bundle Extras = new android.os.Bundle();

		public Intent(object context, Type target)
		{
			Target = target;
		}

		public Intent putExtras(android.os.Bundle extras)
		{
			foreach (var e in extras.Values)
				Extras.Values[e.Key] = e.Value;
			return this;
		}
	}
}

namespace android.os
{
	public class Bundle
	{
		public readonly System.Collections.Generic.Dictionary<string, string> Values = new System.Collections.Generic.Dictionary<string, string>();

		public void putString(string key, string value)
		{
			Values[key] = value;
		}
	}
}

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static readonly android.app.Activity currentActivity = new android.app.Activity();
	}
}

namespace com.cytera.maleficent
{
	public static class PermissionsActivity
	{
		public static bool hasAllPermissionsGranted(android.app.Activity activity)
		{
			return true;
		}
	}
}

namespace com.mobilenetwork.referralstore
{
	public static class DMNReferralStoreActivity
	{
		public static readonly string APP_ID = "APP_ID";
	}
}
