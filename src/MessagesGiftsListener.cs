using ElmeNex;
using UnityEngine;

/// <summary>
/// Lives sent through the native messaging app arrive as a URL that opens the game (or that it was
/// launched with) carrying "requestId=&lt;id&gt;". Each new id becomes a pending lives request on the
/// saved user, which the inbox shows as a gift from "iMessages".
/// </summary>
public class MessagesGiftsListener : Singleton<MessagesGiftsListener>
{
	const string REQUEST_PARAMETER = "requestId=";

	public void Init()
	{
		NativeMessageAppBinding.OnGameOpenedByURL += OnGameOpenedByURL;
		OnGameOpenedByURL(NativeMessageAppBinding.Instance.GetLaunchURL());
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		NativeMessageAppBinding.OnGameOpenedByURL -= OnGameOpenedByURL;
	}

	/// <summary>
	/// An id already pending or already consumed is ignored, so opening the same link twice gives
	/// the lives once.
	/// </summary>
	void OnGameOpenedByURL(string url)
	{
		int start = string.IsNullOrEmpty(url) ? -1 : url.IndexOf(REQUEST_PARAMETER);
		if (start < 0)
			return;
		string requestId = WWW.UnEscapeURL(url.Substring(start + REQUEST_PARAMETER.Length).Split('&', '#')[0]);
		FrozenUser user = Singleton<SaveManager>.Instance.User;
		if (requestId.Length == 0 || user.PendingLivesRequests.Contains(requestId) || user.ConsumedLivesRequests.Contains(requestId))
			return;
		user.PendingLivesRequests.Add(requestId);
		Singleton<SaveManager>.Instance.SaveUser();
		Messenger.Broadcast("RefreshMessages");
	}
}
