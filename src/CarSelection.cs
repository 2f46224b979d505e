/*
 * Shows one vehicle model at a time under this object and dresses it with shared weapon or effect
 * objects that belong to the scene rather than to the car. Awake picks the starting vehicle and
 * calls SetCar, which tears down the previous car and builds the next. Other scripts reach it
 * through the static instance, which is cleared on destroy.
 */
using UnityEngine;

public class CarSelection : MonoBehaviour {
	public static CarSelection instance;
	public	GameObject	launcher;
	public	GameObject	lmg_left;
	public	GameObject	lmg_right;
	public	GameObject	armorEffects;
	GameObject	currentCar;
	/// <summary>
	/// Starts at -1, so the first SetCar with any index from 0 up gets past the same-index check.
	/// </summary>
	int			carIndex = -1;
	
	void Awake() {
		Time.timeScale = 1f;
		Application.targetFrameRate = 60;
		QualitySettings.shadowDistance = 15f;
		instance = this;
		int index;
		// The order of choice is the trial vehicle if the trial is complete, then
		// VehicleScreen.showThisVehicle when it is 0 or above, then the saved vehicle.
		if(GameData.IsTrialComplete()) {
			index = GameData.GetTrialVehicle();
		} else if(VehicleScreen.showThisVehicle>=0) {
			index = VehicleScreen.showThisVehicle;
		} else {
			index = GameData.GetVehicle();
		}
		SetCar(index);
	}

	void OnDestroy() {
		instance = null;
	}

	//Spawn a  new vehicle, destroy the existing one
	public void SetCar(int index) {
		if(carIndex==index) {
			return;
		}
		// The shared attachments are unparented before the old car is destroyed, because Destroy
		// on the car would take its children with it. They stay hidden unless the new car's
		// ability needs them.
		launcher.transform.parent = null;
		launcher.SetActive(false);
		lmg_left.transform.parent = null;
		lmg_left.SetActive(false);
		lmg_right.transform.parent = null;
		lmg_right.SetActive(false);
		armorEffects.transform.parent = null;
		armorEffects.SetActive(false);
		//Destroy old vehicle if exists
		if(currentCar!=null) {
			Destroy(currentCar);
		}
		currentCar = null;
		carIndex = index;
		// An out-of-range index is still stored and leaves no car shown; SetCar(-1) clears the
		// display, and a second SetCar(-1) returns early.
		if (carIndex < 0 || carIndex >= VehicleInfoSet.instance.data.Length) {
			return;
		}
		GameObject newCar = Resources.Load<GameObject>(VehicleInfoSet.instance.data[carIndex].GetPrefabPath());
		currentCar = Instantiate(newCar,transform.position,transform.rotation);
		currentCar.transform.parent = this.transform;
		if (VehicleInfoSet.instance.data [carIndex].specialAbility == Vehicle.Ability.Missiles) {
			// Each attachment snaps to a named mount inside the car prefab with zero local
			// position and rotation, so these child paths must exist in the prefab.
			launcher.transform.parent = currentCar.transform.Find ("Body/Weapons/Launcher_Ref");
			launcher.transform.localPosition = Vector3.zero;
			launcher.transform.localEulerAngles = Vector3.zero;
			launcher.SetActive (true);
		}
		if (VehicleInfoSet.instance.data [carIndex].specialAbility == Vehicle.Ability.LMG) {
			lmg_left.transform.parent = currentCar.transform.Find ("Body/Weapons/LMG_Ref/MachineGun_ref_L");
			lmg_left.transform.localPosition = Vector3.zero;
			lmg_left.transform.localEulerAngles = Vector3.zero;
			lmg_left.transform.localScale = Vector3.one;
			lmg_left.SetActive (true);
			lmg_right.transform.parent = currentCar.transform.Find ("Body/Weapons/LMG_Ref/MachineGun_ref_R");
			lmg_right.transform.localPosition = Vector3.zero;
			lmg_right.transform.localEulerAngles = Vector3.zero;
			lmg_right.transform.localScale = Vector3.one;
			lmg_right.SetActive (true);
		} else if (VehicleInfoSet.instance.data [carIndex].specialAbility == Vehicle.Ability.Shield) {
			// Shield uses effects already inside the car prefab rather than a shared object.
			currentCar.transform.Find ("Body/FX/ShieldFX/ShieldMesh").gameObject.SetActive (true);
			currentCar.transform.Find ("Body/FX/ShieldFX/Particle System").GetComponent<ParticleSystem> ().Play ();
		} else if (VehicleInfoSet.instance.data [carIndex].specialAbility == Vehicle.Ability.Armor) {
			armorEffects.GetComponent<ArmorEffectsController>().SetScale(currentCar.transform.Find ("Body/Mesh/Body"));
			armorEffects.transform.localEulerAngles = Vector3.zero;
			armorEffects.SetActive(true);
		}
	}
}
