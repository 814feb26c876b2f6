using UnityEngine;
using ElmeNex.Engine.Network;
using UnityEngine.UI;

public class CustomFacebookCanvas : MonoBehaviour
{
	bool customizeCanvas = false;

	// Use this for initialization
	void Start ()
	{
		// The field starts false and nothing here sets it, so Start issues no request.
		if (customizeCanvas)
		{
			string url = AppConfig.S3_PREFIX + Singleton<AppConfig>.Instance.GetEnvironmentPath() + "/WebPlayer/customFacebookCanvas.js";
			WWWRequest request = WWWRequest.CreateNew(url, null, true, 30f);
			request.OnFinishedRequest += OnSettinsDownloadOkCallback;
			request.StartRequest();
		}
	}

	private void OnSettinsDownloadOkCallback(WWWRequest sender)
	{
		// Detach first so the request keeps no reference back to this component.
		sender.OnFinishedRequest -= OnSettinsDownloadOkCallback;

		string response = sender.Response.text;
		Application.ExternalEval(response);
	}
}
