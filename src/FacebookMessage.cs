using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One inbox entry grouping requests that share objectType and actionType. SEND entries are gifts
/// the player accepts; ASKFOR entries are friends' requests the player answers.
/// </summary>
public class FacebookMessage : MonoBehaviour
{

	public FacebookObject objectType;
	public Facebook.Unity.OGActionType actionType;
	public Text Text;
	public Transform Avatars;
	public Button acceptBtn;
	public Button sendBtn;
	public Image iconLives;
	public Image iconFlowers;

	FacebookRequestData[] requests;
	/// <summary>
	/// Assigning redraws the entry. The array must be non-empty, because DrawInfo reads the first
	/// element without checking.
	/// </summary>
	public FacebookRequestData[] Requests
	{
		set
		{
			requests = value;
			DrawInfo();
		}
	}

	void DrawInfo()
	{
		Reset();

		iconLives.gameObject.SetActive(objectType == FacebookObject.LIVE);
		iconFlowers.gameObject.SetActive(objectType == FacebookObject.FLOWER);

		if (actionType == Facebook.Unity.OGActionType.SEND)
		{
			// Only the first request's sender is checked, so an entry holding "iMessages" requests
			// is assumed to hold nothing else.
			if (requests.First().fromId == "iMessages")
			{
				if (requests.Length <= 1)
				{
					Text.text = string.Format(Localization.Instance.Get("receive_live"), Localization.Instance.Get("imessages_contact"));
				}
				else
				{
					Text.text = string.Format(Localization.Instance.Get("receive_lives_imessages"), requests.Length);
				}
			}
			else
			{
				if (requests.Length <= 1)
				{
					// Any objectType whose value is not 0 uses the flower text.
					Text.text = string.Format(Localization.Instance.Get((int)objectType == 0 ? "receive_live" : "receive_flower"), requests[0].fromFirstName);
				}
				else
				{
					// The arguments are the first name, the number of other senders and a plural
					// suffix. With 3 requests they are "2" and "s"; with 2 they are "1" and "".
					Text.text = string.Format(Localization.Instance.Get((int)objectType == 0 ? "receive_lives" : "receive_flowers"), requests[0].fromFirstName, requests.Length - 1, requests.Length > 2 ? "s" : string.Empty);
				}
			}

			sendBtn.gameObject.SetActive(false);
			acceptBtn.gameObject.SetActive(true);
		}
		else if (actionType == Facebook.Unity.OGActionType.ASKFOR)
		{
			if (requests.Length <= 1)
			{
				Text.text = string.Format(Localization.Instance.Get((int)objectType == 0 ? "send_live" : "send_flower"), requests[0].fromFirstName);
			}
			else
			{
				Text.text = string.Format(Localization.Instance.Get((int)objectType == 0 ? "send_lives_plural" : "send_flowers_plural"), requests[0].fromFirstName, requests.Length - 1, requests.Length > 2 ? "s" : string.Empty);
			}

			sendBtn.gameObject.SetActive(true);
			acceptBtn.gameObject.SetActive(false);
		}

		// Requests beyond the number of avatar slots get no avatar. Unused slots stay hidden from
		// Reset.
		for (int i = 0; i < requests.Length; i++)
		{
			if (i >= Avatars.childCount)
				break;

			FacebookRequestData request = requests[i];

			GameObject go = Avatars.GetChild(i).gameObject;
			go.SetActive(true);

			FacebookFriendAvatarImage avatar = go.GetComponentInChildren<FacebookFriendAvatarImage>();
			avatar.SetFriendId(request.fromId);
		}
	}

	void Reset()
	{
		for (int i = 0; i < Avatars.childCount; i++)
		{
			Avatars.GetChild(i).gameObject.SetActive(false);
		}
	}

	public void AcceptButtonClicked()
	{
		SoundManager.Instance.PlayClickSound();

		// Disabled before any async call so a second tap cannot repeat the exchange.
		acceptBtn.interactable = false;

		switch (objectType)
		{
			case FacebookObject.LIVE:
				if (actionType == Facebook.Unity.OGActionType.SEND)
				{
					if (LivesSystem.Instance.Lives < LivesSystem.Instance.MaxLives)
					{
						System.Action successCallback = delegate
						{
							LivesSystem.Instance.AddLives(requests.Length);

							Messenger.Broadcast<System.Action>("CloseLoading", null);

							// Destroy takes effect at the end of the frame, so the broadcast and
							// the analytics loop below still run and read requests.
							Destroy(gameObject);
							Messenger.Broadcast("RefreshMessages");

							foreach (FacebookRequestData request in requests)
								AnalyticsManager.Instance.GameAction("main_map", "viral_received", "Live", request.fromId, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), SaveManager.Instance.User.FBUserID);
						};

						// "iMessages" gifts are settled locally with no network call. Their ids
						// move from pending to consumed and are saved before the lives are added.
						if (requests.First().fromId == "iMessages")
						{
							foreach (FacebookRequestData request in requests)
							{
								SaveManager.Instance.User.PendingLivesRequests.Remove(request.id);
								SaveManager.Instance.User.ConsumedLivesRequests.Add(request.id);
							}

							SaveManager.Instance.SaveLocalUser(true);
							successCallback();
						}
						else
						{
							Messenger.Broadcast("ShowGenericLoading");
							FrozenPeggleFacebookManager.AcceptReceivedLives(requests,
								successCallback,
								error =>
								{
									Messenger.Broadcast<System.Action>("CloseLoading", null);
									acceptBtn.interactable = true;
									Debug.LogError("REQUEST ERROR");
								});
						}
					}
					else
					{
						Messenger.Broadcast<string, System.Action>("ShowMessage", Localization.Instance.Get("full_lives"), null);
						acceptBtn.interactable = true;
					}
				}
				else if (actionType == Facebook.Unity.OGActionType.ASKFOR)
				{
					Messenger.Broadcast("ShowGenericLoading");
					// Only this call takes a cancel callback; it also closes the loading overlay.
					FrozenPeggleFacebookManager.SendRequestedLives(requests,
					() =>
					{
						Messenger.Broadcast<System.Action>("CloseLoading", null);

						Destroy(gameObject);
						Messenger.Broadcast("RefreshMessages");

						foreach (FacebookRequestData request in requests)
							AnalyticsManager.Instance.GameAction("main_map", "viral_sent", "Live", request.fromId, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), SaveManager.Instance.User.FBUserID);
					},
					error =>
					{
						Messenger.Broadcast<System.Action>("CloseLoading", null);
						acceptBtn.interactable = true;
						Debug.LogError("REQUEST ERROR");
					},
					() =>
					{
						Messenger.Broadcast<System.Action>("CloseLoading", null);
						acceptBtn.interactable = true;
						Debug.LogError("REQUEST CANCELLED");
					});
				}
				break;

			case FacebookObject.FLOWER:

				// The senders are copied before the async call so the FlowersReceived broadcast
				// can name them.
				string[] flowersSenders = new string[requests.Length];
				for (int i = 0; i < requests.Length; i++)
					flowersSenders[i] = requests[i].fromId;

				if (actionType == Facebook.Unity.OGActionType.SEND)
				{
					Messenger.Broadcast("ShowGenericLoading");
					FrozenPeggleFacebookManager.AcceptReceivedFlowers(requests,
						() =>
						{
							// -1 means no roadblock wait is running. In that case flowers are
							// still accepted but do not shorten anything.
							int waitingSeconds = SaveManager.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1);
							if (waitingSeconds != -1 && MapController.NextRoadblock != null)
							{
								// Each flower removes a third of the roadblock's hours. With 6
								// hours that is 7200 s per flower, or 14400 s for two.
								int newWaitingSeconds = waitingSeconds - (MapController.NextRoadblock.hours * 3600 / 3) * requests.Length;
								SaveManager.Instance.User.SetIntProgressPref("RoadblockWaitTime", newWaitingSeconds, false);
								SaveManager.Instance.SaveUser(null, false);

								Messenger.Broadcast<string[]>("FlowersReceived", flowersSenders);
							}

							Messenger.Broadcast<System.Action>("CloseLoading", null);

							Destroy(gameObject);
							Messenger.Broadcast("RefreshMessages");

							foreach (FacebookRequestData request in requests)
								AnalyticsManager.Instance.GameAction("main_map", "viral_received", "Flower", request.fromId, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), SaveManager.Instance.User.FBUserID);
						},
						error =>
						{
							Messenger.Broadcast<System.Action>("CloseLoading", null);
							acceptBtn.interactable = true;
							Debug.LogError("REQUEST ERROR");
						});
				}
				else if (actionType == Facebook.Unity.OGActionType.ASKFOR)
				{
					Messenger.Broadcast("ShowGenericLoading");
					FrozenPeggleFacebookManager.SendRequestedFlowers(requests,
					() =>
					{
						Messenger.Broadcast<System.Action>("CloseLoading", null);

						Destroy(gameObject);
						Messenger.Broadcast("RefreshMessages");

						foreach (FacebookRequestData request in requests)
							AnalyticsManager.Instance.GameAction("main_map", "viral_sent", "Flower", request.fromId, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), SaveManager.Instance.User.FBUserID);
					},
					error =>
					{
						Messenger.Broadcast<System.Action>("CloseLoading", null);
						acceptBtn.interactable = true;
						Debug.LogError("REQUEST ERROR");
					});
				}
				break;
		}
	}
}
