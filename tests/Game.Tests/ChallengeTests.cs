// Challenge a shared replay: a server message's challenge link brings up ChallengeScreen, which fetches the replay's header and then the whole replay through the "replays" DownloadCache, and hands it on as the ghost to race, or reports why it cannot.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ChallengeTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();

		public ChallengeTests()
		{
			typeof(ChallengeScreen).GetField("replayFilesCache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		public override void Dispose()
		{
			log.Dispose();
			base.Dispose();
			typeof(ChallengeScreen).GetField("replayFilesCache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			ChallengeScreen.instance = null;
			AudioManager.instance = null;
			Fader.instance = null;
		}

		/// <summary>
		/// The shared DynamicDialog popup under parent, with two option buttons.
		/// </summary>
		internal static Text MakeDynamicDialog(Transform parent)
		{
			PopupDialog popup = Parts.Add<PopupDialog>(parent, "DynamicDialog");
			Parts.Add<Text>(popup.transform, "Dialog/Header/Text");
			Parts.Add<Image>(popup.transform, "Dialog/Content/ImageField/Image");
			Parts.Add<Image>(popup.transform, "Dialog/Content/ImageField/SDF");
			Parts.Add<Text>(popup.transform, "Dialog/Options/First/Text");
			Parts.Add<Text>(popup.transform, "Dialog/Options/Second/Text");
			return Parts.Add<Text>(popup.transform, "Dialog/Content/Text");
		}

		/// <summary>
		/// The player's car as GameManager holds it, and a replay set up to record it.
		/// </summary>
		internal static BrakesReplay MakeReplay()
		{
			GameData.Load();
			new GameObject("Global").AddComponent<Global>();
			GameObject managerObject = new GameObject("GameManager");
			managerObject.SetActive(false);
			GameManager.instance = managerObject.AddComponent<GameManager>();
			GameObject car = new GameObject("Car");
			car.SetActive(false);
			Vehicle vehicle = car.AddComponent<Vehicle>();
			vehicle.rBody = new GameObject("Body").AddComponent<Rigidbody>();
			GameObject driver = new GameObject("Driver");
			driver.SetActive(false);
			vehicle.myDriver = driver.AddComponent<Driver>();
			vehicle.myDriver.pelvis = new GameObject("Pelvis").AddComponent<Rigidbody>();
			vehicle.myDriver.limbs = new Rigidbody[] { vehicle.myDriver.pelvis };
			GameManager.instance.playerVehicle = vehicle;
			BrakesReplayManager.Create();

			BrakesReplay replay = new BrakesReplay();
			replay.SetupPlayerVehicle(true);
			replay.distance = 250f;
			return replay;
		}

		static void PutInReplaysCache(string id, byte[] data)
		{
			string folder = DownloadCache.GetPersistantDataDirectory() + "/replays/";
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(folder + id + DownloadCache.DATA_FILE_EXT, data);
		}

		Text dialogText;

		/// <summary>
		/// The challenge screen with its info popup, loading feedback and the dialog beside it.
		/// </summary>
		ChallengeScreen MakeScreen()
		{
			Transform canvas = new GameObject("Canvas").transform;
			dialogText = MakeDynamicDialog(canvas);
			GameObject screenObject = new GameObject("ChallengeScreen");
			screenObject.SetActive(false);
			screenObject.transform.SetParent(canvas, false);
			Transform t = screenObject.transform;
			screenObject.AddComponent<CanvasGroup>();
			Parts.Add<Text>(t, "Feedback/Dialog/Text");
			foreach (string item in new string[] { "Equipped/Vehicle", "Equipped/Costume", "Info/Distance", "Info/Theme" })
			{
				Parts.Add<Image>(t, "Root/Dialog/" + item + "/Image");
				Parts.Add<Text>(t, "Root/Dialog/" + item + "/Text");
			}
			Parts.Add<PopupDialog>(t, "Root").gameObject.SetActive(false);
			Parts.Add<PopupDialog>(t, "Feedback").gameObject.SetActive(false);
			ChallengeScreen screen = screenObject.AddComponent<ChallengeScreen>();
			screenObject.SetActive(true);
			canvas.Find("DynamicDialog").gameObject.SetActive(false);

			// The scene's sound system (no effects set) and fader.
			GameObject audioObject = new GameObject("AudioManager");
			audioObject.SetActive(false);
			AudioManager.instance = audioObject.AddComponent<AudioManager>();
			Parts.Add<Image>(canvas, "Fader").gameObject.AddComponent<Fader>();
			return screen;
		}

		/// <summary>
		/// Runs frames until done, for at most five seconds: the cache reads its file on a worker thread.
		/// </summary>
		internal static void StepUntil(Func<bool> done)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(5);
			while (!done() && DateTime.UtcNow < end)
			{
				EngineLoop.Step();
				System.Threading.Thread.Sleep(1);
			}
		}

		static void Call(ChallengeScreen screen, string method, object argument)
		{
			typeof(ChallengeScreen).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { argument });
		}

		/// <summary>
		/// A preview item as the scene's preview pool holds one; the vehicles and costumes it skins
		/// itself with are prefabs, which do not ship.
		/// </summary>
		class PreviewItem : ItemPreviewObject
		{
			public override void Skin(int index)
			{
			}
		}

		// The scene's preview system that renders the challenge's vehicle and costume.
		static void MakePreviewSystem()
		{
			GameObject preview = Parts.Inactive("ItemPreviewSystem");
			Parts.Add<Camera>(preview.transform, "Camera");
			Parts.Node(preview.transform, "RenderPosition");
			foreach (string item in new string[] { "Male", "Female", "Vehicle" })
			{
				Parts.Add<MeshRenderer>(preview.transform, "Pool/" + item);
				Parts.Add<PreviewItem>(preview.transform, "Pool/" + item);
			}
			preview.AddComponent<ItemPreviewSystem>();
			preview.SetActive(true);
		}

		// A server message carrying the challenge link for the replay served at url.
		static void ChallengeLinkMessage(string id, string url)
		{
			DraranorMessages.Message.Parse("{\"actions\": [{\"type\": \"deeplink\", \"command\": \"challenge\", \"args\": {\"id\": \"" + id + "\", \"url\": \"" + url + "\"}}]}").InvokeActions();
		}

		[Fact]
		public void ChallengeLinkShowsTheReplayThenRacesItAsTheGhost()
		{
			BrakesReplay replay = MakeReplay();
			replay.themeID = 0;
			byte[] data = replay.SaveDataToMemory();
			byte[] otherMajor = (byte[])data.Clone();
			otherMajor[4]++;
			replay.themeID = -1;
			byte[] randomTheme = replay.SaveDataToMemory();
			// The replay server: the whole file, or the byte range asked for.
			using TestServer server = new TestServer((request, response) => {
				byte[] body = request.Url.AbsolutePath == "/old" ? otherMajor : request.Url.AbsolutePath == "/random" ? randomTheme : data;
				string range = request.Headers["Range"];
				if (range == null)
				{
					DownloadTests.Reply(response, "application/octet-stream", body);
					return;
				}
				int end = int.Parse(range.Substring(range.IndexOf('-') + 1));
				response.StatusCode = 206;
				DownloadTests.Reply(response, "application/octet-stream", body[..(end + 1)], "Content-Range", "bytes 0-" + end + "/" + body.Length);
			});
			MakePreviewSystem();
			ChallengeScreen screen = MakeScreen();
			// As StartScreen registers the links as it comes up; the screen is up, so the link runs at once.
			ChallengeScreen.RegisterDeeplinkHandlers();

			ChallengeLinkMessage("r42", server.root + "r42");
			StepUntil(() => screen.transform.Find("Root").gameObject.activeSelf);
			Assert.Equal("250m", screen.transform.Find("Root/Dialog/Info/Distance/Text").GetComponent<Text>().text);
			Assert.Equal(VehicleInfoSet.instance.GetVehicle(GameData.GetVehicle()).getVehicleName(), screen.transform.Find("Root/Dialog/Equipped/Vehicle/Text").GetComponent<Text>().text);
			Assert.Equal("Hills", screen.transform.Find("Root/Dialog/Info/Theme/Text").GetComponent<Text>().text);
			Assert.Equal(1, server.requests);

			// The player races it (popup result 2): the whole replay is downloaded and is the next run's ghost.
			Call(screen, "ResolveChallenge", 2);
			StepUntil(() => BrakesReplayManager.bChallengeNext);
			Assert.Equal(2, server.requests);
			Assert.True(BrakesReplayManager.ghostReplay.WasDownloaded);
			Assert.Equal(250f, BrakesReplayManager.ghostReplay.distance);

			// A replay from another version is refused with the version error.
			ChallengeLinkMessage("old", server.root + "old");
			StepUntil(() => dialogText.text == Translation.Get("onlinereplays.versionmajorwrong"));
			Assert.Equal(Translation.Get("onlinereplays.versionmajorwrong"), dialogText.text);
			Assert.True(screen.GetComponent<CanvasGroup>().interactable);

			// A replay of a random theme shows the theme as random.
			ChallengeLinkMessage("random", server.root + "random");
			StepUntil(() => screen.transform.Find("Root").gameObject.activeSelf);
			Assert.Equal("Random", screen.transform.Find("Root/Dialog/Info/Theme/Text").GetComponent<Text>().text);
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void ReplayThatCannotLoadReportsWhy()
		{
			BrakesReplay replay = MakeReplay();
			byte[] data = replay.SaveDataToMemory();
			replay.worldBuilderInfo.rulesHash = "0123456789abcdef0123456789abcdef";
			PutInReplaysCache("other-rules", replay.SaveDataToMemory());
			ChallengeScreen screen = MakeScreen();

			// The replay info: a failed fetch, a bad nonce, another major version, a newer minor one.
			byte[] badNonce = (byte[])data.Clone();
			badNonce[0] ^= 1;
			byte[] otherMajor = (byte[])data.Clone();
			otherMajor[4]++;
			byte[] newerMinor = (byte[])data.Clone();
			newerMinor[6]++;
			object[][] cases = {
				new object[] { null, "onlinereplays.Unknown" },
				new object[] { badNonce, "onlinereplays.Unknown" },
				new object[] { otherMajor, "onlinereplays.versionmajorwrong" },
				new object[] { newerMinor, "onlinereplays.NewerVersion" },
			};
			foreach (object[] c in cases)
			{
				Call(screen, "OnReplayDataFetch", c[0]);
				Assert.Equal(Translation.Get((string)c[1]), dialogText.text);
				Assert.False(screen.active);
			}

			// The full replay, made with other world rules, is reported and not handed on.
			Call(screen, "FetchReplayMetaThenShowInfo", "other-rules");
			Call(screen, "ResolveChallenge", 1);
			StepUntil(() => dialogText.text == Translation.Get("onlinereplays.RulesHashError"));
			Assert.Equal(Translation.Get("onlinereplays.RulesHashError"), dialogText.text);
			Assert.False(BrakesReplayManager.bReplayNext);
			Assert.True(screen.GetComponent<CanvasGroup>().interactable);
			Assert.Empty(log.exceptions);
		}
	}
}
