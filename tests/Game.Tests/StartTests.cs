// Start the game: the start scene as the host builds it runs Splash to the Main scene, and the next start loads the save of the one before.
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			log.Dispose();
			SetGameLoaded(false);
			base.Dispose();
		}

		// GameManager.LoadSaveGame runs once a process; each start here stands for a new process.
		static void SetGameLoaded(bool loaded)
		{
			typeof(GameManager).GetField("gameLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, loaded);
		}

		/// <summary>
		/// What the host does: the start scene's splash object with its child audio source, the
		/// player loop, the end of the splash animation, then frames until Main is active. Each
		/// scene holds its event system, as Gamepad expects.
		/// </summary>
		static bool StartGame()
		{
			SceneManager.sceneLoaded += delegate { new GameObject("EventSystem", typeof(EventSystem)); };
			SceneManager.LoadScene((int)SceneEnum.Splash);
			GameObject splashObject = new GameObject("Splash");
			GameObject audioObject = new GameObject("SplashAudio", typeof(AudioSource));
			audioObject.transform.SetParent(splashObject.transform, false);
			Splash splash = splashObject.AddComponent<Splash>();
			splash.nextScene = (int)SceneEnum.Main;

			EngineLoop.Run(120, null);
			splash.LoadNextScene();
			EngineLoop.Run(600, () => SceneManager.GetActiveScene().buildIndex == (int)SceneEnum.Main);
			return SceneManager.GetActiveScene().buildIndex == (int)SceneEnum.Main;
		}

		[Fact]
		public void StartReachesMainAndTheNextStartLoadsTheSave()
		{
			Assert.True(StartGame());
			Assert.True(GameData.IsNewSaveGame());
			Assert.NotNull(Gamepad.instance);
			GameData.AddPresentCoins(30);
			// GameManager (Main's content) saves so on quit; the file is written on the thread pool.
			Assert.True(GameData.Save());
			WaitForSaves();

			EngineLoop.Reset();
			SetGameLoaded(false);
			// Not saved: the next start reads the file, not what is in memory.
			GameData.AddPresentCoins(5);
			int coinsLoaded = -1;
			System.Action onLoaded = () => coinsLoaded = GameData.GetTotalCoinCount();
			GameData.gameLoaded += onLoaded;
			try
			{
				Assert.True(StartGame());
			}
			finally
			{
				GameData.gameLoaded -= onLoaded;
			}
			Assert.False(GameData.IsNewSaveGame());
			Assert.Equal(30, coinsLoaded);
			Assert.Empty(log.exceptions);
		}
	}
}
