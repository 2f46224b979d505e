/*
 * Component that only stores an integer touchID for other scripts.
 */
using UnityEngine;

public class Touchable : MonoBehaviour
{
    public int touchID;
}
