/*
 * Checks at startup, through a Java plugin given the current Android activity, whether the app
 * holds all its permissions. If it does, the scene at build index 1 loads. Otherwise a localized
 * alert is shown, and either pressing its button or cancelling it quits the app.
 */
using UnityEngine;
using Prime31;
using UnityEngine.SceneManagement;

public class AndroidPermissions : MonoBehaviour {

	void Awake(){
		// Keeps the screen from dimming or locking while the app runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	void Start () {
		AndroidJavaClass playerClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaClass pluginClass = new AndroidJavaClass ("com.cytera.maleficent.PermissionsActivity");
		bool allPermissionsGranted = pluginClass.CallStatic<bool> ("hasAllPermissionsGranted", activity);
		if(Debug.isDebugBuild){
			Debug.Log("AndroidPermissions allPermissionsGranted: "+allPermissionsGranted);
		}
		if (!allPermissionsGranted) {
			ShowInfoAlert();
		} else {
			SceneManager.LoadScene (1);
		}
	}

	private void ShowInfoAlert(){
		EtceteraAndroid.setAlertDialogTheme(16974374); // http://developer.android.com/reference/android/R.style.html#Theme_Dialog
		// The handlers are subscribed before the alert is shown, so neither a button press nor a
		// cancel is missed.
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += alertCancelledEvent;
		EtceteraAndroid.showAlert(string.Empty, Singleton<Localization>.Instance.Get("permissions_denied"), "OK");
	}
	void alertButtonClickedEvent(string positiveButton){
		// Both handlers remove themselves from the static manager events before quitting, so those
		// events no longer reference this component.
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
		Application.Quit ();
	}
	void alertCancelledEvent(){
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
		Application.Quit ();
	}
	void permissionDeniedDialogCloseDismiss(string message){}
}
