// Shared set-up for the tests: each test starts on a fresh engine stand-in with its own data root.
using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	public abstract class EngineTest : IDisposable
	{
		protected readonly string dataRoot;

		protected EngineTest()
		{
			EngineLoop.Reset();
			dataRoot = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Application.dataRoot = dataRoot;
			GameData.androidSavePath = null;
			Translation.androidSavePath = null;
		}

		// The data root is left in the temp folder: the game's saves finish on worker threads.
		public virtual void Dispose()
		{
			EngineLoop.Reset();
		}
	}
}
