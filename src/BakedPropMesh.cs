/*
 * Replaces a prop's child mesh renderers with one combined mesh per bake group and LOD level,
 * reusing meshes the shared bake config already holds for the same theme and prop name. Awake runs
 * BakeMesh once. BakeMesh first lets every RuleProp child generate its geometry and then marks
 * each one baked. It disables each renderer whose material maps to a bake group and either gathers
 * those meshes into CombineInstance lists or relies on the cached meshes. New meshes are stored
 * back in the config, and a child renderer is built for each baked mesh. If a LODGroup is present,
 * it is rewritten to use them.
 */
using System.Collections.Generic;
using UnityEngine;

public class BakedPropMesh : MonoBehaviour
{
    [SerializeField]
    VertexBakeConfig bakeConfig;

    /// <summary>
    /// Makes sure RuleProp.Generate runs at most once for this component.
    /// </summary>
    bool rulePropsGenerated = false;
    /// <summary>
    /// Makes BakeMesh do its work at most once, however often it is called.
    /// </summary>
    bool meshBaked = false;

    void Awake()
    {
        BakeMesh();
    }

    void GenerateRuleProps()
    {
        if (rulePropsGenerated)
        {
            return;
        }

        rulePropsGenerated = true;
        // The true argument includes inactive children, so rule props under disabled objects are
        // generated too.
        RuleProp[] allProps = GetComponentsInChildren<RuleProp>(true);
        foreach (RuleProp prop in allProps)
        {
            prop.Generate();
        }
    }

    void BakeMesh()
    {
        if (this.meshBaked)
        {
            return;
        }

        this.meshBaked = true;
        GenerateRuleProps();

        Transform root = this.transform;
        string propName = this.gameObject.name;
        // Instantiated copies carry a "(Clone)" suffix, and dropping its 7 characters gives a
        // prefab and its clones the same cache key.
        if (propName.EndsWith("(Clone)"))
        {
            propName = propName.Substring(0, propName.Length - 7);
        }

        // Check bake config for this prop's bake
        Mesh[] bakedMeshes;
        // The code below indexes bakedMeshes as lod * bakeGroups.Length + group, so a cached array
        // must follow that layout.
        bool meshesCached = bakeConfig.TryGetMeshes(ThemeInfo.current.name, propName, out bakedMeshes);

        // Hide our rule props since we're either about to bake them
        // or we're just here to disable meshes and assign pre-baked ones.
        foreach (RuleProp childRuleProp in root.GetComponentsInChildren<RuleProp>(true))
        {
            childRuleProp.isBaked = true;
        }

        LODGroup lg = this.GetComponent<LODGroup>();
        LOD[] lods = null;
        Renderer[][] renderers;
        if (lg != null)
        {
            lods = lg.GetLODs();
            // Each LOD's renderer array becomes one row. Without a LODGroup there is a single row
            // of MeshRenderers, and that row holds active children only because no includeInactive
            // argument is passed.
            renderers = System.Array.ConvertAll(lods, (lod) => { return lod.renderers; });
        }
        else
        {
            renderers = new Renderer[1][] { root.GetComponentsInChildren<MeshRenderer>() };
        }

        // Selector flags are only used when combining, so the theme's state flags are converted
        // only when nothing is cached.
        int selectorFlags = meshesCached ? 0 : VertexFilter.GetFlags(ThemeInfo.current.stateFlags);

        for (int l = 0; l < renderers.Length; l++)
        {
            Renderer[] lodRenderers = renderers[l];

            Matrix4x4 worldToParentSpace = Matrix4x4.identity;
            List<CombineInstance>[] combineSource = null;
            if (!meshesCached)
            {
                // Each source matrix is localToWorld premultiplied by this prop's worldToLocal, so
                // the combined vertices end up in the prop's local space.
                worldToParentSpace = this.transform.worldToLocalMatrix;
                // There is one list per bake group, and each renderer's material chooses its list
                // through GetBakeSource.
                combineSource = new List<CombineInstance>[bakeConfig.bakeGroups.Length];
                for (int i = 0; i < combineSource.Length; i++)
                {
                    combineSource[i] = new List<CombineInstance>();
                }
            }

            foreach (Renderer lodRenderer in lodRenderers)
            {
                if (lodRenderer == null)
                {
                    continue;
                }

                int bakeTarget;
                int bakeSubmesh;
                bakeConfig.GetBakeSource(lodRenderer.sharedMaterial, out bakeTarget, out bakeSubmesh);
                // A negative target means the material is in no bake group, so that renderer stays
                // enabled and untouched.
                if (bakeTarget < 0)
                {
                    continue;
                }

                // Hide current renderer, we're either replacing them with baked versions or setting up
                // renderers to replace with the newly baked ones.
                lodRenderer.enabled = false;

                if (meshesCached)
                {
                    // With cached meshes, disabling the renderer is all that is needed.
                    continue;
                }

                MeshFilter lodMeshFilter = lodRenderer.GetComponent<MeshFilter>();
                CombineInstance componentInstance = new CombineInstance();
                componentInstance.mesh = lodMeshFilter.sharedMesh;
                componentInstance.transform = worldToParentSpace * lodMeshFilter.transform.localToWorldMatrix;
                // Only the submesh chosen by GetBakeSource is combined, not the whole source mesh.
                componentInstance.subMeshIndex = bakeSubmesh;
                combineSource[bakeTarget].Add(componentInstance);
            }

            // If meshes weren't baked, combine against the source data from our rule prop
            if (!meshesCached)
            {
                for (int t = 0; t < bakeConfig.bakeGroups.Length; t++)
                {
                    // A group with no sources in this LOD produces no mesh, and its slot stays
                    // null.
                    if (combineSource[t].Count > 0)
                    {
                        Mesh combinedMesh = null;
                        var target = bakeConfig.bakeGroups[t];
                        var channels = target.GetOutputChannels();
                        combinedMesh = VertexFilter.BakeMesh(combineSource[t].ToArray(), target.sources, channels, selectorFlags, null, combinedMesh);
                        if (combinedMesh == null)
                        {
                            // A null result leaves the slot empty, and the renderer-building loop
                            // skips it too.
                            continue;
                        }

                        combinedMesh.name = $"{propName}_{target.target.material.name}_LOD{l}";

                        // Add newly baked mesh to all meshes for this lod group
                        if (bakedMeshes == null)
                        {
                            // The array is allocated on the first successful bake and sized for
                            // every LOD and group, so unfilled slots stay null.
                            bakedMeshes = new Mesh[renderers.Length * bakeConfig.bakeGroups.Length];
                        }
                        // The layout is row-major: with 3 bake groups, LOD 1 group 2 goes to index
                        // 1 * 3 + 2 = 5.
                        int index = l * bakeConfig.bakeGroups.Length + t;
                        bakedMeshes[index] = combinedMesh;
                    }
                }
            }
        }

        // Append all baked meshes for this prop to our config so
        // any future instances can use the already baked meshes.
        if (!meshesCached && bakedMeshes != null)
        {
            bakeConfig.AddMeshes(ThemeInfo.current.name, propName, bakedMeshes);
        }

        // Nothing was baked for this prop: its renderers and LODs stay as they are.
        if (bakedMeshes == null)
        {
            return;
        }

        // Populate LODGroup structure with list of renderers.
        var newRenderers = new Renderer[renderers.Length][];
        for (int l = 0; l < renderers.Length; l++)
        {
            // Slots without a baked mesh remain null in the row given to the LODGroup.
            newRenderers[l] = new Renderer[bakeConfig.bakeGroups.Length];
            for (int t = 0; t < bakeConfig.bakeGroups.Length; t++)
            {
                int index = l * bakeConfig.bakeGroups.Length + t;
                if (bakedMeshes[index] == null)
                {
                    continue;
                }

                var target = bakeConfig.bakeGroups[t].target;
                Material renderMaterial = target.material;
                string name = renderMaterial.name + "_LOD" + l;
                var newRenderer = SetupBakedMeshRenderer(bakedMeshes[index], renderMaterial, name);
                newRenderers[l][t] = newRenderer;
            }
        }

        // Without a LODGroup, the new child renderers just render; only a LODGroup needs its
        // renderer lists replaced.
        if (lg != null)
        {
            for (int l = 0; l < lods.Length; l++)
            {
                lods[l].renderers = newRenderers[l];
            }
            lg.SetLODs(lods);
        }
    }

    /// <summary>
    /// Creates a child at the prop's origin with zero local position, which matches baked vertices
    /// that are already in this prop's local space. Shadow casting, light probes and reflection
    /// probes are switched off on the new renderer.
    /// </summary>
    MeshRenderer SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name)
    {
        GameObject newChild = new GameObject(name);
        newChild.transform.SetParent(this.transform, false);
        newChild.transform.localPosition = Vector3.zero;
        var newMeshFilter = newChild.AddComponent<MeshFilter>();
        newMeshFilter.mesh = mesh;

        var newMeshRenderer = newChild.AddComponent<MeshRenderer>();
        newMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        newMeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        newMeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        newMeshRenderer.sharedMaterial = renderMaterial;

        return newMeshRenderer;
    }
}
