/*
 * Drives the shared preview rig by delegating setup and skin changes to the attached
 * PlayerCostume.
 */
using UnityEngine;

public class CostumePreviewObject : ItemPreviewObject {

	private PlayerCostume costume;

	override public void Initialize(){
		costume = GetComponent<PlayerCostume>();
		costume.Setup();
	}

	override public void Skin(int index){
		costume.SetCostume(index);
	}

}
