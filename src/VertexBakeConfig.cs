/*
 * Keeps, per theme, a dictionary of baked mesh arrays keyed by bake name, and moves it to and from
 * a FileCache file named after the theme. Load switches theme, destroying the previous meshes and
 * reading the theme's cached file if the cache loads it; otherwise it starts an empty set that
 * AddMeshes fills and Save writes back. Every enabled instance registers in a static set so
 * SaveAllBakes and UnloadAllBakes can reach all of them, and OnEnable also builds a
 * material-to-source index over bakeGroups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

// Load/store a collection of serialized meshes as an aggregated file
[CreateAssetMenu( fileName="VertexBakeConfig" )]
public class VertexBakeConfig : ScriptableObject {
    static HashSet<VertexBakeConfig> configs = new HashSet<VertexBakeConfig>();

    [Serializable]
    public class BakeSource {
        public Material material;
        [Tooltip("Bake in lighting.")]
        public bool light;
        [Tooltip("Bake in material tint colour.")]
        public bool tint;
        [Tooltip("Bake in uv offset from material.")]
        public bool offsetUVs;
    }

    [Serializable]
    public class BakeTarget {
        public Material material;
        public bool outputColors;
        public bool outputNormals;
        public bool outputUVs;
    }

    [Serializable]
    public class BakeGroup {
        public BakeSource[] sources;
        public BakeTarget target;

        public VertexChannels GetOutputChannels() {
            VertexChannels channels = VertexChannels.None;
            if (target.outputColors) channels |= VertexChannels.Colors;
            if (target.outputNormals) channels |= VertexChannels.Normals;
            if (target.outputUVs) channels |= VertexChannels.UVs;
            return channels;
        }
    }

    public static void SaveAllBakes() {
        foreach(var bake in configs) {
            if(!bake.IsSaved())
                bake.Save();
        }
    }

    public static void UnloadAllBakes() {
        foreach(var bake in configs)
            bake.Unload();
    }

    [Tooltip("Changing this value will cause cached bakes to be rebuilt.")]
    public string cacheVersion;
    public BakeGroup[] bakeGroups;
    FileCache cache;

    string currentTheme;
    Dictionary<string, Mesh[]> bakedMeshes;
    bool meshesSaved;

    /// <summary>
    /// Packs the group index into the high 16 bits and the source index into the low 16; e.g. group
    /// 2, source 5 is stored as 131077.
    /// </summary>
    Dictionary<Material, int> srcLookup;

    // --

    public string GetCurrentTheme() { return currentTheme; }
    
    public bool IsSaved() { return meshesSaved; }

    /// <summary>
    /// Materials absent from every group yield -1 for both outputs.
    /// </summary>
    public void GetBakeSource(Material mat, out int group, out int source) {
        int lookup;
        if(srcLookup.TryGetValue(mat, out lookup)) {
            group = lookup >> 16;
            source = lookup & 0xFFFF;
        } else {
            group = -1;
            source = -1;
        }
    }

    // --

    void OnEnable() {
        if(bakedMeshes == null) {
            currentTheme = null;
            meshesSaved = false;
        }
        // Without a cacheVersion no FileCache exists, and Load always falls back to an empty set.
        if(!string.IsNullOrEmpty(cacheVersion) && cache == null) {
            cache = new FileCache(this.name, cacheVersion);
        }

        configs.Add(this);

        srcLookup = new Dictionary<Material, int>();
        if(bakeGroups == null) return;
        for(int i=0; i<bakeGroups.Length; ++i) {
            int blobbedIndices = (int)(i << 16);
            var src = bakeGroups[i].sources;
            if(src == null) continue;
            for(int j=0; j<src.Length; ++j) {
                // Dictionary.Add throws if the same material appears in two sources, within one
                // group or across groups.
                srcLookup.Add(src[j].material, blobbedIndices + j);
            }
        }
    }

    void OnDestroy() {
        Unload();
        configs.Remove(this);
    }

    // --

    void SaveMeshes(Stream output) {
        BinaryWriter bin = new BinaryWriter(output);
        bin.Write(bakedMeshes.Count);
        foreach(var kv in bakedMeshes) {
            bin.Write(kv.Key);
            var value = kv.Value;
            // The per-bake mesh count is written as a single byte, and a null entry as a lone zero
            // character instead of a mesh record.
            bin.Write((byte)value.Length);
            foreach(var mesh in value) {
                if(mesh != null) {
                    var attribs = VertexFilteredMeshInfo.FromMesh(mesh);
                    attribs.Write(bin);
                } else {
                    bin.Write('\0');
                }
            }
        }
    }

    bool LoadMeshes(Stream input) {
        BinaryReader bin = new BinaryReader(input);
        int count = bin.ReadInt32();
        // Rejects headers claiming no entries or more than 1024 before allocating anything.
        if(count <= 0 || count > 1024) return false;

        var readMesh = new VertexFilteredMeshInfo();
        var bakeNames = new string[count];
        var data = new Mesh[count][];
        for(int i=0; i<count; ++i) {
            bakeNames[i] = bin.ReadString();
            int meshCount = bin.ReadByte();
            data[i] = new Mesh[meshCount];
            for(int j=0; j<meshCount; ++j) {
                // A mesh record begins with MAGIC_NONCE0, whose first little-endian byte is not
                // zero, so a zero here marks a null slot.
                if(bin.PeekChar() == '\0') {
                    bin.ReadChar();
                } else {
                    if(!readMesh.Read(bin)) return false; // Failed to read
                    data[i][j] = readMesh.ToMesh();
                }
            }
        }

        // bakedMeshes is replaced only after every entry has been read, so a failed read leaves it
        // as it was.
        bakedMeshes = new Dictionary<string, Mesh[]>(count);
        for(int i=0; i<count; ++i)
            bakedMeshes.Add(bakeNames[i], data[i]);
        return true;
    }

    // --

    public void Unload(string unlessTheme = null) {
        // With the default null argument an already unloaded config returns at once; passing a
        // theme name keeps that theme's meshes loaded.
        if(currentTheme == unlessTheme) return;

        if(bakedMeshes != null) {
            foreach(var bakedMesh in bakedMeshes) {
                if(bakedMesh.Value != null) {
                    foreach(var mesh in bakedMesh.Value)
                        Destroy(mesh);
                }
            }
        }
        currentTheme = null;
        bakedMeshes = null;
        meshesSaved = false;
    }

    public void Load(string themeName) {
        if(themeName == this.currentTheme) return;
        Unload();

        // The theme name plus .vfm names the cache file; on success LoadMeshes has already filled
        // bakedMeshes.
        if(cache != null && cache.Load(themeName + ".vfm", this.LoadMeshes)) {
            meshesSaved = true;
            currentTheme = themeName;
            return;
        }

        Unload();
        // Fallback: an empty, unsaved set for this theme that AddMeshes fills.
        this.bakedMeshes = new Dictionary<string, Mesh[]>();
        this.currentTheme = themeName;
    }

    public void Save() {
        if(currentTheme == null || cache == null) return;
        // Nothing is stored if no cache exists because cacheVersion is empty, though Load leaves
        // currentTheme set even then.
        cache.Store(currentTheme + ".vfm", this.SaveMeshes);
        meshesSaved = true;
    }

    public void AddMeshes(string themeName, string bakeName, Mesh[] meshes) {
        // Dictionary.Add throws on a bake name already present in the current theme.
        bakedMeshes.Add(bakeName, meshes);
        meshesSaved = false;
    }

    public bool TryGetMeshes(string themeName, string bakeName, out Mesh[] meshes) {
        // A null theme reads from the current set; a different theme triggers Load, which destroys
        // the meshes of the theme being replaced.
        if(themeName != null && themeName != this.currentTheme)
            Load(themeName);
        return bakedMeshes.TryGetValue(bakeName, out meshes);
    }
}
