using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inbox entry for friends asking for lives. liveRequests must be non-empty.
/// </summary>
public class LiveRequestMessage : MonoBehaviour
{
	public Text LivesRequestsText;
	public Transform Avatars;
	public Button acceptBtn;

	FacebookRequestData[] liveRequests;
	public FacebookRequestData[] LiveRequests
	{
		set
		{
			liveRequests = value;
			DrawInfo();
		}
	}

	void DrawInfo()
	{
		Reset();

		// Only the single-request text shows an avatar. In the plural case every slot stays
		// hidden.
		if (liveRequests.Length <= 1)
		{
			FacebookRequestData request = liveRequests[0];

			LivesRequestsText.text = string.Format(Localization.Instance.Get("send_live"), request.fromName);

			GameObject go = Avatars.GetChild(0).gameObject;
			go.SetActive(true);

			FacebookFriendAvatarImage avatar = Avatars.GetChild(0).gameObject.GetComponentInChildren<FacebookFriendAvatarImage>();
			avatar.SetFriendId(request.fromId);
		}
		else
		{
			LivesRequestsText.text = string.Format(Localization.Instance.Get("send_lives_plural"),
													liveRequests[0].fromName,
													liveRequests.Length - 1,
													liveRequests.Length > 2 ? "s" : string.Empty
													);
		}
	}

	void Reset()
	{
		for (int i = 0; i < Avatars.childCount; i++)
		{
			Avatars.GetChild(i).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The entry is destroyed only on success. No loading overlay is shown during the call.
	/// </summary>
	public void SendLives()
	{
		acceptBtn.interactable = false;

		FrozenPeggleFacebookManager.SendRequestedLives(liveRequests,
		() =>
		{
			Destroy(gameObject);
		},
		error =>
		{
			Debug.LogError("REQUEST ERROR");
			acceptBtn.interactable = true;
		},
		() =>
		{
			Debug.LogError("REQUEST ERROR");
			acceptBtn.interactable = true;
		});
	}
}
