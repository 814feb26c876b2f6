using UnityEngine;

public class MuteSwitchButton : MonoBehaviour 
{
	public static void InitMuteSwitchButton()
	{
	}

	/// <summary>
	/// Always false, so callers never treat the mute button as active.
	/// </summary>
	public static bool MuteButtonIsActive()
	{
		return false;
	}
}
