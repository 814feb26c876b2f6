using UnityEngine;

/// <summary>
/// One row of a level's friends ranking.
/// </summary>
public class LeaderboardElement
{
	public string FBUserID;
	public string FirstName;
	public int Score { get; set; }
	public Texture2D Avatar;
}
