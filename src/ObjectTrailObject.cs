/*
 * One object spawned by ObjectTrail. Init sends it straight back to the pool if there is no ground
 * beneath it. Otherwise it picks a random mesh, randomizes its size and grows the mesh from zero.
 * With a lifeTime other than -1 it waits, shrinks and releases itself, unless the driver has come
 * to rest, in which case it stays.
 */
using UnityEngine;

public class ObjectTrailObject : MonoBehaviour
{
    [Tooltip("The time until the object despawns. A value of -1 denotes no despawn.")]
    public float lifeTime = -1.0f;
    public float scalingSpeed;
    [Range(0,1)]
    public float scaleVariance;
    public Mesh[] meshVariants;

    Transform xForm;
    Transform meshRoot;
    ObjectTrail trail;

    void Awake()
    {
        xForm = transform;
        meshRoot = xForm.Find("Mesh");
    }

        
    public void Init(ObjectTrail t)
    {
        trail = t;

        if (!Physics.Raycast(xForm.position, Vector3.down))
        {
            trail.pool.ReleaseObject(gameObject);
            return;
        }

        // The mesh is set on the "Mesh" child, whose scale is what grows and shrinks.
        meshRoot.GetComponent<MeshFilter>().mesh = meshVariants[UnityEngine.Random.Range(0,meshVariants.Length)];

        if (scaleVariance > 0)
        {
            float scale = xForm.localScale.x * scaleVariance;
            // The size varies around the current x scale. For example, x = 1 and scaleVariance 0.2
            // give a uniform scale between 0.8 and 1.2.
            xForm.localScale = Vector3.one * (xForm.localScale.x + UnityEngine.Random.Range(-scale,scale));
        }

        StartCoroutine(ScaleIn());
    }

    System.Collections.IEnumerator ScaleIn()
    {
        float t = 0.0f;
        while (t < 1.0f)
        {
            // The growth takes 1 / scalingSpeed seconds; t can slightly overshoot 1 on the last
            // frame.
            t += Time.deltaTime * scalingSpeed;
            meshRoot.localScale = Vector3.one * t;
            yield return null;
        }
        if (lifeTime > -1.0f)
        {
            yield return new WaitForSeconds(lifeTime);
            StartCoroutine(ScaleOut());
        }
    }

    System.Collections.IEnumerator ScaleOut()
    {
        // Once the driver is rested, the object stays at full size and is not returned to the
        // pool.
        if (trail.driver.rested) yield break;

        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime * scalingSpeed;
            meshRoot.localScale = Vector3.one * (1.0f - t);
            yield return null;
        }

        trail.pool.ReleaseObject(gameObject);
    }

}
