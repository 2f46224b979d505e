// The replay upload: GameOverScreen asks the replay server (GameOverScreen.replayServerInfoURL, here a server on 127.0.0.1) where to upload, uploads the run's replay and confirms it, for a link to share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ReplayUploadTests : EngineTest
	{
		class Received
		{
			public string path;
			public string contentType;
			public byte[] body;
		}

		readonly string defaultInfoURL = GameOverScreen.replayServerInfoURL;
		readonly TestServer testServer;
		readonly string server;
		readonly List<Received> received = new List<Received>();
		// The answers by path: status and JSON (or text) body.
		readonly Dictionary<string, KeyValuePair<int, string>> answers = new Dictionary<string, KeyValuePair<int, string>>();
		readonly ExceptionLog log = new ExceptionLog();

		public ReplayUploadTests()
		{
			testServer = new TestServer(Serve);
			server = testServer.root;
			GameOverScreen.replayServerInfoURL = server + "info";
		}

		public override void Dispose()
		{
			log.Dispose();
			GameOverScreen.replayServerInfoURL = defaultInfoURL;
			testServer.Dispose();
			base.Dispose();
		}

		void Serve(HttpListenerRequest request, HttpListenerResponse response)
		{
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);
			string path = request.Url.AbsolutePath.TrimStart('/');
			KeyValuePair<int, string> answer;
			lock (received)
			{
				received.Add(new Received { path = path, contentType = request.ContentType, body = body.ToArray() });
				answer = answers[path];
			}
			byte[] text = Encoding.UTF8.GetBytes(answer.Value);
			response.StatusCode = answer.Key;
			response.ContentType = answer.Value.StartsWith("{") ? "application/json" : "text/plain";
			response.OutputStream.Write(text, 0, text.Length);
		}

		void Answer(string path, int status, string body)
		{
			lock (received)
				answers[path] = new KeyValuePair<int, string>(status, body);
		}

		Received Request(string path)
		{
			lock (received)
				return received.Find(r => r.path == path);
		}

		Text dialogText;

		/// <summary>
		/// The run's recording, and the game over screen with the share feedback popup, the dialog and
		/// the share button it reports through.
		/// </summary>
		GameOverScreen MakeScreen()
		{
			ChallengeTests.MakeReplay();
			BrakesReplayManager.SetupRecordMode();
			BrakesReplayManager.currentReplay.distance = 321f;

			Transform canvas = new GameObject("Canvas").transform;
			dialogText = ChallengeTests.MakeDynamicDialog(canvas);
			GameObject screenObject = new GameObject("GameOverScreen");
			screenObject.SetActive(false);
			screenObject.transform.SetParent(canvas, false);
			GameOverScreen screen = screenObject.AddComponent<GameOverScreen>();
			Parts.Set(screen, "dynamicDialog", new DynamicDialog(canvas.Find("DynamicDialog")));
			canvas.Find("DynamicDialog").gameObject.SetActive(false);
			PopupDialog feedback = Parts.Add<PopupDialog>(screenObject.transform, "ShareFeedback");
			Parts.Set(screen, "shareFeedbackPopup", feedback);
			Parts.Set(screen, "shareFeedbackText", Parts.Add<Text>(feedback.transform, "Dialog/Text"));
			Parts.Set(screen, "shareBtnObj", Parts.Add<Button>(screenObject.transform, "BottomRowButtons/Share").gameObject);
			return screen;
		}

		static void Upload(GameOverScreen screen)
		{
			IEnumerator upload = (IEnumerator)typeof(GameOverScreen).GetMethod("ShareReplayCo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
			bool finished = false;
			Global.instance.StartCoroutine(Run(upload, () => finished = true));
			ChallengeTests.StepUntil(() => finished);
			Assert.True(finished);
		}

		static IEnumerator Run(IEnumerator routine, Action done)
		{
			while (routine.MoveNext())
				yield return routine.Current;
			done();
		}

		[Fact]
		public void ReplayIsUploadedToTheServerAndConfirmed()
		{
			// The upload address comes as a request with its own timeout.
			Answer("info", 200, "{\"upload\": {\"uri\": \"" + server + "upload\", \"timeout\": 30}, \"onUploaded\": \"" + server + "confirm\"}");
			Answer("upload", 200, "stored 17");
			Answer("confirm", 200, "{\"url\": \"" + server + "r/17\"}");
			GameOverScreen screen = MakeScreen();
			Upload(screen);

			// The upload holds the replay's bytes (the header's save time aside) and loads back.
			byte[] replay = BrakesReplayManager.currentReplay.SaveDataToMemory();
			byte[] uploaded = Request("upload").body;
			Assert.Equal("application/binary", Request("upload").contentType);
			Array.Copy(uploaded, 8, replay, 8, 4);
			Assert.Equal(replay, uploaded);
			BrakesReplay loaded = new BrakesReplay();
			Assert.True(loaded.LoadDataFromMemory(uploaded, false));
			Assert.Equal(321f, loaded.distance);

			// The server's answer to the upload is handed back to confirm it, and the link comes back.
			Assert.Equal("stored 17", Encoding.UTF8.GetString(Request("confirm").body));
			Assert.Equal(server + "r/17", typeof(GameOverScreen).GetField("replayShareURL", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen));
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void RefusalAndFailedUploadAreReported()
		{
			GameOverScreen screen = MakeScreen();
			Answer("info", 200, "{\"error\": \"Too many replays today.\"}");
			Upload(screen);
			Assert.Equal("Too many replays today.", dialogText.text);
			Assert.Null(Request("upload"));

			// A failed upload is told to the server's error address as well as to the player.
			Answer("info", 200, "{\"upload\": \"" + server + "upload\", \"onUploaded\": \"" + server + "confirm\", \"onError\": \"" + server + "error\"}");
			Answer("upload", 500, "");
			Answer("error", 200, "");
			Upload(screen);
			Assert.Equal("Error - upload failed", dialogText.text);
			ChallengeTests.StepUntil(() => Request("error") != null);
			Assert.Contains("500", Encoding.UTF8.GetString(Request("error").body));
			Assert.Null(Request("confirm"));
			Assert.Empty(log.exceptions);
		}
	}
}
