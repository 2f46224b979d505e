/*
 * Converts one mesh's first submesh to and from a compact binary record for the bake cache.
 * FromMesh and ToMesh move data between a Mesh and the public arrays, treating empty channels as
 * absent, and GetChannels derives the channel mask from which arrays are set. Write emits a start
 * marker, the name, the counts, the mask, 16-bit indices and the present channels, then a check
 * value; Read validates the same layout and returns false on a mismatch.
 */
using System;
using UnityEngine;
using System.IO;

// Flattened Serializable version of Mesh
// Channel data is Little-Endian
public class VertexFilteredMeshInfo {
    public string               name;
    public int[]                indicies;
    public Vector3[]            positions;
    public Color32[]            colors;
    public Vector3[]            normals;
    public Vector2[]            uvs;

    /// <summary>
    /// Start-of-record markers; a record carrying the old one makes Read throw rather than return
    /// false.
    /// </summary>
    const uint                  MAGIC_NONCE0_OLD = 0x0856F6CB;
    const uint                  MAGIC_NONCE0 = 0xF8EC90A8;
    /// <summary>
    /// XORed with the record's byte length after the name to form the trailing check value.
    /// </summary>
    const uint                  MAGIC_NONCE1 = 0xDA38E6BF;
    
    public void Clear() {
        name = null;
        indicies = null;
        positions = null;
        colors = null;
        normals = null;
        uvs = null;
    }

    // Write all data into a new mesh
    public Mesh ToMesh() {
        var mesh = new Mesh();
        mesh.name = name;
        mesh.vertices = positions;
        if (colors != null)
            mesh.colors32 = colors;
        if (normals != null)
            mesh.normals = normals;
        if (uvs != null)
            mesh.uv = uvs;
        mesh.SetIndices(indicies, MeshTopology.Triangles, 0);
        mesh.RecalculateBounds();
        // Passing true releases the CPU-side copy, so the vertex arrays of the returned mesh
        // cannot be read from script afterwards.
        mesh.UploadMeshData(true);
        return mesh;
    }

    // Initialise from a mesh
    public static VertexFilteredMeshInfo FromMesh(Mesh mesh, VertexChannels channels = VertexChannels.All) {
        var meshInfo = new VertexFilteredMeshInfo();
        meshInfo.name = mesh.name;
        // Only the indices of submesh 0 are kept.
        meshInfo.indicies = mesh.GetIndices(0);
        meshInfo.positions = mesh.vertices;
        meshInfo.colors = null;
        meshInfo.normals = null;
        meshInfo.uvs = null;
        if ((channels & VertexChannels.Colors) != 0) {
            var meshColors = mesh.colors32;
            meshInfo.colors = (meshColors == null || meshColors.Length == 0) ? null : meshColors;
        }
        if ((channels & VertexChannels.Normals) != 0) {
            var meshNormals = mesh.normals;
            meshInfo.normals = (meshNormals == null || meshNormals.Length == 0) ? null : meshNormals;
        }
        if ((channels & VertexChannels.UVs) != 0) {
            var meshUVs = mesh.uv;
            meshInfo.uvs = (meshUVs == null || meshUVs.Length == 0) ? null : meshUVs;
        }
        return meshInfo;
    }

    // Get vertex channels that are valid
    public VertexChannels GetChannels() {
        VertexChannels channels = 0;
        if (colors != null) channels |= VertexChannels.Colors;
        if (normals != null) channels |= VertexChannels.Normals;
        if (uvs != null) channels |= VertexChannels.UVs;
        return channels;
    }

    // Serialize the data into binary
    public void Write(BinaryWriter bin) {
        bin.Write(MAGIC_NONCE0);
        bin.Write(name);

        // Both the check value and Read's size test measure from here, just after the name.
        uint baseAddr = (uint)bin.BaseStream.Position;

        VertexChannels meshChannels = GetChannels();
        bin.Write(indicies.Length);        // 4 * 1 = 4
        bin.Write(positions.Length);       // 4 * 1 = 4
        bin.Write((ushort)meshChannels);   // 1 * 2 = 2
        foreach(var i in indicies)
            bin.Write((ushort)i);        // 2 * x = 2x

        WriteVector3Array(bin, positions); // 12y
        if ((meshChannels & VertexChannels.Colors) != 0)
            WriteColor32Array(bin, colors);// 3y
        if ((meshChannels & VertexChannels.Normals) != 0)
            WriteVector3Array(bin, normals);// 12y
        if ((meshChannels & VertexChannels.UVs) != 0)
            WriteVector2Array(bin, uvs);   // 8y

        uint endAddr = (uint)bin.BaseStream.Position;
        bin.Write(MAGIC_NONCE1 ^ (endAddr - baseAddr));
    }

    // Read in a binary blob
    public bool Read(BinaryReader bin) {
        Clear();
        uint magic0 = bin.ReadUInt32();
        // Old-format data throws instead of returning false, and the message asks for a new cache
        // version.
        if(magic0 == MAGIC_NONCE0_OLD) throw new System.Exception("Old format mesh bake! Change your cache version!");
        if(magic0 != MAGIC_NONCE0) return false;

        name = bin.ReadString();

        uint baseAddr = (uint)bin.BaseStream.Position;
        int indexCount = bin.ReadInt32();
        int vertexCount = bin.ReadInt32();
        var chan = (VertexChannels)bin.ReadUInt16();

        // Records with no indices or no vertices are rejected.
        if (indexCount <= 0 || vertexCount <= 0) return false;

        int totalVertexBytes = 12;
        if ((chan & VertexChannels.Colors) != 0)  totalVertexBytes += 3;
        if ((chan & VertexChannels.Normals) != 0) totalVertexBytes += 12;
        if ((chan & VertexChannels.UVs) != 0)     totalVertexBytes += 8;

        // The extra 3 ints and a ushort cover the two counts, the mask and the trailing check;
        // e.g. 6 indices and 4 vertices with colours and normals need 12 + 4 × 27 + 14 = 134 bytes
        // past baseAddr.
        int expectedEnd = (int)baseAddr +
                        indexCount * sizeof(ushort) +
                        vertexCount * totalVertexBytes +
                        3 * sizeof(int) + sizeof(ushort);

        // Compares against the stream's total length, so truncated data fails before any array is
        // allocated.
        if (bin.BaseStream.Length < expectedEnd) {
            return false;
        }

        indicies  = new int[indexCount];
        for (int i = 0; i < indexCount; ++i)
            indicies[i] = (int)bin.ReadUInt16();

        positions = ReadVector3Array(bin, vertexCount);
        if ((chan & VertexChannels.Colors) != 0)  colors  = ReadColor32Array(bin, vertexCount);
        if ((chan & VertexChannels.Normals) != 0) normals = ReadVector3Array(bin, vertexCount);
        if ((chan & VertexChannels.UVs) != 0)     uvs     = ReadVector2Array(bin, vertexCount);

        uint endAddr = (uint)bin.BaseStream.Position;
        uint checksum = bin.ReadUInt32();
        // A length mismatch means the counts or channel layout read here do not agree with what
        // was written.
        if (checksum != (MAGIC_NONCE1 ^ (endAddr - baseAddr))) {
            return false;
        }
        return true;
    }

    internal void WriteVector2Array(BinaryWriter bin, Vector2[] vecs) {
        foreach(var v in vecs) {
            bin.Write(v.x);
            bin.Write(v.y);
        }
    }

    internal Vector2[] ReadVector2Array(BinaryReader bin, int count) {
        var outV2 = new Vector2[count];
        for(int i=0; i<count; ++i) {
            outV2[i].x = bin.ReadSingle();
            outV2[i].y = bin.ReadSingle();
        }
        return outV2;
    }

    internal void WriteVector3Array(BinaryWriter bin, Vector3[] vecs) {
        foreach(var v in vecs) {
            bin.Write(v.x);
            bin.Write(v.y);
            bin.Write(v.z);
        }
    }

    internal Vector3[] ReadVector3Array(BinaryReader bin, int count) {
        var outV3 = new Vector3[count];
        for(int i=0; i<count; ++i) {
            outV3[i].x = bin.ReadSingle();
            outV3[i].y = bin.ReadSingle();
            outV3[i].z = bin.ReadSingle();
        }
        return outV3;
    }

    internal void WriteColor32Array(BinaryWriter bin, Color32[] cols) {
        foreach(var c in cols) {
            bin.Write(c.r);
            bin.Write(c.g);
            bin.Write(c.b);
        }
    }

    internal Color32[] ReadColor32Array(BinaryReader bin, int count) {
        var outCol = new Color32[count];
        for(int i=0; i<count; ++i) {
            outCol[i].r = bin.ReadByte();
            outCol[i].g = bin.ReadByte();
            outCol[i].b = bin.ReadByte();
            // Alpha is not stored, so every read colour is opaque.
            outCol[i].a = 255;
        }
        return outCol;
    }
}
