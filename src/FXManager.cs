using UnityEngine;

/// <summary>
/// Creates a pool of FX, and sets a particle fx component to be used by other scripts.
/// </summary>
public class FXManager : MonoBehaviour
{
    //*** ENUMERATION ***//

    public enum FXType
    {
        /// <summary>
        /// Each value minus one indexes the pools, so None must stay 0 and the rest must keep the
        /// order of the arrays in Awake.
        /// </summary>
        None = 0,
        SmallDustImpact = 1,
        CoinCollect,
        Foliage,
        TreeTrunk,
        Fence,
        Grass,
        Spark,
        WaterSplash,
        Explosion,
        PrizeBurst,
        ArmorBreak,
        SnowballBurst
    }

    //*** ATTRIBUTES ***//

    private const int FX_COUNT = 12; //Number of FX (excluding FXType.None)

    /// <summary>
    /// Set in Awake with no guard; a second manager in the scene replaces the first.
    /// </summary>
    public static FXManager instance;

    private int[] currentEffectIndex;
    private ParticleSystem[][] effectPools;
    private Color[] particleStartColors;
    private Material[] particleStartMaterials;

    //Prefabs
    //These currently represent the max number of FX of each type that can exist on the screen at one time
    //They overlap if we exceed the threshold
    public int numSmallDustImpact;
    public GameObject smallDustImpactEffect;

    public int numCoinCollect;
    public GameObject coinCollectEffect;

    public int numFoliage;
    public GameObject foliageEffect;

    public int numTreeTrunk;
    public GameObject treeTrunkEffect;

    public int numFence;
    public GameObject fenceEffect;

    public int numGrass;
    public GameObject grassEffect;

    public int numSparks;
    public GameObject sparkEffect;

    public int numWaterSplash;
    public GameObject waterSplashEffect;

    public int numExplosion;
    public GameObject explosionEffect;

    public int numPrizeBurst;
    public GameObject prizeBurstEffect;

    public int numArmorBurst;
    public GameObject armorBurstEffect;

    public int numSnowballBurst;
    public GameObject snowballBurstEffect;

    //*** OPERATIONS ***//

    /// <summary>
    /// Creates the object pools for all FX types
    /// </summary>
    void Awake()
    {
        instance = this;

        //Get the number of FX and prefabs to instantiate
        int[] numEffects = new int[]
        {
            numSmallDustImpact, 
            numCoinCollect, 
            numFoliage, 
            numTreeTrunk, 
            numFence, 
            numGrass, 
            numSparks, 
            numWaterSplash, 
            numExplosion, 
            numPrizeBurst, 
            numArmorBurst, 
            numSnowballBurst
        };
        // This array must match numEffects and the FXType order entry for entry.
        GameObject[] prefabs = new GameObject[]
        {
            smallDustImpactEffect, 
            coinCollectEffect, 
            foliageEffect, 
            treeTrunkEffect, 
            fenceEffect, 
            grassEffect, 
            sparkEffect, 
            waterSplashEffect, 
            explosionEffect, 
            prizeBurstEffect, 
            armorBurstEffect, 
            snowballBurstEffect
        };

        //Apply overrides to theme
        ThemeInfo theme = ThemeInfo.current;
        // An override's type must not be None, or the index becomes -1.
        if (theme.fxOverrides != null)
        {
            foreach (FXOverride fxOverride in theme.fxOverrides)
            {
                // Overrides only replace prefabs; pool sizes still come from the counts above.
                prefabs[(int)fxOverride.type - 1] = fxOverride.effect;
            }
        }

        GameObject poolParent = new GameObject();
        poolParent.name = "FX_Pool";

        //Create the effect pool
        effectPools = new ParticleSystem[FX_COUNT][];
        currentEffectIndex = new int[FX_COUNT];
        particleStartColors = new Color[FX_COUNT];
        particleStartMaterials = new Material[FX_COUNT];
        for (int index = 0; index < FX_COUNT; ++index)
        {
            effectPools[index] = new ParticleSystem[numEffects[index]];
            // A count of zero leaves an empty pool, and reading element 0 below would then fail.
            for (int i = 0; i < numEffects[index]; ++i)
            {
                effectPools[index][i] = Instantiate(prefabs[index], Vector3.zero, Quaternion.identity).GetComponent<ParticleSystem>();
                effectPools[index][i].gameObject.transform.parent = poolParent.transform;
            }
            // The first instance's color and material are stored so each reuse undoes changes
            // callers made to the last use.
            ParticleSystem.MinMaxGradient startColor = effectPools[index][0].main.startColor;
            particleStartColors[index] = startColor.mode == ParticleSystemGradientMode.Color ? startColor.color : startColor.colorMin;
            particleStartMaterials[index] = effectPools[index][0].GetComponent<ParticleSystemRenderer>().material;
        }
    }

    /// <summary>
    /// Creates a visual effect
    /// </summary>
    /// <param name="_type">The type of FX to spawn</param>
    /// <param name="_pos">The world position to create the FX at</param>
    /// <param name="_rot">The rotation for the created FX</param>
    /// <returns>Reference to the created particle system</returns>
    public ParticleSystem CreateFX(FXType _type, Vector3 _pos, Quaternion _rot)
    {
        // Passing None gives index -1 and fails.
        int index = (int)_type - 1;
        int currentEffect = currentEffectIndex[index];
        // Round-robin reuse: with a pool of 3 the order is 0,1,2,0, so the oldest effect is cut
        // off once demand passes the pool size.
        currentEffectIndex[index] = (currentEffect + 1) % effectPools[index].Length;
        ParticleSystem fx = effectPools[index][currentEffect];
        fx.transform.position = _pos;
        fx.transform.rotation = _rot;
        var main = fx.main;
        main.startColor = particleStartColors[index];
        ParticleSystemRenderer pRend = fx.GetComponent<ParticleSystemRenderer>();
        pRend.material = particleStartMaterials[index];

        fx.gameObject.SetActive(true);
        // Clearing drops particles left from the system's last use before it plays again.
        fx.Clear();
        fx.Play();

        return fx;
    }

    /// <summary>
    /// Creates a visual effect
    /// </summary>
    /// <param name="_type">The type of FX to spawn</param>
    /// <param name="_pos">The world position to create the FX at</param>
    /// <param name="_rot">The rotation for the created FX</param>
    /// <param name="force">The force to multiply velocity with from particle start up until life time.</param>
    /// <returns>Reference to the created particle system</returns>
    public ParticleSystem CreateFX(FXType _type, Vector3 _pos, Quaternion _rot, Vector3 force)
    {
        var pSystem = CreateFX(_type, _pos, _rot);
        var velOverLife = pSystem.velocityOverLifetime;
        velOverLife.enabled = true;
        var velCurve = new ParticleSystem.MinMaxCurve[] { velOverLife.x, velOverLife.y, velOverLife.z };

        for (int i = 0; i < 3; ++i)
        {
            // Only the upper bound of each curve is set; the other curve values keep what the
            // system already had.
            velCurve[i].constantMax = force[i];
        }

        // The module returns copies of the curves, so the edited values must be assigned back.
        velOverLife.x = velCurve[0];
        velOverLife.y = velCurve[1];
        velOverLife.z = velCurve[2];

        return pSystem;
    }

    /// <summary>
    /// This should be used to make FX inherit parent rigidbody velocity once it has been created.
    /// </summary>
    /// <param name="pSystem"></param>
    /// <param name="velocity"></param>
    public void ApplyInheritedVelocityToParticleSystem(ParticleSystem pSystem, Vector3 velocity)
    {
        ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = pSystem.velocityOverLifetime;
        // A new curve replaces whatever velocity curve the prefab had on each axis.
        ParticleSystem.MinMaxCurve curve = new ParticleSystem.MinMaxCurve();
        curve.constantMax = velocity.x;
        velocityOverLifetime.x = curve;
        curve.constantMax = velocity.y;
        velocityOverLifetime.y = curve;
        curve.constantMax = velocity.z;
        velocityOverLifetime.z = curve;
    }
}
