// Stand-in for the Unity engine's UnityWebRequest (with its async operation and download/upload handlers): real HTTP, finished when the main thread next looks.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public string url;
		public string method;
		public DownloadHandler downloadHandler;
		public UploadHandler uploadHandler;
		/// <summary>
		/// Seconds before the request is given up; 0 waits without limit.
		/// </summary>
		public int timeout;

		Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		WebTransfer transfer;
		UnityWebRequestAsyncOperation operation;
		bool done;
		long code;
		string errorText;
		bool networkFailed;
		Dictionary<string, string> responseHeaders;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "GET");
			request.downloadHandler = new DownloadHandlerBuffer();
			return request;
		}

		/// <summary>
		/// Posts the form's fields with the form's content type.
		/// </summary>
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "POST");
			request.downloadHandler = new DownloadHandlerBuffer();
			byte[] body = formData.data;
			if (body.Length > 0)
			{
				request.uploadHandler = new UploadHandlerRaw(body);
				request.uploadHandler.contentType = formData.headers["Content-Type"];
			}
			return request;
		}

		public void SetRequestHeader(string name, string value)
		{
			requestHeaders[name] = value;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			operation = new UnityWebRequestAsyncOperation(this);
			transfer = new WebTransfer();
			byte[] content = uploadHandler != null ? uploadHandler.data : null;
			string contentType = uploadHandler != null ? uploadHandler.contentType : null;
			transfer.Start(method, url, requestHeaders, content, contentType, timeout);
			EngineLoop.Watch(operation);
			return operation;
		}

		/// <summary>
		/// The older name of SendWebRequest.
		/// </summary>
		public UnityWebRequestAsyncOperation Send()
		{
			return SendWebRequest();
		}

		/// <summary>
		/// True once the exchange has ended; the results are taken over here, on the caller's thread.
		/// </summary>
		public bool isDone
		{
			get
			{
				if (done)
					return true;
				if (transfer == null || !transfer.Finished)
					return false;
				done = true;
				networkFailed = transfer.networkError != null;
				if (networkFailed)
					errorText = transfer.networkError;
				else
				{
					code = transfer.status;
					responseHeaders = transfer.headers;
					if (code >= 400)
						errorText = "HTTP/1.1 " + code + " " + transfer.reason;
					if (downloadHandler != null)
						downloadHandler.Receive(transfer.body);
				}
				operation.MarkDone();
				return true;
			}
		}

		public long responseCode
		{
			get { return isDone ? code : 0; }
		}

		public string error
		{
			get { return isDone ? errorText : null; }
		}

		public bool isNetworkError
		{
			get { return isDone && networkFailed; }
		}

		public bool isHttpError
		{
			get { return isDone && !networkFailed && code >= 400; }
		}

		/// <summary>
		/// A response header by name (any case), or null.
		/// </summary>
		public string GetResponseHeader(string name)
		{
			string value;
			if (isDone && responseHeaders != null && responseHeaders.TryGetValue(name, out value))
				return value;
			return null;
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			if (isDone && responseHeaders != null)
				return new Dictionary<string, string>(responseHeaders);
			return null;
		}

		/// <summary>
		/// Gives up a request still under way.
		/// </summary>
		public void Dispose()
		{
			if (transfer != null && !transfer.Finished)
				transfer.Abort();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; private set; }

		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public override bool isDone
		{
			get { return webRequest.isDone; }
		}
	}

	public class DownloadHandler : IDisposable
	{
		byte[] received;

		/// <summary>
		/// The body received, null before the request is done.
		/// </summary>
		public byte[] data
		{
			get { return received; }
		}

		public string text
		{
			get { return received != null ? Encoding.UTF8.GetString(received) : null; }
		}

		internal virtual void Receive(byte[] body)
		{
			received = body;
		}

		public void Dispose()
		{
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UploadHandler : IDisposable
	{
		byte[] body;

		public string contentType;

		protected UploadHandler(byte[] data)
		{
			body = data;
		}

		public byte[] data
		{
			get { return body; }
		}

		public void Dispose()
		{
		}
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) : base(data)
		{
		}
	}
}
