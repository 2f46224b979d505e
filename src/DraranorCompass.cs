/*
 * Static facade that forwards round and stat calls to GameServices and relays its availability and
 * product-grant events to static callbacks the game assigns. Init subscribes both handlers before
 * initializing the service, and each further call adds another subscription. A grant only sets a
 * static flag, which the component's Update clears after calling the finalize callback, so several
 * grants within one frame lead to a single finalize. Update also runs at most one queued action
 * per frame, guarded by the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Threading;

public class DraranorCompass : MonoBehaviour {
	public enum NotificationType {
		None		= 0,
		Toast		= 1,
		Modal		= 2
	}

	public static bool needsGrantDigitalProductItemFinalize = false;
	public static Action<bool> onShowHideCompassUI;
	public static Action<string, int> onGrantDigitalProductItem;
	public static Action onGrantDigitalProductItemFinalize;
	public static Action onApplySessionStats;

	/// <summary>
	/// Each release must match one enqueued action, because Update takes one count per frame and
	/// dequeues exactly one action for it.
	/// </summary>
	private static Semaphore semRequest = new Semaphore(0, 32);
	private static readonly Queue<Action> UpdateOnMainThreadActions = new Queue<Action>();

	public static void Init(string AppVersion, string AdColonyAppId, string[] AdColonyZone, string initParams) {
		GameServices.OnServiceAvailabilityChanged += delegate () {
			if (onShowHideCompassUI != null) {
				onShowHideCompassUI(GameServices.Available);
			}
		};
		GameServices.OnGrantDigitalProductItem += delegate (string productId, long quantity) {
			if (onGrantDigitalProductItem != null) {
				onGrantDigitalProductItem(productId, (int)quantity);
				// The flag is raised only when a grant handler is assigned, so finalize never runs
				// for grants nobody received.
				needsGrantDigitalProductItemFinalize = true;
			}
		};
		GameServices.Initialize(AdColonyAppId);
	}

	void OnDisable() {
		GameServices.Save();
	}

	public static Dictionary<string, long> GetStats() {
		return null;
	}

	void Update() {
		if (semRequest.WaitOne(0)) {
			lock (UpdateOnMainThreadActions) {
				UpdateOnMainThreadActions.Dequeue()();
			}
		}
		if (needsGrantDigitalProductItemFinalize) {
			if (onGrantDigitalProductItemFinalize != null) {
				onGrantDigitalProductItemFinalize();
			}
			needsGrantDigitalProductItemFinalize = false;
		}
	}

	public static bool isServiceAvailable() { return GameServices.Available; }

	public static int GetPendingRewards() {
		return 0;
	}

	public static void ShowOverlay() {
	}

	public static void SetNotificationsAllowed(NotificationType values) {
	}

	public static void StartRound() {
		SetNotificationsAllowed(NotificationType.None);
		GameServices.StartRound();
	}

	public static void EndRound() {
		GameServices.EndRound();
	}

	public static void IncrementStat(string name, int value) {
		// Zero increments return here and never reach GameServices.
		if (value == 0) {
			return;
		}
		GameServices.Stats.Add(name, value);
	}

	public static void SetStat(string name, int value) {
		GameServices.Stats.Set(name, value);
	}

	public static void ApplySessionStats() {
		if (onApplySessionStats != null) {
			onApplySessionStats();
		}
	}
}
