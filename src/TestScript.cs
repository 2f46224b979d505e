/*
 * Start reads the id of every vehicle and costume entry in the info sets without using them; the
 * three static flags all start true.
 */
using UnityEngine;

public class TestScript : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		for (int i = 0; i < VehicleInfoSet.instance.data.Length; i++)
		{
			string id = VehicleInfoSet.instance.data[i].id;
		}
		for (int i = 0; i < CostumeInfoSet.instance.data.Length; i++)
		{
			string id = CostumeInfoSet.instance.data[i].id;
		}
	}

	public static bool InfiniteMissile = true;
	public static bool InfiniteShield = true;
	public static bool InfiniteGun = true;
}
