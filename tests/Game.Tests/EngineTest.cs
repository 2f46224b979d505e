// Shared set-up for the tests: each test starts on a fresh engine stand-in with its own data root.
using System;
using System.IO;
using System.Reflection;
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
					if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.FieldType.Name.StartsWith("Func") && !field.IsInitOnly)
						field.SetValue(null, null);
				}
			}
		}

		// The data root is left in the temp folder: the game's saves finish on worker threads.
		public virtual void Dispose()
		{
			EngineLoop.Reset();
		}
	}
}
