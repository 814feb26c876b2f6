using System;
using UnityEngine;
using ElmeNex.Core;

/// <summary>
/// Sign-in button: logs out a signed-in player, otherwise logs in behind the loading popover, or
/// reports the missing connection.
/// </summary>
public class FacebookButton : MonoBehaviour
{
	public void ButtonClicked()
	{
		if (FrozenPeggleFacebookManager.IsUserLogged)
		{
			FrozenPeggleFacebookManager.Logout();
		}
		else if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			PersistentSingleton<Overlay>.Instance.ShowConnectionError();
		}
		else
		{
			Messenger.Broadcast("ShowGenericLoading");
			FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
			FrozenPeggleFacebookManager.Login();
		}
	}

	/// <summary>
	/// A failed login closes the loading popover; after a login the user's data closes it.
	/// </summary>
	private void OnUserLoggedIn(bool loggedIn)
	{
		FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
		if (!loggedIn)
			Messenger.Broadcast<Action>("CloseLoading", null);
	}
}
