/*
 * Starts Urban Airship through a public method that calls UrbanAirshipManager.TakeOff.
 */
using UnityEngine;

public class LoadUAirship : MonoBehaviour
{
	public void TakeOff ()
	{
		UrbanAirshipManager.TakeOff();
	}
}
