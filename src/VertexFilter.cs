/*
 * Recolours and merges meshes using colour filters selected by a rule grammar. LoadFilters lazily
 * loads the rules and the VertexFilterSettings assets into static fields that the public entry
 * points rely on. ApplyColorFilters expands a mesh's rule into a list of filters and rewrites
 * vertex colours in HSV space, with an optional snow pass on upward normals. RebakeMesh clones one
 * mesh with filtered colours and caches the clone by name, while BakeMesh, CreateSkinnedMesh and
 * CombineSkinnedMeshes concatenate several meshes into one single-submesh triangle mesh, filtering
 * colours on the way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VertexFilter {
    /// <summary>
    /// Clones made by RebakeMesh, keyed by source mesh name plus _rebake.
    /// </summary>
    static Dictionary<string, Mesh> rebakedMeshes;
    static Dictionary<string, VertexFilterSettings> filters;
    static GenerationRules rules;
    /// <summary>
    /// Logic-state bits for the snow symbol, tested by FilterNeedsNormals.
    /// </summary>
    static int snowState;

    /// <summary>
    /// Rules and filters are each loaded once; later calls return after the null checks.
    /// </summary>
    static void LoadFilters() {
        if(rules == null) {
            rules = GenerationRules.FromResource("Common/VertexFilters/filter_rules");
            snowState = rules.GetLogicState(new string[] { "snow" });
        }
        if(filters != null) return;

        filters = new Dictionary<string, VertexFilterSettings>();
        var filterSets = Resources.LoadAll<VertexFilterSettings>("Common/VertexFilters");
        foreach(var filter in filterSets) {
            string name = filter.name;
            // Strips a trailing Filter from asset names, so an asset named SnowFilter is looked up
            // as Snow; two assets reducing to the same key make Add throw.
            if(name.EndsWith("Filter"))
                name = name.Remove(name.Length - 6);
            filters.Add(name, filter);
        }
    }

    /// <summary>
    /// Turns a list of symbol names into the rule set's bitmask, later passed as flags or
    /// rulesState.
    /// </summary>
    public static int GetFlags(string[] inStrs) {
        LoadFilters();
        return rules.GetLogicState(inStrs);
    }

    /// <summary>
    /// True when the flags contain any snow bit; snow is the only filter step that reads normals.
    /// </summary>
    public static bool FilterNeedsNormals(int flags) {
        return (flags & snowState) != 0;
    }

    /// <summary>
    /// Needs LoadFilters to have run, since it reads the static rules and filters without loading
    /// them. colors is changed in place; normals may be null, which only disables the snow pass.
    /// </summary>
    public static void ApplyColorFilters(string name, int rulesState, Color[] colors, Vector3[] normals) {
        if(colors == null) return;

        ProductionRule rule;
        // Meshes without a rule of their own name use the rule named Default.
        var filterName = rules.TryGetRule(name, out rule) ? name : "Default";

        // The producer expands that rule under rulesState; each symbol it yields names a filter,
        // or Snow, until it returns null.
        var sequence = new SequenceProducer(rules, filterName, null, rulesState);
        var matchingFilters = new List<VertexFilterSettings>();

        bool filterSnow = false;
        int preserveVal = 0x0;
        while(true) {
            var l = sequence.GetNextSymbol();
            if(l == null) break;
            if(l == "Snow") {
                filterSnow = (normals != null);
                continue;
            }
            // A leading '+' lets later filters also apply after this one matches. Bit i of
            // preserveVal belongs to matchingFilters[i], so at most 32 filters can be tracked.
            // An empty symbol would throw here.
            if(l[0] == '+') {
                preserveVal |= (1 << matchingFilters.Count);
                l = l.Substring(1);
            }
            VertexFilterSettings filter;
            if(filters.TryGetValue(l, out filter))
                matchingFilters.Add(filter);
        }

        // Returns before the vertex loop when no filter matched, even if Snow was requested.
        if(matchingFilters.Count == 0) return;

        for(int i=0; i<colors.Length; ++i) {
            float h, s, v;
            Color.RGBToHSV(colors[i], out h, out s, out v);
            // Filters are tried in the order the rule produced them; the first match ends the
            // search unless its preserve bit is set, in which case the adjusted HSV is tested
            // against the following filters.
            for(int j=0; j<matchingFilters.Count; ++j) {
                var match = matchingFilters[j];
                if(match.Matches(h, s, v)) {
                    match.ApplyHSV(ref h, ref s, ref v);
                    if((preserveVal & (1 << j)) == 0) break;
                }
            }
            colors[i] = Color.HSVToRGB(h, s, v);

            if(filterSnow) {
                // For a unit normal, y above 0.5 means it lies within 60 degrees of straight up.
                if(normals[i].y > 0.5f) {
                    // Apply snow effects
                    float val = Mathf.GammaToLinearSpace(colors[i].r) +
                                Mathf.GammaToLinearSpace(colors[i].g) +
                                Mathf.GammaToLinearSpace(colors[i].b);
                    // Averages the linear channels, returns to gamma and brightens by half; a mid
                    // grey of 0.5 gives 0.75 with blue 0.8, a slightly blue white.
                    val = Mathf.LinearToGammaSpace( val / 3.0f) * 1.5f;
                    colors[i] = new Color( val, val, val * 0.8f + 0.2f );
                }
            }
        }
    }

    /// <summary>
    /// Replaces filter.sharedMesh with a filtered copy. The cache is keyed only by mesh name, so a
    /// later call for the same name reuses the first copy whatever flags it is given.
    /// </summary>
    public static void RebakeMesh(MeshFilter filter, int flags) {
        LoadFilters();

        var suffix = "_rebake";

        if(rebakedMeshes == null) {
            // Init dict
            rebakedMeshes = new Dictionary<string, Mesh>();
        } else if(rebakedMeshes.ContainsKey(filter.sharedMesh.name + suffix)) {
            // Swap cloned mesh
            filter.sharedMesh = rebakedMeshes[filter.sharedMesh.name + suffix];
            return;
        }

        var originalMesh = filter.sharedMesh;
        // Colours and normals are fetched as arrays so ApplyColorFilters can edit them before they
        // are assigned to the clone.
        var normals = originalMesh.normals;
        var colors = originalMesh.colors;
        ApplyColorFilters(originalMesh.name, flags, colors, normals);
        var mesh = new Mesh();
        mesh.name = originalMesh.name + suffix;
        // Only positions, normals, colours and per-submesh indices with their topology are copied
        // to the clone.
        mesh.vertices = originalMesh.vertices;
        mesh.normals = normals;
        mesh.colors = colors;
        mesh.subMeshCount = originalMesh.subMeshCount;
        for(int i=0; i<originalMesh.subMeshCount; ++i)
            mesh.SetIndices(originalMesh.GetIndices(i), originalMesh.GetTopology(i), i);
        mesh.UploadMeshData(false);
        rebakedMeshes.Add(mesh.name, mesh);
        filter.sharedMesh = mesh;
    }

    /// <summary>
    /// Merges the instances into one triangle mesh, each instance's vertices moved by its
    /// transform, writing only the channels requested. instance.subMeshIndex picks the entry of
    /// sources whose UV offset, tint and lighting flags apply to that instance. Reuses uberMesh if
    /// one is given.
    /// </summary>
    public static Mesh BakeMesh(CombineInstance[] instances, VertexBakeConfig.BakeSource[] sources,
    							VertexChannels channels = VertexChannels.Colors, int flags = 0,
                                LightBakeParams lightParams = null, Mesh uberMesh = null) {
        LoadFilters();

        // Get total vertex count
        int totalVerts = 0;
        uint totalIndices = 0;
        foreach(var i in instances) {
            totalVerts += i.mesh.vertexCount;
            for(int j=0; j<i.mesh.subMeshCount; ++j)
                totalIndices += i.mesh.GetIndexCount(j);
        }
        // Returns null above 65000 vertices, keeping indices within the 16-bit range that
        // VertexFilteredMeshInfo.Write stores.
        if(totalVerts > 65000) return null;

        var positions   = new Vector3[totalVerts];
        var normals     = (channels & VertexChannels.Normals) != 0 ? new Vector3[totalVerts] : null;
        var colors      = (channels & VertexChannels.Colors) != 0 ? new Color[totalVerts] : null;
        var uvs         = (channels & VertexChannels.UVs) != 0 ? new Vector2[totalVerts] : null;

        var indicies    = new int[totalIndices];

        int       offsetV = 0;
        int       offsetI = 0;
        foreach(var instance in instances) {
            Matrix4x4 toWorld  = instance.transform;
            var       numVert  = instance.mesh.vertexCount;
            var       verts    = instance.mesh.vertices;
            // Unity returns the normals as a copy, so transforming them in place leaves the source
            // mesh unchanged; the transformed array also feeds the snow and lighting steps.
            var       norms    = instance.mesh.normals;

            for(int i=0; i<numVert; i++)
                positions[ offsetV + i ] = toWorld.MultiplyPoint( verts[ i ] );
            if(norms != null) {
                for(int i=0; i<norms.Length; ++i)
                    norms[i] = toWorld.MultiplyVector( norms[ i ] ).normalized;
            }
            if(normals != null)
                norms.CopyTo( normals, offsetV );
            if(uvs != null) {
                var meshUV = instance.mesh.uv;
                // Each UV is multiplied by the material's texture scale and then shifted by its
                // offset, e.g. (0.5, 0.5) with scale 2 and offset 0.1 becomes (1.1, 1.1).
                if(sources[instance.subMeshIndex].offsetUVs) {
                    var mat = sources[instance.subMeshIndex].material;
                    Vector2 ofs = mat.mainTextureOffset;
                    Vector2 scale = mat.mainTextureScale;
                    for(int i=0; i<meshUV.Length; ++i) {
                        meshUV[i].Scale( scale );
                        meshUV[i] += ofs;
                    }
                }
                meshUV.CopyTo( uvs, offsetV );
            }

            if(colors != null) {
                var meshCols = instance.mesh.colors;
                // Missing colours, or a colour array of the wrong length, are treated as all white
                // so tint, filters and lighting still have a base.
                if(meshCols == null || meshCols.Length != numVert) {
                    meshCols = new Color[numVert];
                    for(int i=0; i<numVert; ++i) meshCols[i] = Color.white;
                }

                if(sources[instance.subMeshIndex].tint) {
                    var tint = sources[instance.subMeshIndex].material.color;
                    for(int i=0; i<numVert; ++i)
                        meshCols[i] *= tint;
                }
                // Colour filters run only for non-zero flags, after tinting and before lighting.
                if(flags != 0)
                    ApplyColorFilters(instance.mesh.name, flags, meshCols, norms);
                if(lightParams != null && sources[instance.subMeshIndex].light) {
                    for(int i=0; i<numVert; ++i)
                        meshCols[i] *= lightParams.CalcLighting(norms[i]);
                }

                meshCols.CopyTo( colors, offsetV );
            }

            // A negative determinant means the transform mirrors the mesh, which would flip each
            // triangle's facing; swapping the second and third index of every triangle restores
            // it.
            bool reverseWinding = (0.0f > toWorld.determinant);
            for(int k=0; k<instance.mesh.subMeshCount; k++) {
                var ids = instance.mesh.GetIndices(k);
                // Indices are shifted by the vertices already written; e.g. after a 100-vertex
                // first instance, index 0 of the second becomes 100.
                for(int i=0; i<ids.Length; ++i) ids[i] += offsetV;
                if(reverseWinding) {
                    for(int i=0; i<ids.Length; i+=3) {
                        var tmp = ids[i+1];
                        ids[i+1] = ids[i+2];
                        ids[i+2] = tmp;
                    }
                }
                // All submeshes of all instances end up in submesh 0 of the result.
                ids.CopyTo(indicies, offsetI);
                offsetI += ids.Length;
            }
            offsetV += numVert;
        }

        if(uberMesh == null)
            uberMesh = new Mesh();
        else uberMesh.Clear(false);

        uberMesh.vertices = positions;
        if(normals != null)
            uberMesh.normals = normals;
        if(colors != null)
            uberMesh.colors = colors;
        if(uvs != null)
            uberMesh.uv = uvs;
        uberMesh.SetIndices(indicies, MeshTopology.Triangles, 0);
        uberMesh.RecalculateBounds();
        uberMesh.UploadMeshData(false);
        return uberMesh;
    }

    /// <summary>
    /// Builds a skinned mesh with one bone per instance: every vertex of instance x is bound to
    /// bone x with weight 1. ApplyColorFilters runs for every instance, whatever the flags.
    /// </summary>
    public static Mesh CreateSkinnedMesh(CombineInstance[] instances, int flags) {
        LoadFilters();
        
        // Get total vertex count
        int totalVerts = 0;
        foreach(var i in instances)
            totalVerts += i.mesh.vertexCount;

        var positions   = new Vector3[totalVerts];
        var normals     = new Vector3[totalVerts];
        var colors      = new Color[totalVerts];
        var weights     = new BoneWeight[totalVerts];

        var indices     = new List<int>();

        int       offsetV = 0;
        for(int x=0; x<instances.Length; ++x) {
            var instance = instances[x];
            Matrix4x4 toWorld  = instance.transform;
            var       numVert  = instance.mesh.vertexCount;
            var       verts    = instance.mesh.vertices;
            // Each instance mesh needs colours and normals for every vertex, since they are
            // indexed per vertex below.
            var       meshCols  = instance.mesh.colors;
            var       norms    = instance.mesh.normals;

            if(norms != null) {
                for(int i=0; i<norms.Length; ++i)
                    norms[i] = toWorld.MultiplyVector( norms[ i ] ).normalized;
            }

            ApplyColorFilters(instance.mesh.name, flags, meshCols, norms);

            for(int i=0; i<numVert; i++) {
                positions[offsetV + i] = toWorld.MultiplyPoint(verts[i]);
                normals[offsetV + i] = norms[i];
                colors[offsetV + i] = meshCols[i];
                weights[offsetV + i].boneIndex0 = x;
                weights[offsetV + i].weight0 = 1.0f;
            }

            bool reverseWinding = (0.0f > toWorld.determinant);
            for(int k=0; k<instance.mesh.subMeshCount; k++) {
                var ids = instance.mesh.GetIndices(k);
                for(int i=0; i<ids.Length; ++i) ids[i] += offsetV;
                if(reverseWinding) {
                    for(int i=0; i<ids.Length; i+=3) {
                        var tmp = ids[i+1];
                        ids[i+1] = ids[i+2];
                        ids[i+2] = tmp;
                    }
                }
                indices.AddRange(ids);
            }
            offsetV += numVert;
        }

        var mesh = new Mesh {
            vertices = positions,
            normals = normals,
            colors = colors,
            boneWeights = weights
        };
        // Each bind pose is the inverse of its instance matrix, so a bone placed at that matrix
        // leaves its vertices where they were baked.
        mesh.bindposes = Array.ConvertAll(instances, (instance) => instance.transform.inverse);
        mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        mesh.RecalculateBounds();
        mesh.UploadMeshData(false);
        return mesh;
    }

    /// <summary>
    /// Concatenates already skinned meshes without moving their vertices, renumbering bone indices
    /// so each mesh keeps its own bones within one combined bind-pose array. Triangle winding is
    /// left as it is.
    /// </summary>
    public static Mesh CombineSkinnedMeshes(Mesh[] meshes, int flags) {
        LoadFilters();
        
        // Get total vertex count
        int totalVerts = 0;
        foreach(var mesh in meshes)
            totalVerts += mesh.vertexCount;

        var bindPoses = Array.ConvertAll(meshes, (mesh) => mesh.bindposes);

        var bindPoseCounts = Array.ConvertAll(bindPoses, (bindPoseSet) => bindPoseSet.Length);
        var offsetBIndex = new int[bindPoseCounts.Length];
        // Running offsets into the combined bones; counts 3, 2 and 4 give offsets 0, 3 and 5 and 9
        // bind poses in total. An empty meshes array throws here.
        offsetBIndex[0] = 0;
        for(int i=1; i<bindPoseCounts.Length; ++i) {
            offsetBIndex[i] = offsetBIndex[i-1] + bindPoseCounts[i-1];
        }

        var bindPosesOut = new Matrix4x4[offsetBIndex[bindPoseCounts.Length-1] + bindPoseCounts[bindPoseCounts.Length-1]];
        for(int i=0; i<meshes.Length; ++i) {
            for(int j=0; j<bindPoseCounts[i]; ++j) {
                bindPosesOut[offsetBIndex[i] + j] = bindPoses[i][j];
            }
        }

        var positions   = new Vector3[totalVerts];
        var normals     = new Vector3[totalVerts];
        var colors      = new Color[totalVerts];
        var weights     = new BoneWeight[totalVerts];

        var indices     = new List<int>();

        int offsetV = 0;
        for(int x=0; x<meshes.Length; x++) {
            var mesh = meshes[x];
            var numVert  = mesh.vertexCount;
            var verts    = mesh.vertices;
            var meshCols = mesh.colors;
            var norms    = mesh.normals;
            var meshWeights = mesh.boneWeights;

            ApplyColorFilters(mesh.name, flags, meshCols, norms);

            for(int i=0; i<numVert; i++) {
                positions[offsetV + i] = verts[i];
                normals[offsetV + i] = norms[i];
                colors[offsetV + i] = meshCols[i];
                // All four bone slots are shifted by the mesh's offset, including slots whose
                // weight is zero.
                weights[offsetV + i].boneIndex0 = meshWeights[i].boneIndex0 + offsetBIndex[x];
                weights[offsetV + i].boneIndex1 = meshWeights[i].boneIndex1 + offsetBIndex[x];
                weights[offsetV + i].boneIndex2 = meshWeights[i].boneIndex2 + offsetBIndex[x];
                weights[offsetV + i].boneIndex3 = meshWeights[i].boneIndex3 + offsetBIndex[x];
                weights[offsetV + i].weight0 = meshWeights[i].weight0;
                weights[offsetV + i].weight1 = meshWeights[i].weight1;
                weights[offsetV + i].weight2 = meshWeights[i].weight2;
                weights[offsetV + i].weight3 = meshWeights[i].weight3;
            }

            // Submesh indices are shifted by offsetV and merged into one triangle list, as in
            // BakeMesh.
            for(int k=0; k<mesh.subMeshCount; k++) {
                var ids = mesh.GetIndices(k);
                for(int i=0; i<ids.Length; ++i) ids[i] += offsetV;
                indices.AddRange(ids);
            }
            offsetV += numVert;
        }

        var myMesh = new Mesh {
            vertices    = positions,
            normals     = normals,
            colors      = colors,
            boneWeights = weights,
            bindposes   = bindPosesOut
        };
        myMesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        myMesh.RecalculateBounds();
        myMesh.UploadMeshData(false);
        return myMesh;
    }
}
