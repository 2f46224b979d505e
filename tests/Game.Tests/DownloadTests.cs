// Server messages and downloads: DownloadCache fetching from a small HTTP server on 127.0.0.1, kept by its cache headers, and the messages' actions (notification, cross-promotion, popup).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class DownloadTests : EngineTest
	{
		/// <summary>
		/// Writes a reply: each pair in headers is a header name then its value, set before the
		/// content type and length. An odd count throws IndexOutOfRangeException on the last name.
		/// </summary>
		internal static void Reply(HttpListenerResponse response, string contentType, byte[] body, params string[] headers)
		{
			for (int i = 0; i < headers.Length; i += 2)
				response.Headers[headers[i]] = headers[i + 1];
			response.ContentType = contentType;
			// The length is set before the body is written, so HttpListener sends a fixed
			// Content-Length rather than a chunked reply.
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}

		// The header of a PNG image of the given size: all that the texture reads of it.
		static byte[] Png(int width, int height)
		{
			// Only the first 24 bytes are built, the rest stays zero. The (byte) casts keep the
			// low 8 bits, so a size above 255 wraps; for example, Png(300, 2) stores a width of
			// 44.
			byte[] png = new byte[24];
			new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
			png[19] = (byte)width;
			png[23] = (byte)height;
			return png;
		}

		// Frames run while the reply travels in real time (well inside the requests' 20 s of frames).
		static void RunUntil(Func<bool> done)
		{
			// Runs at most 1000 frames and stops once done returns true. Each frame sleeps 2 ms so
			// the listener thread has time to answer between frames.
			EngineLoop.Run(1000, () => { Thread.Sleep(2); return done(); });
		}

		static string FetchText(DownloadCache cache, string uri)
		{
			// Stays null if the callback has not run within RunUntil's frames. The asserts then
			// see null rather than a hang.
			string text = null;
			bool done = false;
			cache.FetchText(uri, t => { text = t; done = true; });
			RunUntil(() => done);
			return text;
		}

		static byte[] FetchBytes(DownloadCache cache, string uri)
		{
			byte[] bytes = null;
			bool done = false;
			cache.FetchBytes(uri, b => { bytes = b; done = true; });
			RunUntil(() => done);
			return bytes;
		}

		/// <summary>
		/// Initialised before the constructor body, so exceptions logged during set-up are caught
		/// too. Disposed first in Dispose so it stops listening.
		/// </summary>
		readonly ExceptionLog log = new ExceptionLog();

		public DownloadTests()
		{
			// Clears XPromo's cached instance so XPromo.instance is built anew from this test's
			// data root.
			typeof(XPromo).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			new GameObject("Global").AddComponent<Global>();
			// Each test gets a fresh image cache for the popup and promotion artwork.
			DraranorMessages.imageCache = new DownloadCache("images", false, 100, false);
		}

		public override void Dispose()
		{
			log.Dispose();
			// DraranorMessages is static: the "news" notification from the server message test
			// would otherwise carry over into later tests.
			DraranorMessages.RemoveNotification("news");
			typeof(XPromo).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			base.Dispose();
		}

		[Fact]
		public void ServerMessageIsCachedByItsHeadersAndRead()
		{
			string message = "[{\"actions\":[{\"type\":\"notification.add\",\"id\":\"news\",\"title\":\"Hello\"}]}]";
			using (TestServer server = new TestServer((request, response) =>
				Reply(response, "application/json", Encoding.UTF8.GetBytes(message), "Cache-Control", "public, max-age=600")))
			{
				// The first cache has nothing stored, so this fetch makes the single request.
				Assert.Equal(message, FetchText(new DownloadCache("messages", true), server.root + "messages"));
				// A new cache (the next start) finds the copy and its headers on disk.
				string text = FetchText(new DownloadCache("messages", true), server.root + "messages");
				// max-age=600 keeps the stored copy fresh, so the second cache reads it from disk.
				// The server still counts 1 request.
				Assert.Equal(1, server.requests);

				DraranorMessages.Message.ParseArray(text)[0].InvokeActions();
				Assert.Equal("Hello", DraranorMessages.GetNotification("news").title);
				Assert.Empty(log.exceptions);
			}
		}

		[Fact]
		public void ResponseWithOnlyExpiresIsKeptUntilThen()
		{
			// An Expires time one hour ahead, with no Cache-Control, must alone keep the copy for
			// the second fetch.
			string expires = DraranorHttp.DateString(DateTime.UtcNow.AddHours(1));
			using (TestServer server = new TestServer((request, response) =>
				Reply(response, "application/octet-stream", new byte[] { 1, 2, 3 }, "Expires", expires)))
			{
				DownloadCache cache = new DownloadCache("files", true);
				FetchBytes(cache, server.root + "file");
				Assert.Equal(new byte[] { 1, 2, 3 }, FetchBytes(cache, server.root + "file"));
				Assert.Equal(1, server.requests);
			}
		}

		[Fact]
		public void ExpiredCopyIsRevalidatedByItsETagAndServedOnNotModified()
		{
			using (TestServer server = new TestServer((request, response) =>
			{
				// When the cache sends back the ETag it stored, the server answers 304 with an
				// empty body; otherwise it answers 200 with {7, 8}.
				bool unchanged = request.Headers["If-None-Match"] == "\"v1\"";
				response.StatusCode = unchanged ? 304 : 200;
				// max-age=0 makes the copy stale at once, so the second fetch revalidates (2
				// requests). The cache must then serve its stored {7, 8}, not the empty 304 body.
				Reply(response, "application/octet-stream", unchanged ? new byte[0] : new byte[] { 7, 8 }, "Cache-Control", "max-age=0", "ETag", "\"v1\"");
			}))
			{
				DownloadCache cache = new DownloadCache("files", true);
				FetchBytes(cache, server.root + "file");
				Assert.Equal(new byte[] { 7, 8 }, FetchBytes(cache, server.root + "file"));
				Assert.Equal(2, server.requests);
			}
		}

		[Fact]
		public void FullCacheFromAnEarlierRunDropsItsLeastRecentlyReadFiles()
		{
			// Three files on disk: one read two hours ago, two read together an hour ago.
			string folder = DownloadCache.GetTemporaryCacheDirectory() + "/files/";
			Directory.CreateDirectory(folder);
			DateTime now = DateTime.UtcNow;
			foreach (string name in new string[] { "old", "recent", "recent2" })
			{
				File.WriteAllBytes(folder + name + DownloadCache.DATA_FILE_EXT, new byte[] { 1 });
				// old gets now minus 2 h; recent and recent2 get now minus 1 h, so old is the
				// least recently read.
				File.SetLastAccessTimeUtc(folder + name + DownloadCache.DATA_FILE_EXT, name == "old" ? now.AddHours(-2) : now.AddHours(-1));
			}

			// With room for 2 files, opening the cache over 3 existing files removes old, both
			// from FileNames and from disk.
			DownloadCache cache = new DownloadCache("files", true, 2);
			Assert.Equal(new string[] { "recent", "recent2" }, cache.FileNames.OrderBy(name => name));
			Assert.False(File.Exists(folder + "old" + DownloadCache.DATA_FILE_EXT));
		}

		[Fact]
		public void RangedFetchAnsweredWithTheWholeFileGetsTheRange()
		{
			// The server ignores the range and sends the whole file, with no cache headers.
			using (TestServer server = new TestServer((request, response) =>
				Reply(response, "application/octet-stream", new byte[] { 1, 2, 3, 4, 5 })))
			{
				byte[] bytes = null;
				bool done = false;
				// Asks for offset 1 and count 3. Since the server sends all of {1, 2, 3, 4, 5},
				// the cache must cut out {2, 3, 4} itself.
				new DownloadCache("files", true).FetchBytes(null, server.root + "file", 1, 3, b => { bytes = b; done = true; });
				RunUntil(() => done);
				Assert.Equal(new byte[] { 2, 3, 4 }, bytes);
			}
		}

		[Fact]
		public void EmptyCachedPromotionLeavesTheDefaults()
		{
			// The details file was left empty (the game stopped while saving it).
			Directory.CreateDirectory(Application.temporaryCachePath + "/xpromo");
			// An empty details file must leave the promotion at its default URL instead of failing
			// to parse.
			File.WriteAllText(Application.temporaryCachePath + "/xpromo/file", "");
			Assert.Equal(XPromo.xPromotionURLDefault, XPromo.instance.xPromotionURL);
		}

		[Fact]
		public void NewPromotionFromAServerMessageShowsItsOwnArtwork()
		{
			using (TestServer server = new TestServer((request, response) =>
				Reply(response, "image/png", request.Url.AbsolutePath == "/old.png" ? Png(2, 2) : Png(4, 4))))
			{
				string promo = "{\"actions\":[{\"type\":\"xPromo\",\"xPromotionURL\":\"store\",\"xPromoImageURL\":\"" + server.root + "IMAGE\"}]}";
				DraranorMessages.Message.Parse(promo.Replace("IMAGE", "old.png")).InvokeActions();
				// The first promotion's 2×2 sprite must arrive before the second message.
				RunUntil(() => XPromo.instance.xPromoSprite != null);

				DraranorMessages.Message.Parse(promo.Replace("IMAGE", "new.png")).InvokeActions();
				// Waits until the sprite is replaced by the 4×4 artwork. The assert that follows
				// catches the case where the frames ran out first.
				RunUntil(() => XPromo.instance.xPromoSprite.texture.width == 4);
				Assert.Equal(4, XPromo.instance.xPromoSprite.texture.width);
			}
		}

		[Fact]
		public void PopupShowsItsIconAgainFromTheCache()
		{
			// The notification dialog as the start screen holds it.
			Transform root = new GameObject("NotificationDialog").transform;
			PopupDialog popupDialog = root.gameObject.AddComponent<PopupDialog>();
			Parts.Add<Text>(root, "Dialog/Header/Text");
			Parts.Add<Text>(root, "Dialog/Content/Text");
			// The names follow the paths the notification dialog looks up.
			Transform imageField = Parts.Node(root, "Dialog/Content/ImageField").transform;
			Parts.Add<Image>(imageField, "Image");
			Parts.Add<Image>(imageField, "SDF");
			Parts.Add<Text>(root, "Dialog/Options/OK/Text");
			DynamicDialog notificationPopup = new DynamicDialog(root);
			// showPopup is a static event; the finally block removes this handler so the dialog
			// does not answer in later tests.
			DraranorMessages.showPopup += notificationPopup.Show;

			using (TestServer server = new TestServer((request, response) => Reply(response, "image/png", Png(4, 4), "Cache-Control", "max-age=600")))
			{
				try
				{
					string message = "{\"actions\":[{\"type\":\"popup\",\"head\":\"News\",\"icon\":{\"url\":\"" + server.root + "icon.png\"},\"buttons\":[{\"label\":\"OK\"}]}]}";
					DraranorMessages.Message.Parse(message).InvokeActions();
					// The image field turns active once the icon has been fetched.
					RunUntil(() => imageField.gameObject.activeSelf);
					Assert.True(imageField.gameObject.activeSelf);
					popupDialog.Dismiss();

					DraranorMessages.Message.Parse(message).InvokeActions();
					// The second popup shows the icon without running any frames. With max-age=600
					// the icon comes from the cache, so the server still counts 1 request.
					Assert.True(imageField.gameObject.activeSelf);
					Assert.Equal(1, server.requests);
				}
				finally
				{
					DraranorMessages.showPopup -= notificationPopup.Show;
				}
			}
		}
	}
}
