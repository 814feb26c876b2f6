/*
 * Forwards two calls to the assigned GameWinSequence, logging an error instead when none is
 * assigned.
 */
using UnityEngine;

public class BonusIntroTrigger : MonoBehaviour 
{
	public GameWinSequence winSequence;

	public void LaunchSnowflakes()
	{
		if(winSequence != null)
		{
			winSequence.LaunchSnowflakes();
		}
		else
		{
			Debug.LogError("winSequence is null.");
		}
	}

	public void RestoreTimeScale()
	{
		if(winSequence != null)
		{
			winSequence.RestoreTimeScale();
		}
		else
		{
			Debug.LogError("winSequence is null.");
		}
	}
}
