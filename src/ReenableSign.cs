/*
 * Reactivates the assigned sign object every time this component is enabled.
 */
using UnityEngine;

public class ReenableSign : MonoBehaviour {
    public GameObject sign;

    void OnEnable()
    {
        sign.SetActive(true);
    }
}
