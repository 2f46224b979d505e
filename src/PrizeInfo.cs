/*
 * Serializable data holding an index, a set of mesh renderers and a car flag.
 */
using UnityEngine;

[System.Serializable]
public class PrizeInfo
{
    public int index;
    public MeshRenderer[] meshes;
    public bool isCar;
}
