/*
 * Chooses which pickup type to spawn at each spawn point by a weighted random roll over the types
 * that are currently eligible. Per-type state lives in a static table that is shared across
 * scenes. Each type has a weight and a range that spaces its spawns by travelled distance, and
 * after a spawn the type's on-field flag stays set until the pool releases it. Hooks can force a
 * type before the roll and are told the chosen index after it. Key pickups are limited by a
 * persistent count and a generated flag.
 */
using UnityEngine;

public class PickupManager : MonoBehaviour
{
	public class PickupInfo
	{
		public PickupType type;

		public float chance;

		public bool onField;

		private float rangeLimit;

		private float nextDistanceAllowed;

		public PickupInfo(PickupType type, float chance, float rangeLimit)
		{
			this.type = type;
			this.chance = chance;
			this.rangeLimit = rangeLimit;
			// The first allowed distance falls between half and all of the range, for example 250
			// to 500 for a range of 500.
			nextDistanceAllowed = UnityEngine.Random.Range(rangeLimit * 0.5f, rangeLimit);
		}

		public void Reset()
		{
			nextDistanceAllowed = 0f;
			onField = false;
			if (type != PickupType.KeyPickUp)
			{
				return;
			}
			// Past 150 units the key flag is kept, so a key already generated is not offered
			// again.
			if (GameData.travelledDistance > 150f)
			{
				nextDistanceAllowed = UnityEngine.Random.Range(rangeLimit * 0.5f, rangeLimit);
				return;
			}
			nextDistanceAllowed = UnityEngine.Random.Range(rangeLimit * 0.5f, rangeLimit);
			isKeyGenerated = false;
		}

		public bool isEligible()
		{
			if (type == PickupType.KeyPickUp)
			{
				// A key needs no key generated yet, the distance past its threshold, and fewer
				// than three stored keys.
				return !isKeyGenerated && GameData.travelledDistance > nextDistanceAllowed && PickupManager.KeyNumber < 3;
			}
			if (type == PickupType.CoinPickup)
			{
				return true;
			}
			// Other types are blocked if they were the last spawn, are still on the field, or have
			// not yet reached their distance.
			if (PickupManager.lastSpawnType == type || onField || GameData.travelledDistance < nextDistanceAllowed)
			{
				return false;
			}
			switch (type)
			{
			case PickupType.CrashEffectPickup:
				if (GameManager.instance.playerVehicle.myDriver.crashEffect != 0)
				{
					return false;
				}
				break;
			case PickupType.ArmorPickup:
				if (GameManager.instance.playerVehicle.abilityManager.GetCurrentArmorPoints() >= 3)
				{
					return false;
				}
				break;
			}
			// Types tied to an ability are skipped while that ability is stored.
			Vehicle.Ability ability = vehicleAbilityByPickupType[(int)type];
			if (ability != Vehicle.Ability.None && GameManager.instance.playerVehicle.abilityManager.HasStoredAbility((int)ability))
			{
				return false;
			}
			return true;
		}

		public void Spawn(Transform location, bool parentTo)
		{
			PickupPool.instance.SpawnPickup(location, (int)type, parentTo);
			onField = true;
			if (type == PickupType.KeyPickUp)
			{
				isKeyGenerated = true;
			}
		}

		public void SetNextSpawnDistance()
		{
			nextDistanceAllowed = GameData.travelledDistance + rangeLimit;
		}
	}

	public delegate void HandlePercentilesAfter(int id);

	public delegate int HandlePercentilesBefore();

	public enum PickupType
	{
		CoinPickup,
		CrashEffectPickup,
		ArmorPickup,
		ShieldPickup,
		LMGPickup,
		LauncherPickup,
		HourglassPickup,
		KeyPickUp
	}

	public static Vehicle.Ability[] vehicleAbilityByPickupType = new Vehicle.Ability[]
	{
		Vehicle.Ability.None,
		Vehicle.Ability.None,
		Vehicle.Ability.Armor,
		Vehicle.Ability.Shield,
		Vehicle.Ability.LMG,
		Vehicle.Ability.Missiles,
		Vehicle.Ability.Hourglass,
		Vehicle.Ability.None
	};

	public static PickupType[] pickupTypebyVehicleAbility = new PickupType[]
	{
		PickupType.LauncherPickup,
		PickupType.ShieldPickup,
		PickupType.ArmorPickup,
		PickupType.LMGPickup,
		PickupType.HourglassPickup
	};

	public static bool isKeyGenerated = false;

	private static PickupInfo[] pickups;

	/// <summary>
	/// Weights in type order. The key's 9999 makes it win almost every roll in which it is
	/// eligible.
	/// </summary>
	private static float[] spawnChances = new float[8] { 1f, 0.1f, 1f / 8f, 0.15f, 0.175f, 0.2f, 0.25f, 9999f };

	/// <summary>
	/// Spacing in travelled distance for each type, in the same order.
	/// </summary>
	private static float[] rangeLimits = new float[8] { 0f, 1000f, 500f, 1000f, 750f, 750f, 500f, 500f };

	private static PickupType lastSpawnType = PickupType.CoinPickup;

	public static int CoinNum = 0;

	public static HandlePercentilesBefore onHandlePercentilesBefore;

	public static HandlePercentilesAfter onHandlePercentilesAfter;

	public static void ReleasePickup(int index)
	{
		pickups[index].onField = false;
	}

	private void Start()
	{
		// The table is built once; later scenes reset it instead, so spacing and key state carry
		// over.
		if (pickups == null)
		{
			pickups = new PickupInfo[spawnChances.Length];
			for (int i = 0; i < pickups.Length; i++)
			{
				pickups[i] = new PickupInfo((PickupType)i, spawnChances[i], rangeLimits[i]);
			}
		}
		else
		{
			for (int j = 0; j < pickups.Length; j++)
			{
				pickups[j].Reset();
			}
			lastSpawnType = PickupType.CoinPickup;
		}
		if (GameData.travelledDistance <= 150f)
		{
			CoinNum = 0;
		}
	}

	public static int KeyNumber
	{
		get
		{
			return PlayerPrefs.GetInt("reward_key_num", 0);
		}
		set
		{
			PlayerPrefs.SetInt("reward_key_num", value);
		}
	}

	public static void RequestSpawn(Transform location, bool parentTo)
	{
		if (!(PickupPool.instance == null))
		{
			if (onHandlePercentilesBefore != null)
			{
				int forcedIndex = onHandlePercentilesBefore();
				if (forcedIndex > -1)
				{
					pickups[forcedIndex].Spawn(location, parentTo);
					return;
				}
			}
			bool[] eligible = new bool[pickups.Length];
			for (int i = 0; i < pickups.Length; i++)
			{
				eligible[i] = pickups[i].isEligible();
			}
			float totalChance = 0f;
			for (int j = 0; j < pickups.Length; j++)
			{
				if (eligible[j])
				{
					totalChance += pickups[j].chance;
				}
			}
			int picked = -1;
			// Subtracts each eligible weight in order until the roll reaches zero. With eligible
			// weights 1, 0.15 and 0.25 (total 1.4), a roll of 1.1 picks the second.
			float roll = UnityEngine.Random.Range(0f, totalChance);
			for (picked = 0; picked < pickups.Length; picked++)
			{
				if (eligible[picked] && (roll -= spawnChances[picked]) <= 0f)
				{
					break;
				}
			}
			lastSpawnType = pickups[picked].type;
			pickups[picked].SetNextSpawnDistance();
			pickups[picked].Spawn(location, parentTo);
			if (onHandlePercentilesAfter != null)
			{
				onHandlePercentilesAfter(picked);
			}
		}
	}

	public static void SetNextPickupDistance(Vehicle.Ability type)
	{
		// Starts at 2 because the first two types map to no ability.
		for (int i = 2; i < vehicleAbilityByPickupType.Length; i++)
		{
			if (type == vehicleAbilityByPickupType[i])
			{
				pickups[i].SetNextSpawnDistance();
				break;
			}
		}
	}

	public static void ApplyPickup(int index, float duration = 0f)
	{
		// Replays re-apply a claimed pickup by its index, using the recorded duration.
		Vehicle.Ability ability = vehicleAbilityByPickupType[index];
		if (ability != Vehicle.Ability.None)
		{
			GameManager.instance.playerVehicle.abilityManager.ActivateAbilityForReplay(ability, duration);
		}
	}
}
