/*
 * Loops a road under a vehicle for the intro, using copies of one road-section prefab. The copies
 * are placed back to back along z and linked in a ring. Each copy slides backward every frame, and
 * any copy that passes the rear limit jumps to the front of the one ahead. The vehicle's wheels
 * spin and its body is jolted by noise to fake driving. OnDisable re-enables the section colliders
 * and tears the sections down.
 */
using UnityEngine;

/// <summary>
/// Ties one spawned road section to its neighbours in the loop, plus the colliders disabled on it.
/// </summary>
public class SectionLink{

	public GameObject mySection;
	public GameObject nextSection;
	public GameObject prevSection;

	public Collider[] colliders;

}

public class IntroController : MonoBehaviour {

    public float vehicleWheelSpeed = 330;
    public float vehicleVibrationScale = 100;

    private GameObject thisRoadSection;

    public int roadLength = 400;

    private string roadSectionProject;

    public Vehicle vehicle;

    public float roadTranslateSpeed;

    private float roadSectionLength;
    private int numRoadSections;

    private SectionLink[] sections;

    /// <summary>
    /// Sections move between +roadHalfLength and -roadHalfLength in local z.
    /// </summary>
    private float roadHalfLength;

	void Awake () {
		
		thisRoadSection = Resources.Load<GameObject>(Global.ResourceRoot + "/IntroRoadSection");

        roadSectionLength = thisRoadSection.transform.Find("EndPoint").transform.localPosition.z;

        roadHalfLength = roadLength / 2;

        // The length is cast to int first, so a 400 road with 50-long sections gives 8 sections,
        // and leftover length is dropped.
        numRoadSections = roadLength / (int)roadSectionLength;

    }
	
	void Start () {

        transform.Find("BackgroundMountains").GetComponent<WorldSection>().Generate(0);
		
        CreateSections();
		
        for (int i = 0; i < vehicle.wheels.Length; i++){

            // Random starting angles keep the wheels from all showing the same pose.
            vehicle.wheels[i].wheelMeshxForm.localEulerAngles = new Vector3(Random.Range(0, 360), 0, 0);

        }

    }

    void Update(){

		if (vehicle == null){ return; }

		UpdateSections();

		RotateVehicleWheels();

		if (!GameManager.muted && !GameManager.instance.paused){
			AddVehiclePhysicsVibrations();
		}

	}

	void OnDisable(){
		transform.Find("BackgroundMountains").GetComponent<WorldSection>().TearDown();
		// Colliders turned off in CreateSections are turned back on before each section is torn
		// down.
		if (sections != null){
			for (int i=0; i < numRoadSections; i++){
				if (sections[i].colliders != null){
					foreach (Collider col in sections[i].colliders){
						col.enabled = true;
					}
					sections[i].colliders = null;
				}
				sections[i].mySection.GetComponent<WorldSection>().TearDown();
			}
		}
	}

	void CreateSections(){

		sections = new SectionLink[numRoadSections];

		// With length 400 and section length 50, sections start at z 200, 150, and so on down to
		// -150.
		float currentZPos = roadHalfLength;

		for (int i=0; i < numRoadSections; i++){

            sections[i] = new SectionLink();

            sections[i].mySection = Instantiate (thisRoadSection, Vector3.zero, Quaternion.identity) as GameObject;
            sections[i].mySection.name = thisRoadSection.name;
            sections[i].mySection.transform.parent = transform;
            sections[i].mySection.transform.localPosition = new Vector3(0, 0, currentZPos);

            // Each section gets its own random seed, so the copies look different.
            sections[i].mySection.GetComponent<WorldSection>().Generate(Random.Range(int.MinValue, int.MaxValue));

			sections[i].colliders = sections[i].mySection.GetComponentsInChildren<Collider>(false);

			foreach (Collider col in sections[i].colliders){
				// The intro sections run with their colliders disabled.
				col.enabled = false;
			}
			
			currentZPos -= roadSectionLength;

		}
		
		for (int i=0; i < numRoadSections; i++){

            if (i == 0){
				// The first and last sections link to each other to close the ring. This needs at
				// least two sections.
				sections[0].prevSection = sections[sections.Length - 1].mySection;
				sections[0].nextSection = sections[1].mySection;
			}
			else if (i == sections.Length-1){
				sections[sections.Length-1].nextSection = sections[0].mySection;
				sections[sections.Length-1].prevSection = sections[sections.Length-2].mySection;
			}
			else{
				sections[i].prevSection = sections[i-1].mySection;
				sections[i].nextSection = sections[i+1].mySection;
			}
			
		}

	}

	void UpdateSections(){

        for (int i=0; i < numRoadSections; i++){
			
			// A section at or behind the rear limit moves to the EndPoint of its next section.
			// That section is the one in front of it, so the recycled piece goes to the head of
			// the road.
			if (sections[i].mySection.transform.localPosition.z <= -roadHalfLength){
				
				sections[i].mySection.transform.position = sections[i].nextSection.transform.Find("EndPoint").transform.position;
				
			}
			
            sections[i].mySection.transform.Translate (Vector3.back * roadTranslateSpeed * Time.deltaTime);

        }

    }

    void RotateVehicleWheels(){

        for (int i = 0; i < vehicle.wheels.Length; i++){

            // Spins each wheel mesh about its local x axis at vehicleWheelSpeed degrees per
            // second.
            vehicle.wheels[i].wheelMeshxForm.Rotate(Time.smoothDeltaTime * vehicleWheelSpeed, Time.smoothDeltaTime * 0, Time.smoothDeltaTime * 0);

        }

    }

    void AddVehiclePhysicsVibrations(){
        
		float speed = 1;
		float intensity = 4;

		// Perlin noise sampled along time at 4 times speed gives a smooth value, roughly between 0
		// and 1.
		float noise = speed * Mathf.PerlinNoise(Time.time * intensity, 0.0f);
        
        if (vehicle.isBike){
            // Bikes get one eighth of the push.
            vehicle.rBody.AddForce(Vector3.down * noise * vehicleVibrationScale / 8, ForceMode.VelocityChange);
        }
        else{
            vehicle.rBody.AddForce(Vector3.down * noise * vehicleVibrationScale, ForceMode.VelocityChange);
        }

    }

}
