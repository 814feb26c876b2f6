using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Interfaces.Facebook;

/// <summary>
/// FBFriendProxy is a GameUI Element that handle the FB Friend data (avatar and name), and offers the capability
/// to select it. Should be used in combination with the SelectableFriendsList to display the selectable friend/s list
/// </summary>
public class FBFriendProxy : MonoBehaviour
{
    /// <summary>
    /// Which friend rows are selected is read from the toggle, not from the owner's selection list.
    /// </summary>
    public Text NameText;
    public FacebookFriendAvatarImage AvatarImage;
    public Toggle SelectedToggle;

    public bool IsSelected
    {
        get { return SelectedToggle.isOn; }
    }

    private FacebookUser m_friend;
    private FacebookSelectableFriendList m_owner;

    /// <summary>
    /// Set while a select-all pass flips the toggle, so OnSelect skips the click sound once per
    /// row. SelectAll already played one.
    /// </summary>
    private bool fromSelectButton;

	private void Awake()
    {
	    if (NameText == null)
	    {
	        Debug.LogError("[FBFriendProxy] - Awake: Please assign the Text to display the Friend Name");
	    }
        if (AvatarImage == null)
        {
            Debug.LogError("[FBFriendProxy] - Awake: Please assign the Avatar to display the Friend Image");
        }
    }

    /// <summary>
    /// Must run before OnSelect or FilterByName, because both dereference the owner and the friend
    /// set here.
    /// </summary>
    public void SetFriendData(FacebookSelectableFriendList owner, FacebookUser friend)
    {
        m_owner = owner;
        m_friend = friend;

        NameText.text = m_friend.Name;
        AvatarImage.UserData = friend;
    }

    public void Select(bool selectAll = false)
    {
        if (selectAll)
        {
            fromSelectButton = true;
            // Invoke finds the method by its name string, so renaming ResetFromSelectAll leaves
            // the flag stuck and silences all later clicks.
            Invoke("ResetFromSelectAll", 0.5f);
        }


        SelectedToggle.isOn = true;
    }

    public void UnSelect(bool selectAll = false)
    {
        if (selectAll)
        {
            fromSelectButton = true;
            Invoke("ResetFromSelectAll", 0.1f);
        }

        SelectedToggle.isOn = false;
    }

    void ResetFromSelectAll()
    {
        fromSelectButton = false;
    }

    /// <summary>
    /// Forwards the new toggle state to the owner. The owner ignores a repeated add or a remove of
    /// a friend it does not hold.
    /// </summary>
    public void OnSelect(bool select)
    {
        if (!fromSelectButton)
        {
            SoundManager.Instance.PlayClickSound();
        }

        if (select)
        {
            m_owner.AddFriend(m_friend);
        }
        else
        {
            m_owner.DelFriend(m_friend);
        }
    }

    /// <summary>
    /// Case-insensitive substring match that also shows or hides the row. For example, "AN" matches
    /// "Daniel". Null or empty text shows the row and counts as a match.
    /// </summary>
    public bool FilterByName(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            gameObject.SetActive(true);
            return true;
        }

        text = text.ToLower();
        string otherName = m_friend.Name.ToLower();
        var same = otherName.Contains(text);

        gameObject.SetActive(same);

        return same;
    }
}
