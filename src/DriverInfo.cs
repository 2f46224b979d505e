/*
 * Asset holding a driver's names, prefab and sound clips; index is not saved and is assigned by
 * DriverInfoSet.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewDriverInfo")]
public class DriverInfo : ScriptableObject
{
	[System.NonSerialized]
	public int index;

	public string driverFirstName;
	public string driverLastName;
	public GameObject prefab;
	public AudioClip[] shortScreams;
	public AudioClip[] screams;
	public AudioClip[] hurtSounds;
}
