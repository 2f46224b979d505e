/*
 * Deactivates its own GameObject when self is true, otherwise the assigned theObject.
 */
using UnityEngine;

public class AE_DisableObject : MonoBehaviour
{
    public bool self = true;
    public GameObject theObject;

    public void DisableObject()
    {
        if(self){
            gameObject.SetActive(false);
            return;
        }

        theObject.SetActive(false);
    }
}
