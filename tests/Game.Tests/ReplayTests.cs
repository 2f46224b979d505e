// Record and play back a replay: BrakesReplayManager records a run of moving rigidbodies into a BrakesReplay, which is saved to memory, loaded into a new replay and played back; a run started by GameManager.StartGameIntro plays back in the world it was recorded in.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ReplayTests
	{
		static Vehicle MakeVehicle()
		{
			// Inactive, so the prefab lookups in Awake do not run; the replay only needs the bodies.
			GameObject car = new GameObject("Car");
			car.SetActive(false);
			Vehicle vehicle = car.AddComponent<Vehicle>();
			vehicle.rBody = new GameObject("Body").AddComponent<Rigidbody>();
			GameObject driverObject = new GameObject("Driver");
			driverObject.SetActive(false);
			vehicle.myDriver = driverObject.AddComponent<Driver>();
			vehicle.myDriver.pelvis = new GameObject("Pelvis").AddComponent<Rigidbody>();
			vehicle.myDriver.limbs = new Rigidbody[] { vehicle.myDriver.pelvis, new GameObject("Arm").AddComponent<Rigidbody>() };
			GameManager.instance.playerVehicle = vehicle;
			return vehicle;
		}

		static Vector3 Path(int frame)
		{
			return new Vector3(frame * 0.5f, 100f - frame * frame * 0.02f, frame * 0.1f);
		}

		// The save, the Global object with the replay manager, and GameManager with the player's car.
		static Vehicle MakeGame()
		{
			EngineLoop.Reset();
			Application.dataRoot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-replay-" + Guid.NewGuid().ToString("N"));
			GameData.Load();
			new GameObject("Global").AddComponent<Global>();
			GameObject managerObject = new GameObject("GameManager");
			managerObject.SetActive(false);
			GameManager.instance = managerObject.AddComponent<GameManager>();
			Vehicle vehicle = MakeVehicle();
			BrakesReplayManager.Create();
			return vehicle;
		}

		// Records a run of the given number of frames and answers the replay.
		static BrakesReplay Record(int frames)
		{
			Vehicle vehicle = MakeGame();
			BrakesReplayManager.StartRun();
			BrakesReplayManager.NotifyOnGameStart();
			for (int i = 0; i < frames; i++)
			{
				vehicle.rBody.position = Path(i);
				vehicle.inputvalue = (i % 10) * 0.05f;
				EngineLoop.Step();
			}
			BrakesReplayManager.NotifyOnGameEnd();
			return BrakesReplayManager.currentReplay;
		}

		[Fact]
		public void RecordedRunSavesLoadsAndPlaysBackTheSamePositions()
		{
			BrakesReplay recorded = Record(30);
			// A run of a random theme, which has no theme index.
			recorded.themeID = -1;
			byte[] data = recorded.SaveDataToMemory();

			BrakesReplay replay = new BrakesReplay();
			Assert.True(replay.LoadDataFromMemory(data, false));
			Assert.Equal(-1, replay.themeID);
			Assert.Equal("Random", replay.GetThemeName());
			Vehicle vehicle = MakeVehicle();
			replay.SetupPlayerVehicle(false);
			replay.Start(0f);
			// The last frames finish the playback, which hands the car back to the crash effects.
			for (int i = 0; i < 25; i++)
			{
				EngineLoop.Step();
				replay.Update();
				Assert.True(Vector3.Distance(Path(i), vehicle.rBody.position) < 0.01f, i + ": " + vehicle.rBody.position);
				Assert.Equal((i % 10) * 0.05f, vehicle.inputvalue, 3);
			}
		}

		static void NoIntro()
		{
		}

		// The run as GameManager.StartGameIntro starts it (no intro is shown); answers the world's sections.
		static List<string> StartGameIntro()
		{
			GameManager.onStartCutScene += NoIntro;
			GameManager.instance.StartGameIntro();
			GameManager.onStartCutScene -= NoIntro;
			BrakesReplayManager.NotifyOnGameStart();
			var world = new List<string>();
			GameManager.instance.worldBuilder.GetComponent<WorldBuilder>().ForEachActiveSection(section => world.Add(section.name));
			return world;
		}

		[Fact]
		public void ReplayOfARunSteeringFullRightRebuildsItsWorldAndSteersFullRight()
		{
			Vehicle vehicle = MakeGame();
			ThemeInfo.SetTheme(0);
			Parts.Hud();
			RunTests.MakeScreens();
			vehicle.myDriver.mainBody = vehicle.myDriver.pelvis;
			vehicle.abilityManager = vehicle.gameObject.AddComponent<VehicleAbilityManager>();
			GameManager.instance.worldBuilder = new GameObject("WorldBuilder", typeof(WorldBuilder));
			Parts.Sections();

			List<string> world = StartGameIntro();
			for (int i = 0; i < 20; i++)
			{
				vehicle.inputvalue = 1f;
				EngineLoop.Step();
			}
			BrakesReplayManager.NotifyOnGameEnd();
			Assert.Equal(WorldBuilder.rngSeed, BrakesReplayManager.currentReplay.worldBuilderInfo.seed);

			BrakesReplay replay = new BrakesReplay();
			Assert.True(replay.LoadDataFromMemory(BrakesReplayManager.currentReplay.SaveDataToMemory(), false));
			BrakesReplayManager.ViewThisReplayNext(replay);
			vehicle.inputvalue = 0f;
			Assert.Equal(world, StartGameIntro());
			EngineLoop.Run(5, null);
			Assert.True(BrakesReplayManager.PlayingReplay());
			Assert.Equal(1f, vehicle.inputvalue, 3);
		}

		[Fact]
		public void ReplaySavedWithOtherRulesReportsTheRulesHashError()
		{
			BrakesReplay recorded = Record(10);
			recorded.worldBuilderInfo.rulesHash = "0123456789abcdef0123456789abcdef";
			byte[] data = recorded.SaveDataToMemory();

			BrakesReplay replay = new BrakesReplay();
			Assert.False(replay.LoadDataFromMemory(data, true));
			Assert.Equal(BaseReplay.Error.RulesHashError, replay.GetError());
		}

		[Fact]
		public void RunOfMoreThan32767FramesLoadsBack()
		{
			// About 9 minutes at 60 frames a second; the count is saved as an unsigned 16 bit value and
			// the steering frames are read back by it.
			byte[] data = Record(32800).SaveDataToMemory();

			BrakesReplay replay = new BrakesReplay();
			Assert.True(replay.LoadDataFromMemory(data, false), replay.GetError().ToString());
			Assert.Equal(32800, replay.frameCount);
		}

		[Fact]
		public void SignedByteListKeepsItsNegativeValues()
		{
			var items = new List<int> { -128, -3, 0, 127 };
			var stream = new MemoryStream();
			ReplayFunctions.WriteInt8List(items, new BinaryWriter(stream));
			stream.Position = 0;
			var read = new List<int>();
			ReplayFunctions.ReadInt8List(read, new BinaryReader(stream));
			Assert.Equal(items, read);
		}
	}
}
