/*
 * Builds a list of friend rows, one prefab instance per friend, from FacebookManager's friends or
 * invitable friends depending on friendsToShow, and tracks which friends are selected. ReloadList
 * destroys the existing rows and rebuilds them; it runs on Start, on a list-type change, when
 * friends' scores arrive and on logout. Each row receives this list through SetFriendData, while
 * AddFriend and DelFriend keep m_selectedFriends. FilterList and SelectAll act on every row, and
 * Update makes the select-all toggle mirror whether every row is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using ElmeNex.Interfaces.Facebook;

public class FacebookSelectableFriendList : MonoBehaviour 
{
	/// <summary>
	/// The numeric values matter because SetListType receives a plain int and casts it to this
	/// enum.
	/// </summary>
	public enum ListType
	{
		ALL_FRIENDS			= 0,
		APP_FRIENDS			= 1,
		INVITABLE_FRIENDS	= 2,
	};

	public ListType friendsToShow;

	public RectTransform FB_FriendsParentPanel;
	public GameObject FB_FriendUI_Prefab;

    public InputField SearchInputField;
    public GameObject NoFriendsText;

	public GameObject FacebookButton;
	public GameObject SelectAllToggle;

	// Internal Reference to the created friends
	protected List<string> m_excludeIds;
	protected List<FBFriendProxy> m_friendList = new List<FBFriendProxy>();
	protected List<FacebookUser> m_selectedFriends = new List<FacebookUser>();

	void Awake()
	{
		if (FB_FriendsParentPanel == null)
		{
			UnityEngine.Debug.LogError("[FacebookSelectableFriendList] - Awake: Please assign the Panel to contains the friends");
		}

		if (FB_FriendUI_Prefab == null)
		{
			UnityEngine.Debug.LogError("[FacebookSelectableFriendList] - Awake: Please assign the User UI Prefab");
		}

		// These static events are removed in OnDestroy, so a destroyed list is not reloaded by
		// them.
		FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent		+= OnUserLoggedIn;
		FrozenPeggleFacebookManager.OnUserLoggedOutEvent				+= OnUserLoggedOut;
	}

	// Use this for initialization
	void Start () 
	{
		ReloadList();
	}

	void CreateList()
	{
		// The row objects themselves were already destroyed by ReloadList before this runs.
		m_friendList.Clear();
		m_selectedFriends.Clear();

        ShowNoFriends( false );

        // The login button appears only outside the web player, when the manager is initialised
        // but nobody is logged in; select-all is hidden in that case.
        if ( !Application.isWebPlayer && FacebookManager.Instance.IsInitialized && !FacebookManager.Instance.IsUserLogged )
		{
            FacebookButton.SetActive( true );
			SelectAllToggle.gameObject.SetActive(false);
		}else
		{
            FacebookButton.SetActive( false );
			SelectAllToggle.gameObject.SetActive(true);
		}

		// ALL_FRIENDS passes both this block and the next, so rows from both lists are appended to
		// the same m_friendList.
		if( friendsToShow == ListType.ALL_FRIENDS ||
			friendsToShow == ListType.APP_FRIENDS )
		{
			if (FacebookManager.Instance.IsUserLogged)
			{
				if (FacebookManager.Instance.UserFriends == null ||
					FacebookManager.Instance.UserFriends.Count == 0)
				{
					// A fetch happens only when the cached list is empty; the rows are then built
					// when the callback fires.
					FacebookManager.Instance.RequestUserFriends(OnHandleFriends);
				}else
				{
					OnHandleFriends(true);
				}
			}else
			{
				// When logged out the handler still runs: it builds rows from whatever list the
				// manager holds, or just updates the empty text if that list is null.
				OnHandleFriends(true);
			}
		}

		if( friendsToShow == ListType.ALL_FRIENDS ||
			friendsToShow == ListType.INVITABLE_FRIENDS )
		{
			if (FacebookManager.Instance.IsUserLogged)
			{
				if (FacebookManager.Instance.UserInvitableFriends == null ||
					FacebookManager.Instance.UserInvitableFriends.Count == 0)
				{
					FacebookManager.Instance.RequestUserInvitableFriends(OnHandleInvitableFriends);
				}else
				{
					OnHandleInvitableFriends(true);
				}
			}else
			{
				OnHandleInvitableFriends(true);
			}
		}
	}

	void Update()
	{
		// For example, 3 rows with 3 selected turns the toggle on, and 0 rows with 0 selected
		// keeps it off.
		SelectAllToggle.SetActive(m_selectedFriends.Count != 0 && m_selectedFriends.Count == m_friendList.Count);
	}
	
	void OnDestroy()
	{
		FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent		-= OnUserLoggedIn;
		FrozenPeggleFacebookManager.OnUserLoggedOutEvent				-= OnUserLoggedOut;
	}

    public void FilterList()
    {
        int count = 0;
        foreach (var item in m_friendList)
        {
            // FilterByName returns whether the row matches; no matches at all forces the
            // no-friends text on.
            if (item.FilterByName(SearchInputField.text))
            {
                count++;
            }
        }

        ShowNoFriends(count == 0);
    }

	public void SelectAll()
	{
		SoundManager.Instance.PlayClickSound();

		// An active toggle means every row is selected, so clicking it deselects all; otherwise it
		// selects all.
		if (SelectAllToggle.activeSelf)
		{
			// DESELECT ALL
			foreach (var item in m_friendList)
			{
				if(item.IsSelected)
				{
					item.UnSelect(true);
				}
			}
			SelectAllToggle.SetActive(false);
		}else
		{
			// SELECT ALL
			foreach (var item in m_friendList)
			{
				if(!item.IsSelected)
				{
					item.Select(true);
				}
			}
			SelectAllToggle.SetActive(true);
		}
	}

	public virtual void AddFriend(FacebookUser friend)
	{
		// The Contains guard keeps each friend in the list only once.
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

	public virtual void SetListType(int newType)
	{
		// Reloads only on a real change, so choosing the current type again keeps the rows and the
		// selection.
		if( newType != (int)friendsToShow )
		{
			friendsToShow = (ListType)newType;
			ReloadList();
		}
	}

	public virtual void ReloadList()
	{
		// Passing true also finds inactive rows, such as rows hidden by a filter. DestroyImmediate
		// removes them before CreateList adds the new rows.
		FBFriendProxy[] friendsArray = gameObject.GetComponentsInChildren<FBFriendProxy>(true);
		foreach (var item in friendsArray)
		{
			if (item != null)
			{
				DestroyImmediate(item.gameObject);
			}
		}

		CreateList();
	}

	protected virtual void ShowNoFriends( bool force = false )
	{
		// The no-friends text is forced on when force is true or the list is null; otherwise it
		// shows only when there are no rows.
		if( force || m_friendList == null )
        {
            if (NoFriendsText != null)
            {
                NoFriendsText.SetActive(true);
            }
        }else
        {
            if (NoFriendsText != null)
            {
                NoFriendsText.SetActive(m_friendList.Count == 0);
            }
        }
	}

	void OnHandleFriends(bool ok )
	{
		// On failure or missing data, update the empty text from the current rows and stop.
		if (!ok || FacebookManager.Instance == null || FacebookManager.Instance.UserFriends == null)
		{
            ShowNoFriends(false);
			return;
		}

		foreach (FacebookUser friend in FacebookManager.Instance.UserFriends)
		{
			if (friend != null)
			{
                if( m_excludeIds == null || !m_excludeIds.Contains(friend.FBUserID ) )
                {
				    CreateFriend(friend);
                }
			}
		}
        ShowNoFriends( false );
    }

	void OnHandleInvitableFriends(bool ok )
	{
		if (!ok || FacebookManager.Instance == null || FacebookManager.Instance.UserInvitableFriends == null)
		{
            ShowNoFriends(false);
			return;
		}

		foreach (FacebookUser friend in FacebookManager.Instance.UserInvitableFriends)
		{
			if (friend != null)
			{
				if( m_excludeIds == null || !m_excludeIds.Contains(friend.FBUserID ) )
				{
					CreateFriend(friend);
				}
			}
		}
		ShowNoFriends( false );
	}
	
	void CreateFriend(FacebookUser friend)
	{
		GameObject friendUI = GameObject.Instantiate(FB_FriendUI_Prefab) as GameObject;
		friendUI.name = string.Format("FB Friend - {0}", friend.Name);
		// Passing false keeps the prefab's local layout values under the panel instead of its
		// world position.
		friendUI.transform.SetParent(FB_FriendsParentPanel, false);
		
		// The prefab is expected to carry FBFriendProxy on its root object.
		FBFriendProxy theFriend	= friendUI.GetComponent<FBFriendProxy>();
		theFriend.SetFriendData(this, friend);
		m_friendList.Add(theFriend);
	}

	void OnUserLoggedIn()
	{
		ReloadList();
	}

	void OnUserLoggedOut(bool loggedOut)
	{
		// A reload happens only when the logout actually took place.
		if( loggedOut )
		{
			ReloadList();
		}
	}

}
