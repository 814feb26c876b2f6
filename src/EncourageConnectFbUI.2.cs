/*
 * Shows a gold-coin reward for connecting to Facebook when the app config allows it, and hides
 * itself after a successful login, listening for logins only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class EncourageConnectFbUI : MonoBehaviour {

	public Text number;
	
	private void OnEnable()
	{	
		if(!Singleton<AppConfig>.Instance.encourageConnectToFb.Show())
		{
			gameObject.SetActive(false);
			return;
		}
		
		number.text = Singleton<AppConfig>.Instance.encourageConnectToFb.GetGoldCoinsReward().ToString();
		FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
	}
	
	private void OnDisable()
	{
		FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
	}
	
	private void OnUserLoggedIn(bool loggedIn)
	{
		if (loggedIn) 
		{
			// Removing the handler twice, here and in OnDisable, is harmless.
			FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
			gameObject.SetActive(false);
		}
	}
}
