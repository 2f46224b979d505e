// Shared by the tests: a small HTTP server on 127.0.0.1 for the game's downloads and uploads.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Game.Tests
{
	/// <summary>
	/// An HTTP server on 127.0.0.1 that answers each request with the handler and counts them.
	/// </summary>
	internal sealed class TestServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Action<HttpListenerRequest, HttpListenerResponse> handler;
		public readonly string root;
		public int requests;

		public TestServer(Action<HttpListenerRequest, HttpListenerResponse> handler)
		{
			this.handler = handler;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			root = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(root);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				Interlocked.Increment(ref requests);
				handler(context.Request, context.Response);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
