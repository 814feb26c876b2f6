// Stand-in for the Unity engine: UnityWebRequest and its handlers (real HTTP through WebTransfer).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		byte[] received;

		public string text
		{
			get { return received != null ? Encoding.UTF8.GetString(received).TrimStart('\uFEFF') : ""; }
		}

		internal void Receive(byte[] bytes)
		{
			received = bytes ?? new byte[0];
		}

		public void Dispose()
		{
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }

		public void Dispose()
		{
		}
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		/// <summary>
		/// The request argument is dropped, so the operation gives no way back to its
		/// UnityWebRequest, unlike Unity's operation, which exposes it as webRequest.
		/// </summary>
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
		}
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		WebTransfer web;

		public string url { get; set; }
		public string method { get; set; } = "GET";
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }

		public UnityWebRequest()
		{
		}

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
		}

		public void SetRequestHeader(string name, string value)
		{
			requestHeaders[name] = value;
		}

		/// <summary>
		/// Each call starts a new transfer and replaces the previous one, unlike Unity, which
		/// throws an InvalidOperationException when a request is sent a second time.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			Dictionary<string, string> headers = new Dictionary<string, string>(requestHeaders, StringComparer.OrdinalIgnoreCase);
			byte[] body = uploadHandler != null ? uploadHandler.data : null;
			if (body != null && !headers.ContainsKey("Content-Type"))
				headers["Content-Type"] = uploadHandler.contentType ?? "application/octet-stream";
			DownloadHandler handler = downloadHandler;
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation(this);
			web = new WebTransfer(url, method, body, headers, timeout, w =>
			{
				if (handler != null && w.error == null)
					handler.Receive(w.data);
				op.Complete();
			});
			return op;
		}

		public bool isDone
		{
			get { return web != null && web.Done; }
		}

		public bool isNetworkError
		{
			get { return isDone && web.error != null; }
		}

		public bool isHttpError
		{
			get { return isDone && web.error == null && web.status >= 400; }
		}

		public string error
		{
			get { return isNetworkError ? web.error : isHttpError ? "HTTP/1.1 " + web.status + " " + web.reason : null; }
		}

		public void Abort()
		{
			if (web != null)
				web.Abort();
		}

		public void Dispose()
		{
			Abort();
		}
	}
}
