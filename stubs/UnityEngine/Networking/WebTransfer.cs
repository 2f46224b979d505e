// Real HTTP for the Unity engine stand-in's web requests (UnityWebRequest, WWW): one exchange through HttpClient on a background task.
using System;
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

		public byte[] body;
		/// <summary>
		/// No answer came: the connection failed, timed out or was aborted.
		/// </summary>
		public bool failed;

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
		public void Start(string method, string url, byte[] content, string contentType, int timeoutSeconds)
		{
			cancel = new CancellationTokenSource();
			if (timeoutSeconds > 0)
				cancel.CancelAfter(timeoutSeconds * 1000);
			task = Task.Run(() => Run(method, url, content, contentType));
		}

		public void Abort()
		{
			if (cancel == null)
				return;
			cancel.Cancel();
		}

		async Task Run(string method, string url, byte[] content, string contentType)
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
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
						body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
				}
			}
			catch (Exception)
			{
				failed = true;
			}
		}
	}
}
