using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the scene UI controllers (map, game, event map). It holds the popovers every scene
/// has, opens the friend request popover, and runs popover actions: the UI sound, then the dark
/// background (true shows it, false lifts it, null leaves it as it is), then the action itself.
/// </summary>
public class UIController : MonoBehaviour
{
	public AlertsLoadingPopover alertsLoadingPopover;
	public CoinsPopover coinsPopover;
	public LivesPopover livesPopover;
	public SettingsPopover settingsPopover;
	public LevelPopover levelPopover;
	public FacebookRequestsPopover facebookRequestsPopover;
	public HowToPlayPopover howToPlayPopover;
	public HowToPlayPopover aboutTheGamePopover;

	/// <summary>
	/// True while the friend request popover is up (FacebookRequestsPopover keeps it).
	/// </summary>
	[NonSerialized]
	public bool showingDailySendLives;

	public static UIController Instance { get; private set; }

	public static void PopoverAction(bool? darkBackground, Action action, UISound sound = UISound.CLICK)
	{
		switch (sound)
		{
			case UISound.CLICK:
			case UISound.ACCEPT:
				SoundManager.Instance.PlayClickSound();
				break;
			case UISound.PLAY_CLICK:
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);
				break;
			case UISound.CANCEL:
			case UISound.BACK:
				SoundManager.Instance.PlayCancelSound();
				break;
		}

		if (darkBackground == true)
			Overlay.Instance.Show();
		else if (darkBackground == false)
			Overlay.Instance.Hide();

		action();
	}

	protected virtual void Awake()
	{
		Instance = this;
	}

	protected virtual void Start()
	{
		Messenger.AddListener("OverlayHidden", OnOverlayHidden);
	}

	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener("OverlayHidden", OnOverlayHidden);
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// Runs each time the dark background is fully lifted.
	/// </summary>
	protected virtual void OnOverlayHidden()
	{
	}

	/// <summary>
	/// Loads the popover prefab from the bundle and places it on the popover canvas. If the bundle
	/// gives nothing, the dark background raised for it is lifted and the callback does not run.
	/// </summary>
	public IEnumerator InstantiatePopoverAsync(AssetBundleInfo assetBundle, string prefabName, Action<Popover> callback)
	{
		GameObject prefab = null;
		yield return ABManager.Instance.LoadAssetAsync<GameObject>(assetBundle, prefabName, asset => prefab = asset);

		if (prefab == null)
			Overlay.Instance.Hide();
		else
			callback(Popover.InstantiatePopover(prefab, "Popovers"));
	}

	public void InviteFriendsButtonClicked()
	{
		ShowFacebookRequests(ActionType.INVITE);
	}

	/// <summary>
	/// Replaces the lives popover with the friend list to ask for lives.
	/// </summary>
	public void AskLivesButtonClicked()
	{
		livesPopover.Hide();
		ShowFacebookRequests(ActionType.ASK_FOR);
	}

	/// <summary>
	/// The dark background stays while a level popover is still up under the list.
	/// </summary>
	public void CloseFacebookRequestsButtonClicked()
	{
		PopoverAction(levelPopover != null && levelPopover.gameObject.activeSelf ? (bool?)null : false, facebookRequestsPopover.Hide, UISound.CANCEL);
	}

	private void ShowFacebookRequests(ActionType actionType)
	{
		PopoverAction(null, () =>
		{
			facebookRequestsPopover.GetComponent<FacebookRequestsList>().SetListConfiguration(actionType, FacebookObject.LIVE);
			facebookRequestsPopover.Show();
		}, UISound.CLICK);
	}
}
