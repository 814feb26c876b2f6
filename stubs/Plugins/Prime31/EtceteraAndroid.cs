// Stand-in for the Prime31 Etcetera Android plugin: alerts are written with Debug.Log; no button is ever pressed.
using System;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void setAlertDialogTheme(int theme)
		{
		}

		public static void showAlert(string title, string message, string positiveButton)
		{
			Debug.Log("EtceteraAndroid alert: " + title + " " + message + " [" + positiveButton + "]");
		}
	}

	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;
	}
}
