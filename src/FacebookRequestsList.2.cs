/*
 * Runs a friend-picker popup on top of a selectable friend list, set up for one of three actions:
 * send lives or flowers, ask for them, or invite friends. SetListConfiguration stores the action
 * and object type, picks localized texts, shows the matching buttons and tabs, then resets the
 * list through SetListType. Each change to the selection updates the action buttons and the
 * disable mask. SendRequest sends to the matching method. Each method returns early when nothing
 * is selected; otherwise it sends to the selected friends with a callback that closes loading and
 * hides the Popover on this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElmeNex;

public class FacebookRequestsList : FacebookSelectableFriendList
{
	public ActionType actionType;
	public FacebookObject objectType;
	
	public Button livesFlowersButton;
	public Button inviteButton;
	
	public GameObject disableMask;
	public GameObject allFriendsButton;
	public GameObject appFriendsButton;
	public GameObject tabHider;
	
	public Text title;
	public Text buttonText;

	public GameObject livesIcon;
	public GameObject flowersIcon;

	/// <summary>
	/// Cleared only for the SetListType call made by SetListConfiguration, so that tab reset makes
	/// no click; SetListType sets it back to true on every call.
	/// </summary>
	private bool playSoundOnSetType = true;
	
	public ScrollRect scrollRect;
	
	public bool HasFriendsSelected { get { return m_selectedFriends.Count > 0; } }
	
	/// <summary>
	/// Each call reverses the previous one, so calls must come in pairs to restore scrolling; does
	/// nothing when no ScrollRect is assigned.
	/// </summary>
	public void FlipScrollState()
	{
		if (scrollRect != null)
		{
			scrollRect.enabled = !scrollRect.enabled;
		}
	}

	/// <summary>
	/// Call this before SendRequest, since SendRequest acts on the stored actionType and
	/// objectType; excludeIds goes into the base class field m_excludeIds.
	/// </summary>
	public void SetListConfiguration(ActionType _actionType, FacebookObject _objectType, List<string> excludeIds = null)
	{
		// Silences the click that the SetListType call at the end would otherwise play.
		playSoundOnSetType = false;

		actionType = _actionType;
		objectType = _objectType;

		m_excludeIds = excludeIds;
		
		switch (actionType)
		{
		case ActionType.SEND:
			// Title and button use the same key; any object type other than LIVE takes the flowers
			// key.
			title.text = Singleton<Localization>.Instance.Get(objectType == FacebookObject.LIVE ? "send_lives" : "send_flowers");
			buttonText.text = Singleton<Localization>.Instance.Get(objectType == FacebookObject.LIVE ? "send_lives" : "send_flowers");
			inviteButton.gameObject.SetActive(false);
			livesFlowersButton.gameObject.SetActive(true);
			livesIcon.SetActive(objectType == FacebookObject.LIVE);
			flowersIcon.SetActive(objectType == FacebookObject.FLOWER);
			
			appFriendsButton.SetActive(true);
			tabHider.SetActive(false);
			break;
		case ActionType.ASK_FOR:
			title.text = Singleton<Localization>.Instance.Get(objectType == FacebookObject.LIVE ? "ask_for_lives" : "ask_for_flowers");
			buttonText.text = Singleton<Localization>.Instance.Get(objectType == FacebookObject.LIVE ? "ask_for_lives" : "ask_for_flowers");
			inviteButton.gameObject.SetActive(false);
			livesFlowersButton.gameObject.SetActive(true);
			livesIcon.SetActive(objectType == FacebookObject.LIVE);
			flowersIcon.SetActive(objectType == FacebookObject.FLOWER);
			
			appFriendsButton.SetActive(true);
			tabHider.SetActive(false);
			break;
		case ActionType.INVITE:
			title.text = Singleton<Localization>.Instance.Get("invite_friends");
			buttonText.text = Singleton<Localization>.Instance.Get("invite_friends");
			inviteButton.gameObject.SetActive(true);
			livesFlowersButton.gameObject.SetActive(false);
			
			// Inviting hides the app-friends tab and shows the tab hider, leaving only the
			// invitable list.
			appFriendsButton.SetActive(false);
			tabHider.SetActive(true);
			break;
		}

		// Every configuration starts on the all-friends tab; for INVITE the override below turns
		// this into INVITABLE_FRIENDS.
		SetListType((int)ListType.ALL_FRIENDS);
	}

	public void SendRequest()
	{
		// Clears the level popover's overlay flag before acting, then plays the click.
		LevelPopover.popUpOverlayed = false;
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick);
		
		switch (actionType)
		{
		case ActionType.SEND:
			SendObjects(objectType);
			break;
		case ActionType.ASK_FOR:
			AskForObjects(objectType);
			break;
		case ActionType.INVITE:
			InviteFriends();
			break;
		}
	}

	public void AskForObjects(FacebookObject _objectType)
	{
		Debug.LogWarning(string.Format("The number of selected friend is {0}", m_selectedFriends.Count));
		
		if (m_selectedFriends.Count == 0)
		{
			Debug.LogError("[LivesRequestsList] - SendLive: You can't without selecting anyone!");
			return;
		}
		
		// The invite goes to the same selection without a callback; closing the popup is left to
		// the AskForLives or AskForFlowers callback.
		FrozenPeggleFacebookManager.SendGameInvite(m_selectedFriends, null);
		
		switch (_objectType)
		{
		case FacebookObject.LIVE:
			System.Action askForLivesCallback = () => {
				Messenger.Broadcast<System.Action>("CloseLoading", null);
				
				// Checks that this object still exists when the request finishes before looking up
				// its Popover.
				if (gameObject != null)
				{
					Popover popover = gameObject.GetComponent<Popover>();
					if (popover != null)
					{
						popover.Hide();
						SoundManager.Instance.PlayClickSound();
					}
				}
			};
			
			// Shows the loading indicator only if the alerts loading popover is not already up;
			// the callback's CloseLoading broadcast removes it.
			if (!UIController.Instance.alertsLoadingPopover.IsShowed)
			{
				Messenger.Broadcast("ShowGenericLoading");
			}
			
			FrozenPeggleFacebookManager.AskForLives(m_selectedFriends, askForLivesCallback);
			break;
		// Any object type other than LIVE is asked for as flowers.
		default:
			System.Action askForFlowersCallback = () => {
				Messenger.Broadcast<System.Action>("CloseLoading", null);
				
				if (gameObject != null)
				{
					Popover popover = gameObject.GetComponent<Popover>();
					if (popover != null)
					{
						popover.Hide();
						SoundManager.Instance.PlayClickSound();
					}
				}
				
				// After a flowers request the player goes back to the roadblock popover when stuck
				// at one; otherwise the overlay is hidden.
				if (MapController.IsUserInRoadblock)
				{
					MapUIController.Instance.roadblockPopover.Show();
				}
				else
				{
					ElmeNex.Core.PersistentSingleton<Overlay>.Instance.Hide();
				}
			};
			
			if (!UIController.Instance.alertsLoadingPopover.IsShowed)
			{
				Messenger.Broadcast("ShowGenericLoading");
			}
			
			FrozenPeggleFacebookManager.AskForFlowers(m_selectedFriends, askForFlowersCallback);
			break;
		}
	}

	public void SendObjects(FacebookObject _objectType)
	{
		Debug.LogWarning(string.Format("The number of selected friend is {0}", m_selectedFriends.Count));
		
		if (m_selectedFriends.Count == 0)
		{
			Debug.LogError("[LivesRequestsList] - SendLive: You can't without selecting anyone!");
			return;
		}
		
		FrozenPeggleFacebookManager.SendGameInvite(m_selectedFriends, null);
		
		System.Action sendCallback = () => {
			Messenger.Broadcast<System.Action>("CloseLoading", null);
			
			Popover popover = gameObject.GetComponent<Popover>();
			if ((bool)popover)
			{
				popover.Hide();
				SoundManager.Instance.PlayClickSound();
			}
		};
		
		if (!UIController.Instance.alertsLoadingPopover.IsShowed)
		{
			Messenger.Broadcast("ShowGenericLoading");
		}
		
		// Any object type other than LIVE is sent as flowers.
		if (_objectType == FacebookObject.LIVE)
		{
			FrozenPeggleFacebookManager.SendLives(m_selectedFriends, sendCallback);
		}
		else
		{
			FrozenPeggleFacebookManager.SendFlowers(m_selectedFriends, sendCallback);
		}
	}
	
	public void InviteFriends()
	{
		Debug.LogWarning(string.Format("The number of selected friend is {0}", m_selectedFriends.Count));
		
		if (m_selectedFriends.Count == 0)
		{
			Debug.LogError("[LivesRequestsList] - SendLive: You can't without selecting anyone!");
			return;
		}
		
		// No loading indicator is shown for invites, yet the callback still broadcasts
		// CloseLoading.
		FrozenPeggleFacebookManager.SendGameInvite(m_selectedFriends, () => {
			Messenger.Broadcast<System.Action>("CloseLoading", null);
			
			Popover popover = gameObject.GetComponent<Popover>();
			if ((bool)popover)
			{
				popover.Hide();
				SoundManager.Instance.PlayClickSound();
			}
		});
	}

	public override void AddFriend(FacebookUser friend)
	{
		base.AddFriend(friend);
		
		// Both buttons are updated whichever one is visible; they become usable once at least one
		// friend is selected, and the mask covers them when none are.
		livesFlowersButton.interactable = HasFriendsSelected;
		inviteButton.interactable = HasFriendsSelected;
		
		disableMask.SetActive(!HasFriendsSelected);
	}

	public override void DelFriend(FacebookUser friend)
	{
		base.DelFriend(friend);
		
		livesFlowersButton.interactable = HasFriendsSelected;
		inviteButton.interactable = HasFriendsSelected;
		
		disableMask.SetActive(!HasFriendsSelected);
	}

	public override void SetListType(int newType)
	{
		// Invites never list all friends: a request for ALL_FRIENDS becomes INVITABLE_FRIENDS.
		if (newType ==(int)ListType.ALL_FRIENDS && actionType == ActionType.INVITE)
		{
			newType = (int)ListType.INVITABLE_FRIENDS;
		}
		
		// Sound and tab visuals change only on an actual switch. Example: ALL_FRIENDS asked while
		// inviting becomes INVITABLE_FRIENDS; if friendsToShow is already that, nothing here runs,
		// but the base call still does.
		if (newType != (int)friendsToShow)
		{
			if(playSoundOnSetType)
			{
				SoundManager.Instance.PlayClickSound();
			}
			
			if(newType == (int)ListType.ALL_FRIENDS || newType == (int)ListType.INVITABLE_FRIENDS)
			{
				// On each tab button, child 0 active marks the current tab and child 1 active
				// marks the other one.
				allFriendsButton.transform.GetChild(0).gameObject.SetActive(true);
				allFriendsButton.transform.GetChild(1).gameObject.SetActive(false);
				appFriendsButton.transform.GetChild(0).gameObject.SetActive(false);
				appFriendsButton.transform.GetChild(1).gameObject.SetActive(true);
			}
			else if(newType == (int)ListType.APP_FRIENDS)
			{
				allFriendsButton.transform.GetChild(0).gameObject.SetActive(false);
				allFriendsButton.transform.GetChild(1).gameObject.SetActive(true);
				appFriendsButton.transform.GetChild(0).gameObject.SetActive(true);
				appFriendsButton.transform.GetChild(1).gameObject.SetActive(false);
			}
		}
		
		// The base class gets the list type even when it has not changed.
		base.SetListType(newType);
		playSoundOnSetType = true;
	}
}
