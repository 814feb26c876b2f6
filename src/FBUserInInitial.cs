using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

#pragma warning disable 0414
#pragma warning disable 0618
/// <summary>
/// Shows the logged-in Facebook user's ID in a Text, subscribing to the manager's static login
/// event in Start and unsubscribing in OnDestroy so the event holds no destroyed component.
/// </summary>
public class FBUserInInitial : MonoBehaviour {
	public Text text;

	void Start () {
		FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnLoginCallback;
	}

	void OnDestroy()
	{
		FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnLoginCallback;
	}

	void OnLoginCallback(bool userLoggedIn)
	{
		if(userLoggedIn)
		{
			text.text = AccessToken.CurrentAccessToken.UserId;
		}
	}
}
#pragma warning restore 0414
#pragma warning restore 0618
