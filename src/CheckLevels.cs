/*
 * CheckLevels has empty start and finish handlers. Only the error and timeout handlers do
 * anything, and they log the request URL. No handler is attached to a request within this class.
 */
using UnityEngine;
using ElmeNex.Engine;
using ElmeNex.Engine.Network;
using MiniJSON;

public class CheckLevels : MonoBehaviour
{


	void Start () 
    {

	}

    private void OnFinishedRequestConfig(WWWRequest sender)
    {

    }

    private void OnFinishedRequestLevels(WWWRequest sender)
    {

    }

    private void OnErrorRequest(WWWRequest sender)
    {
        Debug.LogError("OnErrorRequest: " + sender.URL);
    }
    private void OnTimeoutRequest(WWWRequest sender)
    {
        Debug.LogError("OnTimeoutRequest: " + sender.URL);
    }
}
