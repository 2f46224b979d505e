/*
 * Swaps a doll's meshes for a costume's by instantiating the costume prefab, copying each mesh
 * onto the doll in child order, and then destroying the copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCostume : MonoBehaviour
{
	private MeshFilter[] dollMeshes;

	private void Awake()
	{
		if (dollMeshes == null)
		{
			Setup();
		}
	}

	public void Setup()
	{
		List<MeshFilter> list = new List<MeshFilter>();
		dollMeshes = GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < dollMeshes.Length; i++)
		{
			// Meshes directly under Head and the HeadShadow mesh are left out, so the costume's
			// meshes must match the remaining ones in order and count.
			if (!(dollMeshes[i].transform.parent.name == "Head") && dollMeshes[i].name != "HeadShadow")
			{
				list.Add(dollMeshes[i]);
			}
		}
		dollMeshes = list.ToArray();
	}

	public void SetCostume(int costumeIndex)
	{
		SetCostume(UnityEngine.Object.Instantiate(CostumeInfoSet.instance.GetCostume(costumeIndex).LoadPrefab()));
	}

	public void SetCostume(CostumeItemInfo data)
	{
		SetCostume(UnityEngine.Object.Instantiate(data.LoadPrefab()));
	}

	public void SetCostume(GameObject costumeInstance)
	{
		MeshFilter[] costumeMeshes = costumeInstance.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < costumeMeshes.Length; i++)
		{
			dollMeshes[i].sharedMesh = costumeMeshes[i].sharedMesh;
		}
		UnityEngine.Object.Destroy(costumeInstance);
	}
}
