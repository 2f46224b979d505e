/*
 * Base for costume abilities that start on a crash. LoadInstances instantiates one inactive prefab
 * per Effect value except None, named after the enum value, and must run before Activate or
 * GetEffectData. Activate turns that instance on, shows the timer UI and calls the subclass's
 * TriggerEffect. Subclasses call ActivateUI to start the countdown for their duration.
 */
using UnityEngine;

public class CrashEffect : MonoBehaviour {
	public enum Effect {
		None,
		HamsterBall,
		LowGravity,
		RocketPack,
		BombBoost
	};

	private static GameObject[] crashEffectInstances;

	public Sprite icon;
	public string pickupMessage;

	public float duration;
	
	protected Driver driver;

	protected bool bGhost;

	public static void LoadInstances() {
		int effectCount = System.Enum.GetNames(typeof(Effect)).Length;
		crashEffectInstances = new GameObject[effectCount];
		// The loop starts at 1, so the None slot stays null.
		for (int i=1; i<effectCount; ++i) {
			// Create each effect object
			crashEffectInstances[i] = GameObject.Instantiate(Resources.Load<GameObject>("Common/Costumes/CostumeEffects/" + ((Effect)i)));
			crashEffectInstances[i].SetActive(false);
		}
	}

	public static void Activate(Effect effect) {
		crashEffectInstances[(int)effect].GetComponent<CrashEffect>().Initialize();
	}

	public static CrashEffect GetEffectData(Effect effect) {
		return crashEffectInstances[(int)effect].GetComponent<CrashEffect>();
	}
	
	/// <summary>
	/// Caches the player's driver and ghost flag. Subclasses call this only when driver is still
	/// unset.
	/// </summary>
	public void Awake() {
		driver = GameManager.instance.playerVehicle.myDriver;
		bGhost = driver.bGhost;
	}

	public void Initialize() {
		// Spawn object
		gameObject.SetActive(true);

		// Initialize UI
		CommonScreen.instance.ShowCrashEffectTimer();

		// Call function
		TriggerEffect();
	}

	public virtual void TriggerEffect() {
		// DO NOTHING
	}

	public void ActivateUI() {
		CommonScreen.instance.ActivateCrashEffectTimer(duration);
	}
}
