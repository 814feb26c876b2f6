using UnityEngine;
/// <summary>
/// Forwards TakeOff calls on this component to UrbanAirshipManager.TakeOff.
/// </summary>
public class LoadUAirship : MonoBehaviour 
{
	public void TakeOff()
	{
        UrbanAirshipManager.TakeOff();
	}
}
