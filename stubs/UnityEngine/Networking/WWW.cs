// Stand-in for the Unity engine: WWW (real HTTP through WebTransfer, asset bundles from the download cache) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebTransfer web;
		AssetBundle bundle;

		public WWW(string url) : this(url, url, null, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, url, form.data, form.headers, null)
		{
		}

		WWW(string url, string source, byte[] postData, Dictionary<string, string> headers, Action<WebTransfer> finish)
		{
			headers = headers != null ? new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (postData != null && !headers.ContainsKey("Content-Type"))
				headers["Content-Type"] = "application/x-www-form-urlencoded";
			web = new WebTransfer(source, postData != null ? "POST" : "GET", postData, headers, 0, finish);
		}

		public bool isDone
		{
			get { return web.Done; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		/// <summary>
		/// Progress is only 0 before the transfer finishes and 1 after, unlike Unity, which reports
		/// the fraction downloaded so far.
		/// </summary>
		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { return !isDone ? null : web.error ?? (web.status >= 200 && web.status < 300 ? null : web.status + " " + web.reason); }
		}

		public byte[] bytes
		{
			get { return isDone && web.data != null ? web.data : new byte[0]; }
		}

		public int bytesDownloaded
		{
			get { return bytes.Length; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				if (!isDone || web.error != null)
					return h;
				if (web.reason != null)
					h["STATUS"] = "HTTP/1.1 " + web.status + " " + web.reason;
				foreach (KeyValuePair<string, string> e in web.headers)
					h[e.Key.ToUpperInvariant()] = e.Value;
				return h;
			}
		}

		public AssetBundle assetBundle
		{
			get { return bundle ?? (bundle = isDone ? AssetBundle.LoadFromMemory(bytes) : null); }
		}

		public void Dispose()
		{
			web.Abort();
		}

		public static string EscapeURL(string s)
		{
			return HttpUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return HttpUtility.UrlDecode(s);
		}

		/// <summary>
		/// The crc argument is ignored, unlike Unity, which checks the downloaded bundle against
		/// the checksum when crc is not zero.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0)
		{
			return FromCache(url, version.ToString());
		}

		static WWW FromCache(string url, string version)
		{
			string file = Caching.PathFor(url, version);
			return new WWW(url, File.Exists(file) ? new Uri(file).AbsoluteUri : url, null, null, w =>
			{
				if (w.error == null && w.status < 300 && !File.Exists(file) && AssetBundle.IsBundle(w.data))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllBytes(file, w.data);
				}
			});
		}
	}

	public class WWWForm
	{
		readonly List<(string name, byte[] value, string file, string type)> fields = new List<(string, byte[], string, string)>();
		readonly string boundary = Guid.NewGuid().ToString("N");
		bool binary;

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", binary ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get
			{
				MemoryStream m = new MemoryStream();
				foreach (var f in fields)
				{
					string head = binary ? "--" + boundary + "\r\nContent-Type: " + f.type + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"" + (f.file != null ? "; filename=\"" + f.file + "\"" : "") + "\r\n\r\n" : (m.Length > 0 ? "&" : "") + HttpUtility.UrlEncode(f.name) + "=";
					m.Write(Encoding.UTF8.GetBytes(head));
					m.Write(binary ? f.value : HttpUtility.UrlEncodeToBytes(f.value));
					if (binary)
						m.Write(Encoding.UTF8.GetBytes("\r\n"));
				}
				if (binary)
					m.Write(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
				return m.ToArray();
			}
		}
	}
}
