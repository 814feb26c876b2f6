using System;
using System.Collections;
using UnityEngine;

namespace ElmeNex.Engine.Network
{
	/// <summary>
	/// One WWW request with a time-out in real seconds, run by a coroutine on its own GameObject
	/// that survives scene loads. It raises exactly one of OnFinishedRequest (no error),
	/// OnErrorRequest or OnTimeOutRequest, one frame or more after it starts, and then destroys its
	/// GameObject.
	/// </summary>
	public class WWWRequest : MonoBehaviour
	{
		public event Action<WWWRequest> OnFinishedRequest;
		public event Action<WWWRequest> OnErrorRequest;
		public event Action<WWWRequest> OnTimeOutRequest;

		public WWW Response { get; private set; }
		public bool HasFinishedOk { get; private set; }
		public string URL { get; private set; }

		WWWForm form;
		float timeout;
		bool started;

		/// <summary>
		/// A null form sends a GET, otherwise a POST. A time-out of zero or less never expires.
		/// </summary>
		public static WWWRequest CreateNew(string url, WWWForm form, bool autoStart, float timeout)
		{
			GameObject host = new GameObject("WWWRequest");
			DontDestroyOnLoad(host);
			WWWRequest request = host.AddComponent<WWWRequest>();
			request.URL = url;
			request.form = form;
			request.timeout = timeout;
			if (autoStart)
				request.StartRequest();
			return request;
		}

		/// <summary>
		/// Starts the request once; later calls do nothing.
		/// </summary>
		public void StartRequest()
		{
			if (started)
				return;
			started = true;
			StartCoroutine(Run());
		}

		IEnumerator Run()
		{
			Response = form == null ? new WWW(URL) : new WWW(URL, form);
			// The network runs on the wall clock, whatever the frame clock does.
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			do
			{
				yield return null;
				if (!Response.isDone && timeout > 0f && clock.Elapsed.TotalSeconds >= timeout)
				{
					Response.Dispose();
					Finish(OnTimeOutRequest);
					yield break;
				}
			}
			while (!Response.isDone);
			HasFinishedOk = string.IsNullOrEmpty(Response.error);
			Finish(HasFinishedOk ? OnFinishedRequest : OnErrorRequest);
		}

		void Finish(Action<WWWRequest> handler)
		{
			Destroy(gameObject);
			if (handler != null)
				handler(this);
		}
	}
}
