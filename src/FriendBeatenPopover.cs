/*
 * Tells the player they have passed a friend. Show copies both positions, the friend's first name,
 * both scores and both avatar ids from the data before opening. Hide(share) then passes the
 * friend's id, the selected level number and the share choice to the manager before closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendBeatenPopover : Popover
{
    public Text playerPos, friendPos, friendName, playerScore, friendScore;
    public FacebookFriendAvatarImage userImage, friendImage;

    private FriendBeatenData _challengeData;

    public void Show(FriendBeatenData challengeData)
    {
        _challengeData = challengeData;

        playerPos.text = _challengeData.PlayerNewPos.ToString();
        friendPos.text = _challengeData.FriendNewPos.ToString();
        friendName.text = _challengeData.Friend.FirstName;
        playerScore.text = _challengeData.Player.Score.ToString();
        friendScore.text = _challengeData.Friend.Score.ToString();
        userImage.SetFriendId(_challengeData.Player.FBUserID);
        friendImage.SetFriendId(_challengeData.Friend.FBUserID);

        base.Show();
    }

    /// <summary>
    /// Reads the data stored by Show(FriendBeatenData), so that method must run first.
    /// </summary>
    public void Hide(bool share)
    {
        FrozenPeggleFacebookManager.ShareFriendBeaten(_challengeData.Friend.FBUserID, Level.Instance.GetSelectedLevelNumber(), share);
        base.Hide();
    }
}
