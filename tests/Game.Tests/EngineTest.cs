// Shared set-up for the tests: each test starts on a fresh engine stand-in with its own data root.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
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
			// The game subscribes these once a process (DraranorCompassWrapper.Setup, the ad manager);
			// each test starts the game anew.
			foreach (Type type in new Type[] { typeof(DraranorCompass), typeof(GameServices), typeof(AppicPlay.APSDK) })
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly)
						field.SetValue(null, null);
				}
			}
		}

		// Waits for the saves the game has queued on the thread pool, as the host does before it ends.
		protected static void WaitForSaves()
		{
			while (ThreadPool.PendingWorkItemCount > 0)
				Thread.Sleep(10);
			Thread.Sleep(200);
		}

		// The data root is left in the temp folder: the game's saves finish on worker threads.
		public virtual void Dispose()
		{
			EngineLoop.Reset();
		}
	}
}
