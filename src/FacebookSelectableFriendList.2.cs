using System;
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Interfaces.Facebook;
using System.Collections.Generic;

/// <summary>
/// FacebookSelectableFriendList: This class contains a list of the Facebook Friends
/// </summary>
public class FacebookSelectableFriendList : MonoBehaviour
{
    /// <summary>
    /// These numbers are the ints SetListType receives, so they must not be renumbered.
    /// </summary>
    public enum ListType
    {
        ALL_FRIENDS = 0,
        APP_FRIENDS = 1,
        INVITABLE_FRIENDS = 2// - to get the inventable ones, which typically are the ones that don't have the app on their FB yet
    };

    public ListType friendsToShow;

    public RectTransform FB_FriendsParentPanel;
    public GameObject FB_FriendUI_Prefab;

    public InputField SearchInputField;
    public GameObject NoFriendsText;

    public GameObject FacebookButton;
    public GameObject SelectAllToggle;

    /// <summary>
    /// Null means no friend is excluded.
    /// </summary>
    protected List<string> m_excludeIds;
    protected List<FBFriendProxy> m_friendList = new List<FBFriendProxy>();
    protected List<FacebookUser> m_selectedFriends = new List<FacebookUser>();

    private void Awake()
    {
        if (FB_FriendsParentPanel == null)
        {
            Debug.LogError("[FacebookSelectableFriendList] - Awake: Please assign the Panel to contains the friends");
        }
        if (FB_FriendUI_Prefab == null)
        {
            Debug.LogError("[FacebookSelectableFriendList] - Awake: Please assign the User UI Prefab");
        }

        // Receiving friend scores is treated as a login. Either event rebuilds the list. Both are
        // removed in OnDestroy.
        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent += OnUserLoggedIn;
        FrozenPeggleFacebookManager.OnUserLoggedOutEvent += OnUserLoggedOut;
    }

    private void Start()
    {
        ReloadList();
    }

    void CreateList()
    {
        // Only the tracking lists are cleared here. The row objects themselves are destroyed by
        // ReloadList before this runs.
        m_friendList.Clear();
        m_selectedFriends.Clear();
        ShowNoFriends();

        // The Facebook button appears only when the SDK is initialised, the player is logged out
        // and this is not the web player.
        if(!Application.isWebPlayer && ElmeNex.Interfaces.Facebook.FacebookManager.Instance.IsInitialized  && !ElmeNex.Interfaces.Facebook.FacebookManager.Instance.IsUserLogged)
        {
            FacebookButton.SetActive(true);
            SelectAllToggle.gameObject.SetActive(false);
        }
        else
        {
            FacebookButton.SetActive(false);
            SelectAllToggle.gameObject.SetActive(true);
        }

        if (friendsToShow == ListType.ALL_FRIENDS || friendsToShow == ListType.APP_FRIENDS)
        {
            // Friends are requested only when logged in with an empty or missing cache. Otherwise
            // rows are built from the cache, and a null cache shows the no-friends text.
            if (FacebookManager.Instance.IsUserLogged && (FacebookManager.Instance.UserFriends == null || FacebookManager.Instance.UserFriends.Count == 0))
            {
                FacebookManager.Instance.RequestUserFriends(this.OnHandleFriends);
            }
            else
            {
                OnHandleFriends(true);
            }
        }

        // ALL_FRIENDS runs both branches, so its rows are app friends followed by invitable
        // friends.
        if (friendsToShow == ListType.ALL_FRIENDS || friendsToShow == ListType.INVITABLE_FRIENDS)
        {
            if (FacebookManager.Instance.IsUserLogged && (FacebookManager.Instance.UserInvitableFriends == null || FacebookManager.Instance.UserInvitableFriends.Count == 0))
            {
                //this list has the users that don't have the app
                FacebookManager.Instance.RequestUserInvitableFriends(this.OnHandleInvitableFriends);
            }
            else
            {
                OnHandleInvitableFriends(true);
            }
        }
    }

    void Update()
    {
        // The select-all mark shows only when every row, including rows hidden by the filter, is
        // selected and there is at least one row. For example, 3 of 3 shows it, while 0 of 0 hides
        // it.
        SelectAllToggle.SetActive(m_selectedFriends.Count != 0 && m_selectedFriends.Count == m_friendList.Count);
    }

    private void OnDestroy()
    {
        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent -= OnUserLoggedIn;
        FrozenPeggleFacebookManager.OnUserLoggedOutEvent -= OnUserLoggedOut;
    }


    /// <summary>
    /// If nothing matches, the no-friends text shows even though the rows still exist.
    /// </summary>
    public void FilterList()
    {
        int foundCount = 0;

        foreach (FBFriendProxy proxy in m_friendList)
        {
            if (proxy.FilterByName(SearchInputField.text))
            {
                foundCount++;
            }
        }

        ShowNoFriends(foundCount == 0);
    }

    /// <summary>
    /// Whether the toggle is active decides the direction: active clears every row, inactive
    /// selects every row. Rows hidden by the filter are included.
    /// </summary>
    public void SelectAll()
    {
        SoundManager.Instance.PlayClickSound();

        if(SelectAllToggle.activeSelf)
        {
            foreach(var item in m_friendList)
            {
                if(item.IsSelected)
                {
                    item.UnSelect(true);
                }
            }

            SelectAllToggle.SetActive(false);
        }
        else
        {
            foreach (var item in m_friendList)
            {
                if (!item.IsSelected)
                {
                    item.Select(true);
                }
            }

            SelectAllToggle.SetActive(true);
        }
    }

    /// <summary>
    /// Keeps the selection free of duplicates by FacebookUser equality.
    /// </summary>
    public virtual void AddFriend(FacebookUser friend)
    {
        if (m_selectedFriends.Contains(friend))
        {
            return;
        }
  
        m_selectedFriends.Add(friend);
    }

    public virtual void DelFriend(FacebookUser friend)
    {
        if (!m_selectedFriends.Contains(friend))
        {
            return;
        }

        m_selectedFriends.Remove(friend);
    }

    /// <summary>
    /// Takes an int so UI events can call it. Choosing the current type does nothing and does not
    /// reload.
    /// </summary>
    public virtual void SetListType(int newType)
    {
        if (newType != (int) friendsToShow)
        {
            friendsToShow = (ListType)newType;
            ReloadList();
        }
    }

    public virtual void ReloadList()
    {
        // Passing true includes inactive rows, so rows hidden by the filter are removed too.
        // DestroyImmediate clears them before CreateList adds new rows in the same frame.
        FBFriendProxy[] proxies = gameObject.GetComponentsInChildren<FBFriendProxy>(true);
        foreach (FBFriendProxy proxy in proxies)
        {
            if (proxy != null)
            {
                GameObject.DestroyImmediate(proxy.gameObject);
            }
        }

        CreateList();
    }

    /// <summary>
    /// When force is false, the text shows only when there are no rows at all.
    /// </summary>
    protected virtual void ShowNoFriends(bool force = false)
    {
        if (force || m_friendList == null)
        {
            if (NoFriendsText != null)
            {
                NoFriendsText.SetActive(true);
            }
        }
        else if (NoFriendsText != null)
        {
            NoFriendsText.SetActive(m_friendList.Count == 0);
        }
    }

    /// <summary>
    /// Called either by the friends request or directly with cached data. A failure or missing
    /// cache just refreshes the no-friends text.
    /// </summary>
    private void OnHandleFriends(bool ok)
    {
        if (!ok || FacebookManager.Instance == null || FacebookManager.Instance.UserFriends == null)
        {
            ShowNoFriends();
            return;
        }

        foreach (FacebookUser friend in FacebookManager.Instance.UserFriends)
        {
            if (friend != null)
            {
                if (m_excludeIds == null || !m_excludeIds.Contains(friend.FBUserID))
                {
                    CreateFriend(friend);
                }
            }
        }

        ShowNoFriends();
    }

    private void OnHandleInvitableFriends(bool ok)
    {
        if (!ok || FacebookManager.Instance == null || FacebookManager.Instance.UserInvitableFriends == null)
        {
            ShowNoFriends();
            return;
        }

        foreach (FacebookUser friend in FacebookManager.Instance.UserInvitableFriends)
        {
            if (friend != null)
            {
                if (m_excludeIds == null || !m_excludeIds.Contains(friend.FBUserID))
                {
                    CreateFriend(friend);
                }
            }
        }

        ShowNoFriends();
    }

    void CreateFriend(FacebookUser friend)
    {
        var friendUI = Instantiate(FB_FriendUI_Prefab);
        friendUI.name = string.Format("FB Friend - {0}", friend.Name);

        // Passing false keeps the prefab's local layout under the panel. The prefab must carry an
        // FBFriendProxy.
        friendUI.transform.SetParent(FB_FriendsParentPanel, false);
        var proxy = friendUI.GetComponent<FBFriendProxy>();
        proxy.SetFriendData(this, friend);
        m_friendList.Add(proxy);
    }

    private void OnUserLoggedIn()
    {
        ReloadList();
    }

    private void OnUserLoggedOut(bool loggedOut)
    {
        if (loggedOut)
        {
            ReloadList();
        }
    }
}
