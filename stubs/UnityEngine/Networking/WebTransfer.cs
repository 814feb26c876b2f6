// Stand-in for the Unity engine: the HTTP transfer under WWW and UnityWebRequest (HttpClient on the thread pool, file:// URLs
// read local files); the result is published to the main loop through Runner.Post, so it shows at the start of a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class WebTransfer
	{
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		internal static int pending;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool aborted;
		internal long status;
		internal string reason, error;
		internal byte[] data;
		internal readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal bool Done { get; private set; }

		internal WebTransfer(string url, string method, byte[] body, Dictionary<string, string> requestHeaders, int timeout, Action<WebTransfer> finish)
		{
			if (timeout > 0)
				cancel.CancelAfter(timeout * 1000);
			Interlocked.Increment(ref pending);
			Task.Run(async () =>
			{
				try
				{
					await Run(url, method, body, requestHeaders);
				}
				catch (OperationCanceledException)
				{
					error = aborted ? "Request aborted" : "Request timeout";
				}
				catch (HttpRequestException e)
				{
					// Every other HttpRequestException maps to the connect message here, TLS and
					// certificate failures included, while Unity gives SSL failures an error
					// message of their own.
					error = e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host";
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				if (error != null)
					status = 0;
				Runner.Post(() =>
				{
					Done = true;
					finish?.Invoke(this);
				});
				Interlocked.Decrement(ref pending);
			});
		}

		async Task Run(string url, string method, byte[] body, Dictionary<string, string> requestHeaders)
		{
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				string path = new Uri(url).LocalPath;
				if (!File.Exists(path))
				{
					error = "Couldn't open file " + path;
					return;
				}
				data = await File.ReadAllBytesAsync(path, cancel.Token);
				status = 200;
				return;
			}
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
			if (body != null)
				request.Content = new ByteArrayContent(body);
			foreach (KeyValuePair<string, string> h in requestHeaders)
				if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
				{
					request.Content.Headers.Remove(h.Key);
					request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
			{
				status = (long)response.StatusCode;
				reason = response.ReasonPhrase;
				foreach (var h in response.Headers)
					headers[h.Key] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers)
					headers[h.Key] = string.Join(", ", h.Value);
				data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
			}
		}

		internal void Abort()
		{
			if (Done)
				return;
			aborted = true;
			cancel.Cancel();
		}
	}
}
