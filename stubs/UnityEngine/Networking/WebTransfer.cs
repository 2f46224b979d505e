// Real HTTP for the Unity engine stand-in's web requests (UnityWebRequest, WWW): one exchange through HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Sends one request on a background task. Its results may be read once Finished is true.
	/// </summary>
	internal class WebTransfer
	{
		static readonly HttpClient client = MakeClient();

		Task task;
		CancellationTokenSource cancel;
		volatile bool aborted;

		public long status;
		public string reason;
		public byte[] body;
		public Dictionary<string, string> headers;
		public string networkError;

		static HttpClient MakeClient()
		{
			HttpClient c = new HttpClient();
			c.Timeout = Timeout.InfiniteTimeSpan;
			return c;
		}

		public bool Finished
		{
			get { return task != null && task.IsCompleted; }
		}

		/// <summary>
		/// timeoutSeconds 0 waits without limit.
		/// </summary>
		public void Start(string method, string url, Dictionary<string, string> requestHeaders, byte[] content, string contentType, int timeoutSeconds)
		{
			cancel = new CancellationTokenSource();
			if (timeoutSeconds > 0)
				cancel.CancelAfter(timeoutSeconds * 1000);
			task = Task.Run(() => Run(method, url, requestHeaders, content, contentType));
		}

		public void Abort()
		{
			if (cancel == null)
				return;
			aborted = true;
			cancel.Cancel();
		}

		async Task Run(string method, string url, Dictionary<string, string> requestHeaders, byte[] content, string contentType)
		{
			try
			{
				using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
				{
					if (content != null)
					{
						request.Content = new ByteArrayContent(content);
						if (contentType != null)
							request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
					}
					if (requestHeaders != null)
					{
						foreach (KeyValuePair<string, string> h in requestHeaders)
						{
							if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null)
								continue;
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
					{
						Dictionary<string, string> got = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
							got[h.Key] = string.Join(", ", h.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
							got[h.Key] = string.Join(", ", h.Value);
						body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
						headers = got;
						reason = response.ReasonPhrase;
						status = (long)response.StatusCode;
					}
				}
			}
			catch (OperationCanceledException)
			{
				networkError = aborted ? "Request aborted" : "Request timeout";
			}
			catch (Exception e)
			{
				Exception inner = e;
				while (inner.InnerException != null)
					inner = inner.InnerException;
				networkError = inner.Message;
			}
		}
	}
}
