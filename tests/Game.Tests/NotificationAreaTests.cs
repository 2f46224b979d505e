// Server messages (the notification area): DraranorMessages' notifications fill the stubs of the start screen's NotificationArea, one "PLAY_" notification among them, and a freed stub takes the next one waiting.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class NotificationAreaTests : EngineTest
	{
		static readonly string[] ids = { "PLAY_song", "news1", "news2" };
		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			foreach (string id in ids)
				DraranorMessages.RemoveNotification(id);
			log.Dispose();
			base.Dispose();
		}

		// The area as the start screen holds it, with a pool of two stubs.
		static NotificationStub[] MakeArea()
		{
			GameObject area = new GameObject("NotificationArea");
			area.SetActive(false);
			area.AddComponent<Animator>();
			Transform pool = Parts.Child(area.transform, "Root").transform;
			for (int i = 0; i < 2; i++)
			{
				GameObject stub = Parts.Child(pool, "Stub" + i);
				stub.AddComponent<RectTransform>();
				stub.AddComponent<Animator>();
				Transform root = Parts.Child(stub.transform, "Root").transform;
				root.gameObject.AddComponent<Button>();
				Parts.Child(root, "Image").AddComponent<Image>();
				Parts.Child(root, "SDFImage").AddComponent<SdfImage>();
				Parts.Child(root, "Text").AddComponent<Text>();
				Parts.Child(root, "TapText").AddComponent<Text>();
				Parts.Child(root, "Close").AddComponent<Button>();
				stub.AddComponent<NotificationStub>();
			}
			area.AddComponent<NotificationArea>();
			area.SetActive(true);
			return pool.GetComponentsInChildren<NotificationStub>(true);
		}

		[Fact]
		public void AFreedStubTakesTheNextNotificationNotThePlayOneAgain()
		{
			AppsflyerManager.GamePlayed = 2;
			foreach (string id in ids)
				DraranorMessages.AddNotification(new DraranorMessages.Notification { id = id });
			NotificationStub[] stubs = MakeArea();
			EngineLoop.Step();
			Assert.Equal("PLAY_song", stubs[0].notification.id);
			Assert.Equal("news1", stubs[1].notification.id);

			// news1 is dismissed; its Dismiss animation hides the stub.
			stubs[1].transform.Find("Root/Close").GetComponent<Button>().onClick.Invoke();
			stubs[1].gameObject.SetActive(false);
			Assert.Equal("PLAY_song", stubs[0].notification.id);
			Assert.Equal("news2", stubs[1].notification.id);
			Assert.Empty(log.exceptions);
		}
	}
}
