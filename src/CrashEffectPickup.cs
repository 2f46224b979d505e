/*
 * A pickup that cycles through one child effect per crash effect value while pulsing its scale,
 * and gives the shown effect's name to the player's driver when collected. Start builds the list
 * from the enum and seeds the start index from a static hook or at random, and Update steps the
 * selection each time a pulse ends. On collection a replay hook may supply the index; otherwise
 * the shown index is used and reported to the set hook.
 */
using System;
using UnityEngine;

public class CrashEffectPickup : Pickup
{
	public delegate int HandleGetReplayCrashEffect();

	public delegate void HandleGetSeedForCrashEffectPickup(ref int seed, int range);

	public delegate void HandleSetReplayCrashEffect(int id);

	[SerializeField]
	private float selectionDuration = 2f;

	public AnimationCurve effectPulse;

	private int selectionIndex;

	private float selectionTimestamp;

	private Transform effectRoot;

	public GameObject[] effects;

	public static HandleGetReplayCrashEffect onHandleGetReplayCrashEffect;

	public static HandleSetReplayCrashEffect onHandleSetReplayCrashEffect;

	public static HandleGetSeedForCrashEffectPickup onHandleGetSeedForCrashEffectPickup;

	private void Awake()
	{
		effectRoot = base.transform.Find("Base");
	}

	private void Start()
	{
		SetProjectCrashEffects();
		if (onHandleGetSeedForCrashEffectPickup != null)
		{
			// The hook receives the effect count and writes the start index through ref.
			onHandleGetSeedForCrashEffectPickup(ref selectionIndex, effects.Length);
		}
		else
		{
			selectionIndex = UnityEngine.Random.Range(0, effects.Length);
		}
	}

	private void SetProjectCrashEffects()
	{
		Array values = Enum.GetValues(typeof(CrashEffect.Effect));
		// Skips the first enum value, and each other value needs a same-named child under Base.
		effects = new GameObject[values.Length - 1];
		for (int i = 0; i < effects.Length; i++)
		{
			effects[i] = effectRoot.Find(((CrashEffect.Effect)values.GetValue(i + 1)).ToString()).gameObject;
		}
	}

	private void OnEnable()
	{
		if (effects == null)
		{
			SetProjectCrashEffects();
		}
	}

	private void Update()
	{
		float progress = (Time.time - selectionTimestamp) / selectionDuration;
		effectRoot.localScale = Vector3.one * effectPulse.Evaluate(progress);
		if (progress >= 1f)
		{
			CycleSelection();
		}
	}

	private void CycleSelection()
	{
		effects[selectionIndex].SetActive(false);
		// With four effects, index 3 wraps to 0.
		selectionIndex = ((selectionIndex < effects.Length - 1) ? (selectionIndex + 1) : 0);
		effects[selectionIndex].SetActive(true);
		selectionTimestamp = Time.time;
	}

	protected override void OnCollected(Collider other)
	{
		int effectIndex = -1;
		if (onHandleGetReplayCrashEffect != null)
		{
			effectIndex = onHandleGetReplayCrashEffect();
		}
		if (effectIndex == -1)
		{
			effectIndex = selectionIndex;
			if (onHandleSetReplayCrashEffect != null)
			{
				onHandleSetReplayCrashEffect(selectionIndex);
			}
		}
		GameManager.instance.playerVehicle.myDriver.AddCrashEffect(effects[effectIndex].name, GameManager.instance.playerVehicle.crashed && other.gameObject.layer == driverLayer);
		base.OnCollected(other);
	}
}
