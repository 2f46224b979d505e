/*
 * Copies the six leg and foot meshes of the player's current driver onto matching child mesh
 * filters each time the object is enabled. Awake must find all six children at their fixed nested
 * paths. OnEnable then needs GameManager.instance and its playerVehicle to exist, and reads the
 * driver afresh every time.
 */
using UnityEngine;

public class SetLegMeshes : MonoBehaviour {

	MeshFilter upperLegLeft;
	MeshFilter lowerLegLeft;
	MeshFilter footLeft;
	MeshFilter upperLegRight;
	MeshFilter lowerLegRight;
	MeshFilter footRight;
	void Awake() {
		Transform xForm = transform;
		upperLegLeft = xForm.Find("UpperLegLeft").GetComponent<MeshFilter>();
		lowerLegLeft = xForm.Find("UpperLegLeft/LowerLegLeft").GetComponent<MeshFilter>();
		footLeft = xForm.Find("UpperLegLeft/LowerLegLeft/FootLeft").GetComponent<MeshFilter>();
		upperLegRight = xForm.Find("UpperLegRight").GetComponent<MeshFilter>();
		lowerLegRight = xForm.Find("UpperLegRight/LowerLegRight").GetComponent<MeshFilter>();
		footRight = xForm.Find("UpperLegRight/LowerLegRight/FootRight").GetComponent<MeshFilter>();
	}
	void OnEnable() {
		Driver driver = GameManager.instance.playerVehicle.myDriver;
		upperLegLeft.mesh = driver.upperLegLeft.mesh;
		lowerLegLeft.mesh = driver.lowerLegLeft.mesh;
		footLeft.mesh = driver.footLeft.mesh;
		upperLegRight.mesh = driver.upperLegRight.mesh;
		lowerLegRight.mesh = driver.lowerLegRight.mesh;
		footRight.mesh = driver.footRight.mesh;
	}
}
