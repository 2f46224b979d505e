/*
 * Holds a string Key in the inspector; Start does nothing.
 */
using UnityEngine;

public class ShowSpecificInterstitial : MonoBehaviour
{
    public string Key;

    void Start()
    {

    }
}
