// Remote settings: RemoteSettingManager takes the values the remote config service delivers (remote-settings.json in the data root) with its update, its defaults for the rest, and RemoteSettingHandler passes the update on a frame later.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RemoteSettingsTests : EngineTest
	{
		int updates;

		public override void Dispose()
		{
			RemoteSettingHandler.OnRemoteSettingsUpdated -= OnUpdated;
			// The service outlives the scene: its handlers on this test's destroyed objects go too.
			FieldInfo field = typeof(RemoteSettings).GetField("Updated", BindingFlags.Static | BindingFlags.NonPublic);
			Delegate handlers = (Delegate)field.GetValue(null);
			if (handlers != null)
				foreach (Delegate handler in handlers.GetInvocationList())
					if (handler.Target is RemoteSettingManager || handler.Target is RemoteSettingHandler)
						handlers = Delegate.Remove(handlers, handler);
			field.SetValue(null, handlers);
			base.Dispose();
		}

		void OnUpdated()
		{
			updates++;
		}

		[Fact]
		public void TheManagerTakesTheDeliveredValuesAndTheUpdateIsPassedOn()
		{
			// The service delivers reviveStart, and a ghost-ad flag that is not a bool.
			Directory.CreateDirectory(dataRoot);
			File.WriteAllText(Path.Combine(dataRoot, "remote-settings.json"), "{ \"reviveStart\": 5, \"IS_SHOW_GHOST_RUN_VIDEO\": 1 }");
			RemoteSettingHandler.OnRemoteSettingsUpdated += OnUpdated;
			new GameObject("RemoteSettingHandler").AddComponent<RemoteSettingHandler>();
			RemoteSettingManager manager = new GameObject("RemoteSettingManager").AddComponent<RemoteSettingManager>();
			manager.reviveStart = 9;
			manager.isShowGhostAd = true;

			EngineLoop.Step();
			Assert.Same(manager, RemoteSettingManager.Instance);
			Assert.Equal(5, manager.reviveStart);
			Assert.Equal(2, manager.adsFromStart);
			Assert.Equal(0, manager.adsInterval);
			Assert.False(manager.isShowGhostAd);
			Assert.Equal(0, updates);

			EngineLoop.Step();
			Assert.Equal(1, updates);
			EngineLoop.Run(3, null);
			Assert.Equal(1, updates);
		}
	}
}
