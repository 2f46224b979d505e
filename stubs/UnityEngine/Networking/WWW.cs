// Stand-in for the Unity engine's WWW: a real HTTP GET that a coroutine can yield on until it is done.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public string url { get; private set; }

		WebTransfer transfer;
		bool done;
		byte[] body;

		public WWW(string url)
		{
			this.url = url;
			transfer = new WebTransfer();
			transfer.Start("GET", url, null, null, 0);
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
				if (!transfer.failed)
					body = transfer.body;
				return true;
			}
		}

		public byte[] bytes
		{
			get { return isDone && body != null ? body : new byte[0]; }
		}

		/// <summary>
		/// Sizes the texture to the downloaded image (Texture2D.LoadImage reads only the width and height; no pixels are decoded).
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
