using UnityEngine;

/// <summary>
/// Marks the intro tutorial while it waits for the player's tap; IntroSecuence removes it with
/// the hand cursor once the ball is shot.
/// </summary>
public class TutorialTap : MonoBehaviour
{
}
