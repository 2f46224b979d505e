/*
 * Sets a list of objects active or inactive when a collider with the chosen tag enters this
 * trigger. It can also hide them each time this component is enabled.
 */
using UnityEngine;

public class TriggerEnable : MonoBehaviour
{
    public string triggeredByTag = "Player";
    public bool setEnabled = true;
    public bool disableOnStart = false;
    public GameObject[] objectsToEnable;

    void OnEnable()
    {
        if(disableOnStart)
        {
            foreach (GameObject g in objectsToEnable)
            {
                g.SetActive(false);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag != triggeredByTag)
        {
            return;
        }
        foreach (GameObject g in objectsToEnable)
        {

            g.SetActive(setEnabled);
        }
    }
}
