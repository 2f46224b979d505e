// Stand-in for the Unity engine's UnityWebRequest (with its async operation and download/upload handlers): real HTTP, finished when the main thread next looks.
using System;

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

		WebTransfer transfer;
		UnityWebRequestAsyncOperation operation;
		bool done;
		bool networkFailed;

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

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			operation = new UnityWebRequestAsyncOperation(this);
			transfer = new WebTransfer();
			byte[] content = uploadHandler != null ? uploadHandler.data : null;
			string contentType = uploadHandler != null ? uploadHandler.contentType : null;
			transfer.Start(method, url, content, contentType, timeout);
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
				networkFailed = transfer.failed;
				if (!networkFailed && downloadHandler != null)
					downloadHandler.Receive(transfer.body);
				operation.MarkDone();
				return true;
			}
		}

		public bool isNetworkError
		{
			get { return isDone && networkFailed; }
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
