// Job 18, remote settings: RemoteSettingManager takes its defaults from the remote config service, which holds no values, and RemoteSettingHandler passes the service's update on a frame later.
using System;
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
		public void TheManagerHoldsTheDefaultsAndTheUpdateIsPassedOn()
		{
			RemoteSettingHandler.OnRemoteSettingsUpdated += OnUpdated;
			new GameObject("RemoteSettingHandler").AddComponent<RemoteSettingHandler>();
			RemoteSettingManager manager = new GameObject("RemoteSettingManager").AddComponent<RemoteSettingManager>();
			manager.reviveStart = 9;
			manager.isShowGhostAd = true;

			EngineLoop.Step();
			Assert.Same(manager, RemoteSettingManager.Instance);
			Assert.Equal(3, manager.reviveStart);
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
