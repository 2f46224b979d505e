using UnityEngine;

/// <summary>
/// Empty component; it only has an empty Start.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
}
