/*
 * Drives a friend-picker popup that asks for lives or flowers, sends them, or invites friends, all
 * aimed at whichever friends are selected in the inherited list. SetListConfiguration must run
 * first. It stores the action and object type, swaps the title, button text, icons and tabs, and
 * picks the starting friend tab. Selection changes come back through AddFriend and DelFriend,
 * which keep the action button and its mask in step with whether anyone is selected. SendRequest
 * then routes to one of three senders. Each sends a game invite to every selected friend and hides
 * this popover from a manager callback.
 */
using System;
using System.Collections.Generic;
using LitJson;
using ElmeNex;
using ElmeNex.Core;
using Soomla;
using Soomla.Store;

using UnityEngine;
using UnityEngine.UI;
public class FacebookRequestsList : FacebookSelectableFriendList
{
    // Non Get-Set variables related with LivesRequestsList.
    public ActionType actionType;
    /// <summary>
    /// Together with actionType above, this field is set by SetListConfiguration and read by
    /// SendRequest. actionType chooses between send, ask and invite. objectType chooses lives or
    /// flowers: LIVE means lives and any other value means flowers.
    /// </summary>
    public FacebookObject objectType;

    public Button livesFlowersButton;
    public Button inviteButton;
    public GameObject disableMask;
    public GameObject allFriendsButton;
    public GameObject appFriendsButton;
    public GameObject tabHider;
    public Text title;
    public Text buttonText;
    public GameObject livesIcon, flowersIcon;
    public ScrollRect scrollRect;

    /// <summary>
    /// This flag is false only while SetListConfiguration runs, so its own SetListType call
    /// switches tabs without a click sound. SetListType sets it back to true when it finishes.
    /// </summary>
    private bool playSoundOnSetType = true;

    /* Set the type of list to show requests/invitations:
     * 
     *  - Send/Ask lives/flowers: show this app's friends.
     *  - Invite: show no-app friends, and changes "Lives/Flowers" button by "Invite".
     */
    public void SetListConfiguration(ActionType _actionType, FacebookObject _objectType, List<string> excludeIds = null)
    {
        playSoundOnSetType = false;
        actionType = _actionType;
        objectType = _objectType;
        // The value is stored for the base list; this class never reads it.
        m_excludeIds = excludeIds;

        // Different configuration by popup type.
        switch (actionType)
        {
            // Sending and asking differ only in their localization keys. Both show the icon
            // matching objectType, show the app-friends tab and hide tabHider.
            case ActionType.SEND:
                title.text = Singleton<Localization>.Instance.Get((objectType == FacebookObject.LIVE) ? "send_lives" : "send_flowers");
                buttonText.text = Singleton<Localization>.Instance.Get((objectType == FacebookObject.LIVE) ? "send_lives" : "send_flowers");
                inviteButton.gameObject.SetActive(false);
                livesFlowersButton.gameObject.SetActive(true);
                livesIcon.SetActive(objectType == FacebookObject.LIVE);
                flowersIcon.SetActive(objectType == FacebookObject.FLOWER);
                appFriendsButton.SetActive(true);
                tabHider.SetActive(false);
                break;
            case ActionType.ASK_FOR:
                title.text = Singleton<Localization>.Instance.Get((objectType == FacebookObject.LIVE) ? "ask_for_lives" : "ask_for_flowers");
                buttonText.text = Singleton<Localization>.Instance.Get((objectType == FacebookObject.LIVE) ? "ask_for_lives" : "ask_for_flowers");
                inviteButton.gameObject.SetActive(false);
                livesFlowersButton.gameObject.SetActive(true);
                livesIcon.SetActive(objectType == FacebookObject.LIVE);
                flowersIcon.SetActive(objectType == FacebookObject.FLOWER);
                appFriendsButton.SetActive(true);
                tabHider.SetActive(false);
                break;
            // Inviting hides the lives/flowers button and the app-friends tab and shows tabHider,
            // leaving only the non-app list that SetListType opens.
            case ActionType.INVITE:
                title.text = Singleton<Localization>.Instance.Get("invite_friends");
                buttonText.text = Singleton<Localization>.Instance.Get("invite_friends");
                inviteButton.gameObject.SetActive(true);
                livesFlowersButton.gameObject.SetActive(false);
                appFriendsButton.SetActive(false);
                tabHider.SetActive(true);
                break;
        }

        // SetListType turns NONE into NO_APP when inviting. For sending and asking, NONE
        // highlights the all-friends tab.
        SetListType((int)FriendsToShow.NONE);
    }

    // Send/Invite button clicked.
    public void SendRequest()
    {
        // This flag is cleared before dispatching, whatever the action. It is cleared even when
        // nothing is selected and the chosen sender returns early.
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

    // Getters.
    public bool HasFriendsSelected
    {
        // Reads the selection kept by the base list. AddFriend and DelFriend use this value to
        // enable or disable the buttons.
        get { return m_selectedFriends.Count > 0; }
    }
    #region Invitations methods.

    // Send a msg for each selected friend with its selected object type.
    public void AskForObjects(FacebookObject _objectType)
    {
        Debug.LogWarning(String.Format("The number of selected friend is {0}", m_selectedFriends.Count));

        // With an empty selection nothing is sent, no loading popup appears and the popover stays
        // open.
        if (m_selectedFriends.Count == 0)
        {
            Debug.LogError("[LivesRequestsList] - SendLive: You can't without selecting anyone!");
            return;
        }

        // Invite friend to game.
        FrozenPeggleFacebookManager.SendGameInvite(m_selectedFriends, null);

        // A game invite has already gone to every selected friend. The ask is a second request,
        // and its callback closes the loading popup and hides this popover.
        if (_objectType == FacebookObject.LIVE)
        {
            // Popover hiding delegate.
            Action Callback = delegate()
            {
                Messenger.Broadcast<Action>("CloseLoading", null);
                // The callback checks gameObject before looking up a Popover on it. It plays the
                // click only when a Popover was found and hidden.
                if (gameObject != null)
                {
                    var parentPopover = gameObject.GetComponent<Popover>();
                    if (parentPopover != null)
                    {
                        parentPopover.Hide();
                        SoundManager.Instance.PlayClickSound();
                    }
                }
            };
            // Generic loading is broadcast only when the loading popover is not already showing,
            // so it is never requested twice.
            if (!UIController.Instance.alertsLoadingPopover.IsShowed)
            {
                Messenger.Broadcast("ShowGenericLoading");
            }
            FrozenPeggleFacebookManager.AskForLives(m_selectedFriends, Callback);
        }
        else
        {
            Action CallbackFlower = delegate ()
            {
                Messenger.Broadcast<Action>("CloseLoading", null);
                if (gameObject != null)
                {
                    var parentPopover = gameObject.GetComponent<Popover>();
                    if (parentPopover != null)
                    {
                        parentPopover.Hide();
                        SoundManager.Instance.PlayClickSound();
                    }
                }
                // After asking for flowers, a player still at a roadblock gets the roadblock
                // popover shown again. Otherwise the shared Overlay is hidden.
                if (MapController.IsUserInRoadblock)
                {
                    MapUIController.Instance.roadblockPopover.Show();
                }
                else
                {
                    PersistentSingleton<Overlay>.Instance.Hide();
                }
            };
            if (!UIController.Instance.alertsLoadingPopover.IsShowed)
            {
                Messenger.Broadcast("ShowGenericLoading");
            }
            FrozenPeggleFacebookManager.AskForFlowers(m_selectedFriends, CallbackFlower);
        }
    }

    // Send a msg for each selected friend with its selected object type.
    public void SendObjects(FacebookObject _objectType)
    {
        Debug.LogWarning(String.Format("The number of selected friend is {0}", m_selectedFriends.Count));

        // The same empty-selection guard as the ask path applies here.
        if (m_selectedFriends.Count == 0)
        {
            Debug.LogError("[LivesRequestsList] - SendLive: You can't without selecting anyone!");
            return;
        }

        // Invite friend to game.
        FrozenPeggleFacebookManager.SendGameInvite(m_selectedFriends, null);

        // Callback.
        Action Callback = delegate()
        {
            // One callback serves both lives and flowers. It closes the loading popup, then hides
            // the parent Popover if this object has one.
            Messenger.Broadcast<Action>("CloseLoading", null);
            // Popover hiding delegate.
            var parentPopover = gameObject.GetComponent<Popover>();
            // Unity's implicit bool conversion is false both for a missing component and for a
            // destroyed one.
            if (parentPopover)
            {
                parentPopover.Hide();
                SoundManager.Instance.PlayClickSound();
            }
        };

        if (!UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            Messenger.Broadcast("ShowGenericLoading");
        }
        // Loading is already requested above for both kinds. LIVE sends lives; any other
        // objectType sends flowers.
        if (_objectType == FacebookObject.LIVE)
        {
            FrozenPeggleFacebookManager.SendLives(m_selectedFriends, Callback);
        }
        else
        {
            FrozenPeggleFacebookManager.SendFlowers(m_selectedFriends, Callback);
        }
    }

    // Invite friend to app.
    public void InviteFriends()
    {
        Debug.LogWarning(String.Format("The number of selected friend is {0}", m_selectedFriends.Count));

        // Inviting makes only the game-invite call and gives it the hide callback instead of null.
        // No loading popup is requested here, though the callback still broadcasts CloseLoading.
        if (m_selectedFriends.Count == 0)
        {
            Debug.LogError("[LivesRequestsList] - SendLive: You can't without selecting anyone!");
            return;
        }
        // Invite friend to app and game.
        FrozenPeggleFacebookManager.SendGameInvite(m_selectedFriends, delegate ()
        {
            Messenger.Broadcast<Action>("CloseLoading", null);
            // Popover hiding delegate.
            var parentPopover = gameObject.GetComponent<Popover>();
            if (parentPopover)
            {
                parentPopover.Hide();
                SoundManager.Instance.PlayClickSound();
            }
        });
    }
    #endregion

    // Process the selection of friends.
    public override void AddFriend(FacebookUser friend)
    {
        // base.AddFriend runs first so that HasFriendsSelected counts the new friend. Both buttons
        // are interactable, and the mask is hidden, exactly when at least one friend is selected.
        base.AddFriend(friend);
        livesFlowersButton.interactable = HasFriendsSelected;
        inviteButton.interactable = HasFriendsSelected;
        disableMask.SetActive(!HasFriendsSelected);
    }
    public override void DelFriend(FacebookUser friend)
    {
        // The same refresh runs after a removal, so deselecting the last friend disables both
        // buttons and shows disableMask.
        base.DelFriend(friend);
        livesFlowersButton.interactable = HasFriendsSelected;
        inviteButton.interactable = HasFriendsSelected;
        disableMask.SetActive(!HasFriendsSelected);
    }
    public override void SetListType(int newType)
    {
        // Overriding because INVITE is not used and in another tab.
        if (((FriendsToShow)newType == FriendsToShow.NONE) && (actionType == ActionType.INVITE))
            newType = (int)FriendsToShow.NO_APP;

        // The click sound and tab visuals change only when the type differs from the current
        // friendsToShow. base.SetListType below runs either way.
        if ((FriendsToShow)newType != friendsToShow)
        {
            if (playSoundOnSetType)
            {
                SoundManager.Instance.PlayClickSound();
            }

            // Each tab button has two children that are toggled in opposite ways. NONE and NO_APP
            // activate child 0 of allFriendsButton and child 1 of appFriendsButton; APP does the
            // reverse.
            if ((FriendsToShow)newType == FriendsToShow.NONE || (FriendsToShow)newType == FriendsToShow.NO_APP)
            {
                allFriendsButton.transform.GetChild(0).gameObject.SetActive(true);
                allFriendsButton.transform.GetChild(1).gameObject.SetActive(false);
                appFriendsButton.transform.GetChild(0).gameObject.SetActive(false);
                appFriendsButton.transform.GetChild(1).gameObject.SetActive(true);
            }
            else if ((FriendsToShow)newType == FriendsToShow.APP)
            {
                allFriendsButton.transform.GetChild(0).gameObject.SetActive(false);
                allFriendsButton.transform.GetChild(1).gameObject.SetActive(true);
                appFriendsButton.transform.GetChild(0).gameObject.SetActive(true);
                appFriendsButton.transform.GetChild(1).gameObject.SetActive(false);
            }
        }
        base.SetListType(newType);
        // Re-enabled after every call, which closes the silent window opened by
        // SetListConfiguration.
        playSoundOnSetType = true;
    }

#region Scroll disabler.
    /// <summary>
    /// Each call inverts scrollRect.enabled, so calls must come in pairs to restore the original
    /// state. Without a scrollRect the call does nothing.
    /// </summary>
    public void FlipScrollState()
    {
        if (scrollRect != null)
            scrollRect.enabled = !scrollRect.enabled;
    }

#endregion
}
