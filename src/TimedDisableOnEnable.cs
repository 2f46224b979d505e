/*
 * Each enable schedules this object to return to its pool, or simply deactivate, after delay
 * seconds of scaled time. Deactivating it earlier stops the pending coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedDisableOnEnable : MonoBehaviour
{

    public float delay = 2;
    [System.NonSerialized]
    public ObjectPool pool;
    void OnEnable()
    {
        StartCoroutine(DelayedDisable());
    }

    IEnumerator DelayedDisable()
    {
        yield return new WaitForSeconds(delay);
        if (pool != null)
        {
            pool.ReleaseObject(this.gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }


    }
}
