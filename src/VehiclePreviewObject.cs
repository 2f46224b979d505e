using UnityEngine;

public class VehiclePreviewObject : ItemPreviewObject
{
    /// <summary>
    /// Shows the vehicle for the given index. It replaces the first child with that vehicle's
    /// prefab, freezes its rigidbody and disables its ability manager so the preview stays still.
    /// </summary>
    public override void Skin(int index)
    {
        // DestroyImmediate removes the old model at once instead of at the end of the frame,
        // before the new one is parented.
        if (transform.childCount > 0) DestroyImmediate(transform.GetChild(0).gameObject);

        Component newCar = Instantiate(
            Resources.Load<GameObject>(VehicleInfoSet.instance.data[index].GetPrefabPath()),
            transform
        ).GetComponent<Vehicle>();

        newCar.transform.localPosition = Vector3.zero;
        newCar.GetComponentInChildren<Rigidbody>().isKinematic = true;
        newCar.GetComponentInChildren<VehicleAbilityManager>().enabled = false;
    }
}
