/*
 * Emits pooled objects from the player driver's body, in one of several configured styles. Init
 * must be called first: it selects the style, fills the pool with that style's prefabs and
 * subscribes to events. A pile style spawns for a fixed time once the driver comes to rest, raised
 * above the body. A trail style spawns from the crash until the driver rests or the game-over
 * screen appears. Stopping deactivates the static instance's object.
 */
using UnityEngine;
using System;
using System.Collections;

public class ObjectTrail : MonoBehaviour
{
    public enum Trail { None, Christmas }

    [Serializable]
    public class TrailType
    {
        public Trail trailType;
        public GameObject[] trailObjects;
        public AudioClip audioFX;
        public float objPerSecond;
        public float scatterValue;
        public bool isPile;
        public bool spawnInOrder;
        public float inheritVelocityScale;
    }

    public static ObjectTrail instance;

    public TrailType[] objectTrailTypes;

    /// <summary>
    /// Set by Init; OnDisable skips unsubscribing while it is still null.
    /// </summary>
    TrailType currentTrail;

    Transform emissionPoint;
    AudioSource source;

    [System.NonSerialized]
    public ObjectPool pool;
    [System.NonSerialized]
    public Driver driver;

    bool spawningTrail;
    bool spawning;
    float duration = 5.0f;

    void Awake()
    {
        instance = this;
        source = GetComponent<AudioSource>();
        pool = GetComponent<ObjectPool>();
    }

    public void Init(Trail trail)
    {
        // The first entry whose type matches is used.
        for (int i = 0; i < objectTrailTypes.Length; i++)
        {
            if (trail == objectTrailTypes[i].trailType)
            {
                currentTrail = objectTrailTypes[i];
                break;
            }
        }

        pool.Init(currentTrail.trailObjects, true);

        if (currentTrail.isPile)
        {
            Driver.OnBecameRested += StartSpawning;
        }
        else
        {
            Vehicle.onVehicleCrashed += StartSpawning;
            Driver.OnBecameRested += StopSpawning;
            GameOverScreen.onDisplayed += StopSpawning;
        }
    }

    /// <summary>
    /// Uses the same isPile branch as Init, so exactly the handlers that were added are removed.
    /// </summary>
    void OnDisable()
    {
        if (currentTrail == null) return;

        if (currentTrail.isPile)
        {
            Driver.OnBecameRested -= StartSpawning;
        }
        else
        {
            Vehicle.onVehicleCrashed -= StartSpawning;
            Driver.OnBecameRested -= StopSpawning;
            GameOverScreen.onDisplayed -= StopSpawning;
        }
    }

    void StartSpawning()
    {
        driver = GameManager.instance.playerVehicle.myDriver;
        emissionPoint = driver.mainBody.transform;
        
        if (currentTrail.audioFX)
        {
            source.clip = currentTrail.audioFX;
            source.Play();
        }

        if (!currentTrail.isPile) spawningTrail = true;

        // The loop runs on the static instance, so StopSpawning's StopAllCoroutines on that
        // instance ends it.
        if (instance) instance.StartCoroutine(Spawn());
    }

    void StopSpawning()
    {
        if (!currentTrail.isPile) spawningTrail = false;

        if (instance)
        {
            // Deactivating the object also runs OnDisable, which removes the event handlers, so
            // later crash or rest events do not restart spawning.
            instance.gameObject.SetActive(false);
            instance.StopAllCoroutines();
        }
    }

    IEnumerator Spawn()
    {
        // Prevents a second loop while one is already running.
        if (spawning) yield break;

        spawning = true;
        float startTime = Time.time;
        int spawnIndex = 0;

        while (spawning)
        {  
           if (currentTrail.trailObjects.Length > 1)
            {
                if (currentTrail.spawnInOrder)
                {
                     // The index advances before each spawn, so with 3 objects the order is 1, 2,
                     // 0, 1, and so on.
                     spawnIndex = (spawnIndex + 1) % currentTrail.trailObjects.Length;
                }
                else
                {
                    // The integer Range excludes its maximum, so any index into trailObjects can
                    // be picked.
                    spawnIndex = UnityEngine.Random.Range(0, currentTrail.trailObjects.Length);
                }
            }

            // With only one prefab, spawnIndex stays 0.
            GameObject newTrailObj = pool.GetObject(spawnIndex);
            newTrailObj.SetActive(true);
            newTrailObj.transform.rotation = UnityEngine.Random.rotation;
            newTrailObj.transform.position = emissionPoint.position;

            if (currentTrail.scatterValue > 0)
            {
                float sv = currentTrail.scatterValue;
                newTrailObj.transform.position += new Vector3(
                    UnityEngine.Random.Range(-sv, sv),
                    UnityEngine.Random.Range(-sv, sv),
                    UnityEngine.Random.Range(-sv, sv)
                );
            }

            ObjectTrailObject oto = newTrailObj.GetComponent<ObjectTrailObject>();
            oto.Init(this);

            if (currentTrail.isPile)
            {
                newTrailObj.transform.position += Vector3.up * 5.0f;
                // Elapsed time is checked after each spawn, so the object spawned just past the
                // 5-second mark is still placed.
                if (Time.time - startTime > duration) spawning = false;
            }
            else
            {
                if (currentTrail.inheritVelocityScale > 0)
                {
                    newTrailObj.GetComponent<Rigidbody>().velocity = 
                        driver.pelvis.velocity * currentTrail.inheritVelocityScale;
                }
                // StopSpawning clears spawningTrail, and the loop ends at its next check.
                if (!spawningTrail) spawning = false;
            }

            // For example, objPerSecond 4 waits 0.25 s between spawns.
            yield return new WaitForSeconds(1.0f / currentTrail.objPerSecond);
        }

        StopSpawning();
    }
}
