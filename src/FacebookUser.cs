using UnityEngine;

/// <summary>
/// A signed-in player or one of their friends as the sign-in service describes them. MobileUser
/// builds the saved player on it.
/// </summary>
public class FacebookUser
{
	public string FBUserID { get; set; }
	public string Name { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public int Score { get; set; }
	public Texture2D Avatar { get; set; }
	public Currency LocalCurrency { get; set; }
	public float ExchangeRate { get; set; }
	public bool IsAppFriend { get; set; }

	/// <summary>
	/// Takes the other user's profile data (names, avatar, currency), never the id, so a merged
	/// user keeps its own account.
	/// </summary>
	public void GetFBDataFromUser(FacebookUser otherUser)
	{
		Name = otherUser.Name;
		FirstName = otherUser.FirstName;
		LastName = otherUser.LastName;
		Avatar = otherUser.Avatar;
		LocalCurrency = otherUser.LocalCurrency;
		ExchangeRate = otherUser.ExchangeRate;
	}
}
