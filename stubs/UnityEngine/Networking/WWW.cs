// Stand-in for the Unity engine's WWW: a real HTTP GET that a coroutine can yield on until it is done.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public string url { get; private set; }

		WebTransfer transfer;
		bool done;
		byte[] body;
		string errorText;
		Dictionary<string, string> headers = new Dictionary<string, string>();

		public WWW(string url)
		{
			this.url = url;
			transfer = new WebTransfer();
			transfer.Start("GET", url, null, null, null, 0);
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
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
				if (!transfer.Finished)
					return false;
				done = true;
				if (transfer.networkError != null)
					errorText = transfer.networkError;
				else
				{
					body = transfer.body;
					headers = transfer.headers;
					if (transfer.status >= 400)
						errorText = transfer.status + " " + transfer.reason;
				}
				return true;
			}
		}

		public string error
		{
			get { return isDone ? errorText : null; }
		}

		public byte[] bytes
		{
			get { return isDone && body != null ? body : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return isDone ? headers : new Dictionary<string, string>(); }
		}

		/// <summary>
		/// Decodes the downloaded image into the texture.
		/// </summary>
		public void LoadImageIntoTexture(Texture2D texture)
		{
			texture.LoadImage(bytes);
		}

		public void Dispose()
		{
			if (!transfer.Finished)
				transfer.Abort();
		}
	}
}
