/*
 * Runs the vehicle's timed pickups (Missiles, Shield, LMG, Hourglass) and its point-based Armor.
 * It also keeps a per-ability stored duration that is claimed later in one batch. SetupAbilities
 * fills that store from the current vehicle's special ability and from static ad rewards.
 * UseStoredAbilities then turns each stored entry into a live ability and records it with the
 * replay manager. Update ticks only the active abilities. Each change of active state is reported
 * through the static onPickupStatusChanged delegate.
 */
using System;
using UnityEngine;
public class VehicleAbilityManager : MonoBehaviour
{
    public static event Action OnPickUp;
    /// <summary>
    /// Raised with true when an ability turns on, and with false when it ends or loses an armor
    /// point.
    /// </summary>
    public static Action < Vehicle.Ability, bool > onPickupStatusChanged;
    public static Action<Vehicle.Ability, bool> onStoredPickupStatusChanged;
    /// <summary>
    /// Indexed by casting Vehicle.Ability to int, so this array's order must match the enum's
    /// numbering; the index-based store also casts back the same way.
    /// </summary>
    private VehicleAbility[] abilities = new VehicleAbility[]
    {
        new VehicleAbility(Vehicle.Ability.Missiles, 15f),
        new VehicleAbility(Vehicle.Ability.Shield, 15f),
        new ArmorAbility(Vehicle.Ability.Armor, 3),
        new VehicleAbility(Vehicle.Ability.LMG, 10f),
        new VehicleAbility(Vehicle.Ability.Hourglass, 12f)
    };

    /// <summary>
    /// Static, so ad reward times outlive this component and are taken up by the next
    /// SetupAbilities call.
    /// </summary>
    private static float[] adDurationsRemaining = new float[5];
    /// <summary>
    /// Zero means nothing is stored; any positive value is the length a stored ability gets when
    /// claimed.
    /// </summary>
    private float[] storedAbilityDuration = new float[5];

    public class VehicleAbility
    {
        public bool active;
        protected Vehicle.Ability type;

        public float defaultDuration;
        public float duration;
        private float currentDuration;
        private bool doubled;

        public VehicleAbility(Vehicle.Ability type, float duration)
        {
            this.type = type;
            defaultDuration = this.duration = duration;
        }

        /// <summary>
        /// The zero check comes before the subtraction, so an ability ends on the frame after its
        /// time runs out. Deactivate leads to Reset, which clears active, so the manager stops
        /// calling this method.
        /// </summary>
        public virtual void Update()
        {
            if (currentDuration <= 0)
            {
                Deactivate();
            }

            // Hourglass counts down in unscaled time, so changes to Time.timeScale do not stretch
            // or shrink it.
            currentDuration -= (type == Vehicle.Ability.Hourglass) ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        /// <summary>
        /// Gives the fraction of time left, for example 6 s remaining of 15 s gives 0.4. After
        /// DoublePower, 6 s of 30 s gives 0.2.
        /// </summary>
        public float NormalizedTimeRemaining() => currentDuration / duration;

        public virtual void DoublePower()
        {
            doubled = true;
            duration = defaultDuration * 2;
        }
        /// <summary>
        /// This compares durations, so it is also true while an ad or replay length longer than the
        /// default is applied. It stays true until Reset.
        /// </summary>
        public virtual bool HasDoublePower() => duration != defaultDuration;

        /// <summary>
        /// Picking up an ability that is already active restarts its timer, but the status event
        /// fires only on the first activation.
        /// </summary>
        public virtual void Activate()
        {
            currentDuration = duration;
            if (active) return;
            active = true;
            if (onPickupStatusChanged != null)
            {
                onPickupStatusChanged(type, true);
            }
        }

        public virtual void Activate(int init)
        {
        }

        public virtual void ActivateAdRewardAbility(float rewardDuration)
        {
            // A reward never shortens the ability. A reward of 8 on a 15 s ability still gives 15
            // s, while 20 gives 20 s.
            duration = Mathf.Max(rewardDuration, duration);
            currentDuration = duration;
            Activate();
        }

        public virtual void ActivateForReplay(float ghostDuration)
        {
            duration = ghostDuration;
            currentDuration = duration;
            Activate();
        }

        public virtual void Deactivate()
        {
            if (onPickupStatusChanged != null)
            {
                onPickupStatusChanged(type, false);
            }
            // Reset puts duration back to default (doubled after DoublePower), so any ad or replay
            // length lasts for one activation only.
            Reset();
        }

        public virtual void Reset()
        {
            duration = doubled ? defaultDuration * 2 : defaultDuration;
            currentDuration = duration;
            active = false;
        }
    }

    /// <summary>
    /// Store the ability corresponding to this index.
    /// </summary>
    private void StoreAbility(int index, float duration)
    {
        // Overwrites any earlier stored time for this slot rather than adding to it.
        storedAbilityDuration[index] = duration;
        if (onStoredPickupStatusChanged != null)
        {
            onStoredPickupStatusChanged((Vehicle.Ability)index, true);
        }

    }
    /// <summary>
    /// Clear all stored abilities.
    /// </summary>
    private void ClearStoredAbilties()
    {
        for (int i = 0; i < storedAbilityDuration.Length; ++i)
        {
            storedAbilityDuration[i] = 0;
        }
    }

    public VehicleAbility GetAbility(int index) => abilities[index];
    public bool HasStoredAbility(int index) => storedAbilityDuration[index] > 0;
    public void UseStoredAbility(int index)
    {
        // A stored entry is claimed at most once because it is zeroed after use. The claimed
        // length is also logged to the current replay.
        if (!HasStoredAbility(index)) return;
        abilities[index].ActivateForReplay(storedAbilityDuration[index]);
        BrakesReplayManager.instance.AddClaimedPickupToCurrent((int)PickupManager.pickupTypebyVehicleAbility[index], storedAbilityDuration[index]);
        PickupManager.SetNextPickupDistance((Vehicle.Ability)index);
        storedAbilityDuration[index] = 0;
        if (OnPickUp!=null)
        {
            OnPickUp();
        }
    }

    private void Awake()
    {
        // Ghost vehicles run no abilities, so the component removes itself at once.
        if (GetComponent<Vehicle>().bGhost)
        {
            enabled = false;
            Destroy(this);
        }
    }

    private void Start()
    {
        // Each special vehicle the player has unlocked doubles its own special ability. This
        // applies whichever vehicle is being driven.
        foreach (int id in VehicleInfoSet.instance.specialSet)
        {
            if (GameData.GetVehicleAvailable(id))
            {
                var ability = VehicleInfoSet.instance.data[id].specialAbility;
                if (ability >= 0) abilities[(int)ability].DoublePower();
            }
        }
    }

    public void SetupAbilities()
    {
        ClearStoredAbilties();
        // During replay playback nothing is stored, so abilities come only through the replay
        // activation calls.
        if (BrakesReplayManager.PlayingReplay())
        {
            return;
        }

        if (abilities[(int)Vehicle.Ability.Armor].HasDoublePower())
        {
            abilities[(int)Vehicle.Ability.Armor].duration = 2;
        }
        else
        {
            abilities[(int)Vehicle.Ability.Armor].duration = 1;
        }

        var specialAbilityIndex = (int)VehicleInfoSet.instance.data[GameData.GetVehicle()].specialAbility;
        // Does this vehicle have a special ability?
        if (specialAbilityIndex >= 0)
        {
            if (specialAbilityIndex == (int)Vehicle.Ability.Armor)
            {
                // An Armor special starts the run with 3 points and is logged straight away
                // instead of going into the store. Every other special is stored at its current
                // length, which is doubled if that ability has been doubled.
                abilities[specialAbilityIndex].Activate(3);
                BrakesReplayManager.instance.AddClaimedPickupToCurrent((int)PickupManager.pickupTypebyVehicleAbility[specialAbilityIndex], 3);
            }
            else
            {
                StoreAbility(specialAbilityIndex, abilities[specialAbilityIndex].duration);
            }
        }

        for (int i = 0; i < adDurationsRemaining.Length; ++i)
        {
            // An ad reward is kept for a later run if the slot already holds the vehicle's
            // special. For example, a special Shield leaves a pending Shield ad reward untouched.
            if (adDurationsRemaining[i] > 0 && !HasStoredAbility(i))
            {
                StoreAbility(i, adDurationsRemaining[i]);
                adDurationsRemaining[i] = 0;
            }
        }
    }

    private void Update()
    {
        if (GameManager.instance == null || GameManager.instance.paused) return;

        for (int i = 0; i < abilities.Length; ++i)
        {
            if (abilities[i].active)
            {
                abilities[i].Update();
            }
        }
    }

    public bool UseStoredAbilities()
    {
        bool hasClaimed = false;
        // Stored abilities are claimed only once the game has started. The result tells the caller
        // whether anything was activated.
        if (GameManager.gameStarted)
        {
            for (int i = 0; i < storedAbilityDuration.Length; ++i)
            {
                if (HasStoredAbility(i))
                {
                    UseStoredAbility(i);
                    hasClaimed = true;
                }
            }
        }
        return hasClaimed;
    }

    public bool IsAbilityActive(Vehicle.Ability type) => abilities[(int)type].active;
    public void SetAdDuration(Vehicle.Ability type, float rewardTime) { adDurationsRemaining[(int)type] = rewardTime; }
    public bool IsAdReady(Vehicle.Ability type) => adDurationsRemaining[(int)type] > 0;

    public void ActivateAbility(Vehicle.Ability type)
    {
        abilities[(int)type].Activate();

        if (OnPickUp!=null)
        {
            OnPickUp();
        }
    }

    public void ActivateAbility(Vehicle.Ability type, int initializingValue)
    {
        abilities[(int)type].Activate(initializingValue);
    }

    public void ActivateAbilityForReplay(Vehicle.Ability type, float duration)
    {
        // OnPickUp fires before the ability turns on here, unlike in ActivateAbility.
        if (OnPickUp!=null)
        {
            OnPickUp();
        }

        abilities[(int)type].ActivateForReplay(duration);
    }

    public void DeactivateAbility(Vehicle.Ability type)
    {
        abilities[(int)type].Deactivate();
    }

    public float GetNormalizedTimeRemaining(Vehicle.Ability type)
    {
        // A stored but unclaimed ability reports a full bar.
        if (HasStoredAbility((int)type))
        {
            return 1;
        }
        return abilities[(int)type].NormalizedTimeRemaining();
    }

    /// <summary>
    /// The Armor slot holds an ArmorAbility, which the array initializer guarantees.
    /// </summary>
    public int GetCurrentArmorPoints() => (abilities[(int)Vehicle.Ability.Armor] as ArmorAbility).CurrentPoints();
    public float GetAbilityDuration(Vehicle.Ability type) => abilities[(int)type].duration;

    /// <summary>
    /// Armor counts hit points instead of time. While any points remain, prop collisions are turned
    /// off through GameManager, and they are turned back on when the last point is lost.
    /// </summary>
    private class ArmorAbility : VehicleAbility
    {
        int maxArmor;
        int currentArmor;
        bool doubleArmor;

        /// <summary>
        /// The maximum point count is passed to the base as its duration, so duration starts at 3
        /// for a max of 3.
        /// </summary>
        public ArmorAbility(Vehicle.Ability t, int max) : base(t, max)
        {
            type = t;
            maxArmor = max;
        }

        /// <summary>
        /// Sets the point count directly instead of adding to it. This is used for the starting
        /// armor and for replays.
        /// </summary>
        public override void Activate(int startingArmor)
        {
            currentArmor = startingArmor;
            GameManager.SetPropCollisionsEnabled(false);
            active = true;
            if (onPickupStatusChanged != null)
            {
                onPickupStatusChanged(type, true);
            }
        }

        public override void Activate()
        {
            if (currentArmor >= 3) return;

            if (!active)
            {
                GameManager.SetPropCollisionsEnabled(false);
            }

            active = true;
            // A doubled pickup adds 2 points and a normal pickup adds 1, capped at maxArmor. For
            // example, with 2 points a doubled pickup gives min(4, 3) = 3.
            currentArmor += doubleArmor ? 2 : 1;
            currentArmor = Mathf.Min(currentArmor, maxArmor);

            if (onPickupStatusChanged != null)
            {
                onPickupStatusChanged(type, true);
            }
        }

        public override void ActivateForReplay(float ghostDuration)
        {
            // The replay length is read as a point count, so 3f becomes 3 points.
            Activate((int)ghostDuration);
        }

        public override void Deactivate()
        {
            // Each call removes one point, and the false event fires on every hit even when points
            // remain.
            if (currentArmor < 1) return;

            currentArmor--;
            if (currentArmor == 0)
            {
                active = false;
                GameManager.SetPropCollisionsEnabled(true);
            }

            if (onPickupStatusChanged != null)
            {
                onPickupStatusChanged(type, false);
            }
        }

        /// <summary>
        /// Armor never runs out over time. It ends only through Deactivate.
        /// </summary>
        public override void Update()
        {
        }

        public override void DoublePower()
        {
            doubleArmor = true;
        }

        public override void Reset()
        {
            currentArmor = 0;
            active = false;
        }

        public int CurrentPoints() => currentArmor;

        public override bool HasDoublePower() => doubleArmor;
    }
}
