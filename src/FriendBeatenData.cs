/// <summary>
/// The player's and the passed friend's one-based ranks and rows after a new best score.
/// </summary>
public class FriendBeatenData
{
	public int PlayerNewPos;
	public int FriendNewPos;
	public LeaderboardElement Player;
	public LeaderboardElement Friend;
}
