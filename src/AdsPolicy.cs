using UnityEngine;

/// <summary>
/// Ad rules of AdsManager. coverUserInteraction records that the player has acted on the game's
/// own views (play on the cover, settings, the referral store).
/// </summary>
public class AdsPolicy : MonoBehaviour
{
	public static bool coverUserInteraction;
}
