/*
 * Bit-flag ushort enum; All sets every bit, so it includes each channel.
 */
using UnityEngine;

[System.Flags]
public enum VertexChannels:ushort
{
    None = 0,
    Colors = 2,
    Normals = 4,
    UVs=4*4,
    All = ushort.MaxValue
}
