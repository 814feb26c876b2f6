/*
 * Shows a popup for lives sent by friends. Assigning PendingLives redraws the text and avatar.
 * AcceptLives accepts the requests through the Facebook manager, then adds one life per request
 * and destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PendingLivesMessage : MonoBehaviour {

	public Text PendingLiveText;
	public Transform Avatars;
	public Button acceptBtn;
	FacebookRequestData[] pendingLives;

	public FacebookRequestData[] PendingLives{
		set {
			this.pendingLives = value;
			this.DrawInfo();
		}
	}

	void DrawInfo() {
		Reset();
		if (pendingLives.Length <= 1) {
			var lives = pendingLives[0];
			PendingLiveText.text = string.Format(Localization.Instance.Get("receive_live"), lives.fromName);
			var avatar = Avatars.GetChild(0).gameObject;
			avatar.SetActive(true);
			var img = Avatars.GetChild(0).gameObject.GetComponentInChildren<FacebookFriendAvatarImage>();
			img.SetFriendId(lives.fromId);

		} else {
			// {0} is the first sender, {1} the number of other senders, and {2} a plural "s" when
			// there are two or more others. For example, 3 requests give 2 and "s", and 2 requests
			// give 1 and an empty suffix.
			PendingLiveText.text = string.Format(Localization.Instance.Get("receive_lives"), pendingLives[0].fromName ,pendingLives.Length-1, (pendingLives.Length > 2) ? "s": string.Empty);
		}
	}

	void Reset() {
		for (int i=0; i< Avatars.childCount; i++) {
			Avatars.GetChild(i).gameObject.SetActive(false);
		}
	}

	public void AcceptLives() {
		acceptBtn.interactable = false;
		FrozenPeggleFacebookManager.AcceptReceivedLives(pendingLives, delegate() {
			Singleton<LivesSystem>.Instance.AddLives(pendingLives.Length);
			Destroy(gameObject);
		}, delegate(string error) {
			Debug.LogError("REQUEST ERROR");
			acceptBtn.interactable = true;
		});
	}
}
