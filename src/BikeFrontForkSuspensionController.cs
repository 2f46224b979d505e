/*
 * Each frame after physics, the wheel mesh is placed between the lower and upper limit points
 * according to the wheel's suspension position.
 */
using UnityEngine;

public class BikeFrontForkSuspensionController : MonoBehaviour
{
    public Wheel wheel;
    public Transform upperLimit;
    public Transform lowerLimit;
    public Transform wheelMesh;

    void LateUpdate ()
    {
        // Lerp clamps the factor, so 0 puts the mesh at the lower limit, 1 at the upper limit, and
        // values beyond either end stay at that end.
        wheelMesh.position = Vector3.Lerp (lowerLimit.position, upperLimit.position, wheel.suspensionPosition);
    }
}
