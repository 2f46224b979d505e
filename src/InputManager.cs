/*
 * Turns touch, gamepad and accelerometer input into the static steeringInputValue and tiltInput,
 * which are read elsewhere. FixedUpdate is the entry point: it reads steering while the player's
 * vehicle is driving and tilt after it has crashed. It resets both in screenshot mode. Orientation
 * and scene-load events keep the screen midpoint and steering state current.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputManager : MonoBehaviour {

	public static InputManager instance;

    public float straightenRate = 1;

    public bool testSteering;
    public bool inFlip;

    /// <summary>
    /// Units per second that held steering moves the value; at 10, full lock from centre takes 0.1
    /// s.
    /// </summary>
    private const float carSteeringSensitivity = 10;
    private const float bikeSteeringSensitivity = 2;

    private float currentSteeringSensitivity;
	/// <summary>
	/// Steering in the range -1 to 1, where negative means left.
	/// </summary>
	public static float steeringInputValue;
	public static bool steering;
	public static float tiltInput;
    private Touch touch;

    /// <summary>
    /// Touches left of this x coordinate steer left; it is recomputed on orientation changes.
    /// </summary>
    private int screenMid;

	void Awake(){

		steeringInputValue = 0;
		steering = false;
		inFlip = false;

        screenMid = Screen.width / 2;

    }

    void Start(){
        currentSteeringSensitivity = carSteeringSensitivity;
    }
    
	
	void UpdateScreenMid(){
        screenMid = Screen.width / 2;
	}

	void OnEnable(){

        GameManager.onOrientationChanged += UpdateScreenMid;
		SceneManager.sceneLoaded += OnLevelFinishedLoading;

	}
	
	void OnDisable(){

        GameManager.onOrientationChanged -= UpdateScreenMid;
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}

	/// <summary>
	/// Sources are tried in priority order: touch, then D-pad, then left stick. Each later source
	/// runs only if no earlier one steered this step. With no steering input, the value eases back
	/// to zero.
	/// </summary>
	void UpdateSteeringInput(){

		steering = false;

		//TOUCH
		if (!steering && Input.touchCount > 0){

			// Only the first touch counts, and only by which screen half it is on.
			touch = Input.GetTouch(0);

			if (touch.position.x < screenMid) {
				TurnLeft();
			}else{
				TurnRight();
			}

			steering = true;
		
		}

		//DPAD
		if (!steering){

            float dpadInput = Gamepad.GetAxis(Gamepad.Axis.D_PAD_X);

			// The 0.2 dead zone ignores small drift.
			if (Mathf.Abs(dpadInput) > .2f){
                
				if (dpadInput < 0){
					// TurnLeft and TurnRight also set steering, which blocks the joystick and
					// straightening for this step.
					TurnLeft();
				}
				else{
					TurnRight();
				}
			
			}
		
		}
		
		//LEFT JOYSTICK
		if (!steering){

            float joystickInput = Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X);

			if (Mathf.Abs(joystickInput) > .2f){
				steering = true;
                // Squares the stick value but keeps its sign, for finer control near centre: 0.5
                // gives 0.25 and -0.5 gives -0.25.
                steeringInputValue = joystickInput * Mathf.Abs(joystickInput);
			}
             
		}

		//STRAIGHTEN
        if (!steering && steeringInputValue != 0){
			
			Straighten();
			
		}

	}

	void TurnLeft(){

		steering = true;

        // Steps toward -1 by sensitivity times the frame time and clamps there.
        steeringInputValue -= currentSteeringSensitivity * Time.deltaTime;
		
		if (steeringInputValue < -1){
			steeringInputValue = -1;
		}

	}

	void TurnRight(){
		
		steering = true;

        steeringInputValue += currentSteeringSensitivity * Time.deltaTime;
		
		if (steeringInputValue > 1){
			steeringInputValue = 1;
		}
		
	}

	/// <summary>
	/// Moves the value toward zero at straightenRate per second. It clamps at zero so it never
	/// overshoots to the other side.
	/// </summary>
	void Straighten(){

		if (steeringInputValue == 0){ return; }

        if (steeringInputValue < 0){

            steeringInputValue += straightenRate * Time.deltaTime;

            if (steeringInputValue > 0){
				steeringInputValue = 0;
				return;
			}
        
		}
        else if (steeringInputValue > 0){

            steeringInputValue -= straightenRate * Time.deltaTime;

            if (steeringInputValue < 0){
                steeringInputValue = 0;
            }

        }

	}

	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode){
		// Keeps steering from carrying over into a newly loaded scene.
		steeringInputValue = 0;
	}

	void Update(){

	}

	void FixedUpdate(){

		if (GameManager.instance != null && GameManager.instance.screenshotMode){
			tiltInput = 0;
			steeringInputValue = 0;
			return;
		}

		// Input is ignored before the game starts, unless testSteering is set.
		if (!GameManager.gameStarted && !testSteering){
			return;
		}
            
        if (testSteering){
			UpdateSteeringInput();
            return;
        }
        


        if (GameManager.instance == null){ return; }



		if (!GameManager.instance.playerVehicle.crashed){

			// Ghost vehicles get no steering input.
			if (!GameManager.instance.playerVehicle.bGhost){
				UpdateSteeringInput();
			}
		}
		else{
			
			// After a crash, steering is zeroed and tilt comes from the horizontal axis, the
			// accelerometer and, with a gamepad, the right stick.
			steeringInputValue = 0;

			tiltInput = Input.GetAxis("Horizontal");

			float tiltFromGyro = Input.acceleration.normalized.x;

			if (Mathf.Abs(tiltFromGyro) > .25f){
				// Accelerometer tilt snaps to -1 or 1 beyond 0.25 and to 0 inside it, so small
				// tilts are ignored.
				tiltFromGyro = tiltFromGyro > 0 ? 1 : -1;
			}
			else {
				tiltFromGyro = 0;
			}

			tiltInput += tiltFromGyro;

			if (Gamepad.UsingGamepad()){
                tiltInput += Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X);
			}

		}

	}
	
}
