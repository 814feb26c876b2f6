// Stand-in for the Urban Airship push plugin: take-off is written with Debug.Log; no push arrives.
using UnityEngine;

public static class UrbanAirshipManager
{
	public static void TakeOff()
	{
		Debug.Log("[UrbanAirship] takeOff");
	}
}
