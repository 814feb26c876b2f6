// Stand-in for the Unity engine: UnityWebRequest and its handlers (real HTTP through WebTransfer).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		byte[] received;

		public bool isDone { get; private set; }

		public byte[] data
		{
			get { return received; }
		}

		public string text
		{
			get { return received != null ? Encoding.UTF8.GetString(received).TrimStart('\uFEFF') : ""; }
		}

		internal void Receive(byte[] bytes)
		{
			received = bytes ?? new byte[0];
			isDone = true;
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
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; private set; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		WebTransfer web;

		public string url { get; set; }
		public string method { get; set; } = "GET";
		public int timeout { get; set; }
		public bool chunkedTransfer { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }

		public UnityWebRequest()
		{
		}

		public UnityWebRequest(string url)
		{
			this.url = url;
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

		public static UnityWebRequest Delete(string uri)
		{
			return new UnityWebRequest(uri, "DELETE");
		}

		public static UnityWebRequest Head(string uri)
		{
			return new UnityWebRequest(uri, "HEAD");
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		}

		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return Put(uri, Encoding.UTF8.GetBytes(bodyData));
		}

		static UnityWebRequest Post(string uri, byte[] body, string contentType)
		{
			return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = contentType });
		}

		public static UnityWebRequest Post(string uri, string postData)
		{
			return Post(uri, Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData)), "application/x-www-form-urlencoded");
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return Post(uri, formData.data, formData.headers["Content-Type"]);
		}

		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, string> f in formFields)
				form.AddField(f.Key, f.Value);
			return Post(uri, form);
		}

		public void SetRequestHeader(string name, string value)
		{
			requestHeaders[name] = value;
		}

		public string GetResponseHeader(string name)
		{
			string value;
			return isDone && web.headers.TryGetValue(name, out value) ? value : null;
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			return isDone && web.error == null ? new Dictionary<string, string>(web.headers) : null;
		}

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

		[Obsolete("Use SendWebRequest.  It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.")]
		public UnityWebRequestAsyncOperation Send()
		{
			return SendWebRequest();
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

		public long responseCode
		{
			get { return isDone ? web.status : 0; }
		}

		public float downloadProgress
		{
			get { return isDone ? 1f : 0f; }
		}

		public float uploadProgress
		{
			get { return isDone ? 1f : 0f; }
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
