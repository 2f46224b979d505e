/*
 * Replaces child meshes with one combined, vertex-baked mesh per bake group. Each child renderer's
 * material is mapped through the bake config to a group and sub-mesh. A matched renderer is
 * hidden, and its mesh is queued in this object's local space. VertexFilter then bakes each
 * non-empty group with the group's sources, output channels and flags. Each result goes on a new
 * child renderer that uses the group's target material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BakeVertexFilters : MonoBehaviour
{
    [SerializeField]
    private VertexBakeConfig bakeConfig;

    public Light bakeLight;
    public string[] filterFlags;

    void Start()
    {
        BakeLighting();
    }

    void BakeLighting()
    {
        string name = gameObject.name;
        // Strips the 7-character "(Clone)" suffix so baked meshes of an instance are named after
        // the prefab, for example "Rock(Clone)" becomes "Rock".
        if (name.EndsWith("(Clone)"))
        {
            name = name.Substring(0, name.Length - 7);
        }
        Matrix4x4 bakeMatrix = Matrix4x4.identity;
        List<CombineInstance>[] combines = null;

        bakeMatrix = transform.worldToLocalMatrix;
        combines = new List<CombineInstance>[bakeConfig.bakeGroups.Length];
        for (int i=0; i<combines.Length; i++)
        {
            combines[i] = new List<CombineInstance>();
        }

        var mRenderers = transform.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mRenderer in mRenderers)
        {
            if (mRenderer == null) { continue; }

            int sourceGroup, subMeshIndex;
            bakeConfig.GetBakeSource(mRenderer.sharedMaterial, out sourceGroup, out subMeshIndex);
            // A negative group means the material belongs to no bake group, so the renderer stays
            // visible and is not combined.
            if (sourceGroup < 0) { continue; }
            mRenderer.enabled = false;
            MeshFilter mFilter = mRenderer.GetComponent<MeshFilter>();

            CombineInstance combine = new CombineInstance();
            combine.mesh = mFilter.sharedMesh;
            // Applying the world-to-local matrix after each child's local-to-world matrix puts the
            // combined vertices in this object's space, which is why the new child is placed at
            // local zero.
            combine.transform = bakeMatrix * mFilter.transform.localToWorldMatrix;
            combine.subMeshIndex = subMeshIndex;
            combines[sourceGroup].Add(combine);
        }

        int flags = VertexFilter.GetFlags(filterFlags);

        for (int i=0; i<bakeConfig.bakeGroups.Length; i++)
        {
            if (combines[i].Count > 0)
            {
                Mesh uberMesh = null;
                var group = bakeConfig.bakeGroups[i];
                VertexChannels outputChannels = group.GetOutputChannels();
                uberMesh = VertexFilter.BakeMesh(combines[i].ToArray(), group.sources, outputChannels, flags, null, uberMesh);
                // A null bake result creates no renderer, and the source renderers of that group
                // stay disabled.
                if (uberMesh != null)
                {
                    uberMesh.name = string.Format("{0}_{1}", name, group.target.material.name);
                    SetupBakedMeshRenderer(uberMesh, group.target.material);
                }
            }
        }
    }

    /// <summary>
    /// Passing false to SetParent keeps an identity local transform, so the baked vertices line up
    /// with the original children. Shadows and probes are turned off on the baked renderer.
    /// </summary>
    MeshRenderer SetupBakedMeshRenderer(Mesh uberMesh, Material bakeMaterial)
    {
        GameObject meshObject = new GameObject("Bake_" + bakeMaterial.name);
        meshObject.transform.SetParent(transform, false);
        meshObject.transform.localPosition = Vector3.zero;

        MeshFilter mFilter = meshObject.AddComponent<MeshFilter>();
        mFilter.mesh = uberMesh;
        MeshRenderer mRenderer = meshObject.AddComponent<MeshRenderer>();
        mRenderer.shadowCastingMode = ShadowCastingMode.Off;
        mRenderer.lightProbeUsage = LightProbeUsage.Off;
        mRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        mRenderer.sharedMaterial = bakeMaterial;
        return mRenderer;
    }
}
