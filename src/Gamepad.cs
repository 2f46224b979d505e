/*
 * Tracks which connected controller is in use and drives menu navigation through the custom
 * standalone input module. Each Update rebuilds a per-joystick table from the reported names and
 * makes current the device whose mapped key or axis is active. It falls back to a minimal key
 * table on touch, Escape or disconnect. While a device is current, its axis names, inversion
 * flags, direction keys and submit key are pushed into the module, which runs with the mouse off;
 * otherwise the module is cleared and disabled. The static button and axis queries read the
 * current tables and also feed a direction-sequence listener.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles navigation though menus using a gamepad or remote, for Unity's canvas buttons.
/// </summary>
public class Gamepad : MonoBehaviour 
{	
	public enum Axis
	{
		L_JOYSTICK_X,
		L_JOYSTICK_Y,
		R_JOYSTICK_X,
		R_JOYSTICK_Y,
		D_PAD_X,
		D_PAD_Y,
		COUNT,
	}

	public enum Button
	{
		UP,
		DOWN,
		LEFT,
		RIGHT,
		ACTION,
		BACK,
		CAMERA,
		MENU,
		SCREENSHOT,
		COUNT,
	}
	
	public static Gamepad instance; //Static instance of Gamepad

	/// <summary>
	/// Sentinel meaning a slot has no key; the button queries return false for it instead of
	/// polling that key.
	/// </summary>
	private const KeyCode BUTTON_NOT_BOUND = KeyCode.Print;
	private const string AXIS_NOT_BOUND = null;

	private DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
	private DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;

	private bool[] currentAxisInversionMapping = null;
	private KeyCode[] currentKeyMapping = null;

	private DraranorStandaloneInputModule inputModule; //Cached Input Module. The input module has to be enabled to run.
	
	private UnityEngine.UI.Button firstSelectedButtonForNavigation = null;

    private bool bHighlightSelected = false;

	/// <summary>
	/// Each key table has one entry per Button value in enum order (UP, DOWN, LEFT, RIGHT, ACTION,
	/// BACK, CAMERA, MENU, SCREENSHOT). This one binds only BACK and MENU and is installed whenever
	/// the current device is reset.
	/// </summary>
	private static readonly KeyCode[] keyMappingsAndroid = new KeyCode[]
	{
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        KeyCode.Escape,
        BUTTON_NOT_BOUND,
        KeyCode.Menu,
        BUTTON_NOT_BOUND,
    };

	/// <summary>
	/// Binds all four directions to arrow keys, so DirectionPadIsButtons accepts it and the input
	/// module navigates with these keys.
	/// </summary>
	private static readonly KeyCode[] keyMappingsFireTVRemote = new KeyCode[]
	{
        KeyCode.UpArrow,
        KeyCode.DownArrow,
        KeyCode.LeftArrow,
        KeyCode.RightArrow,
        KeyCode.JoystickButton0,
        KeyCode.Escape,
        BUTTON_NOT_BOUND,
        KeyCode.Menu,
        BUTTON_NOT_BOUND,
	};

	private static readonly KeyCode[] keyMappingsFireTVController = new KeyCode[]
	{
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        KeyCode.JoystickButton0,
        KeyCode.JoystickButton1,
        KeyCode.JoystickButton3,
        KeyCode.Menu,
        KeyCode.JoystickButton2,
	};

	/// <summary>
	/// One axis name per Axis value in enum order, passed to Input.GetAxis.
	/// </summary>
	private static string[] axisMappingsFireTVController = new string[]
	{
		"X axis",
		"Y axis",
		"3rd axis",
		"4th axis",
		"5th axis",
		"6th axis",
	};

	/// <summary>
	/// Inversion flags for the Y axes only: index 0 is L_JOYSTICK_Y, 1 is R_JOYSTICK_Y, 2 is
	/// D_PAD_Y (see GetAxisInversion).
	/// </summary>
	private static bool[] axisInversionMappingsFireTVController = new bool[]
	{
		true,
		true,
		true,
	};

	private static readonly KeyCode[] keyMappingsNvidiaSheildController = new KeyCode[]
	{
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        KeyCode.JoystickButton0,
        KeyCode.JoystickButton1,
        KeyCode.JoystickButton3,
        KeyCode.Menu,
        KeyCode.JoystickButton2,
    };

	private static string[] axisMappingsNvidiaSheildController = new string[]
	{
		"X axis",
		"Y axis",
		"3rd axis",
		"4th axis",
		"5th axis",
		"6th axis",
	};

	private static bool[] axisInversionMappingsNvidiaSheildController = new bool[]
	{
		true,
		true,
		true,
	};

	private string[] currentAxisMapping = null;

	public static void Create()
	{
		instance = Global.instance.gameObject.AddComponent<Gamepad>();
	}

	private string currentDeviceName = null;

	private struct InputDevice
	{
		public string name;
		public string[] axisMapping;
		public bool[] axisInversionMapping;
		public KeyCode[] keyMapping;
		public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
		public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;
	}

	private InputDevice[] mInputDevices;

	/// <summary>
	/// True only when UP, DOWN, LEFT and RIGHT, the first four slots, all have keys.
	/// </summary>
	private bool DirectionPadIsButtons(KeyCode[] mapping)
	{
		for (int i = 0; i < 4; i++)
		{
			if (mapping[i] == BUTTON_NOT_BOUND)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The bitwise test passes only for odd enum values, which are the Y axes. The index maps them
	/// 1→0, 3→1, 5→2; for example D_PAD_Y (5) gives (5+1)/2-1 = 2. X axes are never inverted.
	/// </summary>
	private static bool GetAxisInversion(Gamepad.Axis axis)
	{
		if (instance.currentAxisInversionMapping != null && (axis & (Axis.L_JOYSTICK_Y)) > 0)
		{
			return instance.currentAxisInversionMapping[((int)axis + 1) / 2 - 1];
		}
		return false;
	}

	/// <summary>
	/// Stores the button Update falls back to when nothing usable is selected, and flags it for
	/// reselection on the next gamepad frame. It is selected at once if a gamepad is active, so
	/// firstButton must not be null then.
	/// </summary>
	public static void SetFirstButtonForNavigation(UnityEngine.UI.Button firstButton)
	{
		if (!instance) 
		{
			return;
		}
		instance.firstSelectedButtonForNavigation = firstButton;
        instance.bHighlightSelected = true;
		if (UsingGamepad()) 
		{
			firstButton.Select();
		}
	}

	private KeyCode GetKeyCodeFromButton(Gamepad.Button button)
	{
		if (currentKeyMapping == null)
		{
			return BUTTON_NOT_BOUND;
		}
		return currentKeyMapping[(int)button];
	}

	/// <summary>
	/// Unity's object bool check also treats a destroyed instance as absent. Held state is read
	/// through the current device's key table.
	/// </summary>
	public static bool GetButton(Gamepad.Button button)
	{
		if (!instance) 
		{
			return false;
		}
		KeyCode key = instance.GetKeyCodeFromButton(button);
		if (key == BUTTON_NOT_BOUND) 
		{
			return false;
		}
		return Input.GetKey(key);
	}

	public static bool GetButtonUp(Gamepad.Button button)
	{
		if (!instance) 
		{
			return false;
		}
		KeyCode key = instance.GetKeyCodeFromButton(button);
		if (key == BUTTON_NOT_BOUND) 
		{
			return false;
		}
		return Input.GetKeyUp(key);
	}

	public static bool GetButtonDown(Gamepad.Button button)
	{
		if (!instance) 
		{
			return false;
		}
		KeyCode key = instance.GetKeyCodeFromButton(button);
		if (key == BUTTON_NOT_BOUND) 
		{
			return false;
		}
		return Input.GetKeyDown(key);
	}

	private string GetAxisNameFromMapping(Gamepad.Axis axis)
	{
		if (currentAxisMapping == null)
		{
			return AXIS_NOT_BOUND;
		}
		return currentAxisMapping[(int)axis];
	}

	/// <summary>
	/// When the axis has no name (no axis mapping, or a null slot), only the D-pad axes are built
	/// from buttons; other axes read 0.
	/// </summary>
	public static float GetAxis(Gamepad.Axis axis)
	{
		if (!instance) 
		{
			return 0;
		}
		string axisName = instance.GetAxisNameFromMapping(axis);
		if (axisName == AXIS_NOT_BOUND)
		{
			if (axis == Axis.D_PAD_X) 
			{
				if (!GetAxisInversion(Axis.D_PAD_X))
				{
					// LEFT gives -1 and RIGHT +1; holding both cancels to 0.
					return (GetButton(Button.LEFT) ? -1 : 0) + (GetButton(Button.RIGHT) ? 1 : 0);
				}
				else
				{
					return -((GetButton(Button.LEFT) ? -1 : 0) + (GetButton(Button.RIGHT) ? 1 : 0));
				}
			}
			else if (axis == Axis.D_PAD_Y) 
			{
				if (!GetAxisInversion(Axis.D_PAD_Y))
				{
					// Same scheme for Y: DOWN -1, UP +1.
					return (GetButton(Button.DOWN) ? -1 : 0) + (GetButton(Button.UP) ? 1 : 0);
				}
				else
				{
					return -((GetButton(Button.DOWN) ? -1 : 0) + (GetButton(Button.UP) ? 1 : 0));
				}
			}
			return 0;
		}
		// Mapped axes return the raw Input value, negated for Y axes flagged in the inversion
		// table.
		if (!GetAxisInversion(axis))
		{
			return Input.GetAxis(axisName);
		}
		else
		{
			return -Input.GetAxis(axisName);
		}
	}

	public static GameObject GetCurrentlySelected()
	{
		return UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
	}

	void Awake()
	{
		
	}

	/// <summary>
	/// True once Update has picked a device from real input; a reset makes it false again.
	/// </summary>
	public static bool UsingGamepad()
	{
		if (instance == null)
		{
			return false;
		}
		return instance.currentDeviceName != null;
	}

	/// <summary>
	/// Returns early if already disabled, so Update enables the module before the first call to
	/// force this reset. first_on marks that initial call, which turns the mouse off; later calls
	/// instead send a deselect event to the selected object so its highlight clears.
	/// </summary>
	private void DisableInputModule(bool first_on = false)
	{
		if (!inputModule.enabled)
		{
			return;
		}
		inputModule.enabled = false;
		inputModule.horizontalAxis = null;
		inputModule.verticalAxis = null;
		inputModule.verticalAxisInvert = false;
		inputModule.horizontalAxis2 = null;
		inputModule.verticalAxis2 = null;
		inputModule.verticalAxis2Invert = false;
		inputModule.navigationPad = null;
		inputModule.axis1Logic = null;
		inputModule.axis2Logic = null;
		inputModule.DEADZONE = 0.25f;
		if (!first_on)
		{
			GameObject go = GetCurrentlySelected();
			if (go != null)
			{
				ExecuteEvents.Execute(go, null, ExecuteEvents.deselectHandler);
			}
		}
		else
		{
			inputModule.DisableMouse();
		}
	}

	void Start()
	{
	}
	
	void Update()
	{
		// Captured before any change so a device switch can be detected below and trigger
		// rebinding.
		string lastDeviceName = currentDeviceName;
		if (inputModule == null)
		{
			// Looked up lazily because the event system may not exist when this component is
			// created. Clearing lastDeviceName forces the bindings to be pushed on the next active
			// device.
			inputModule = EventSystem.current.GetComponent<DraranorStandaloneInputModule>();
			if (inputModule != null)
			{
				inputModule.enabled = true;
				DisableInputModule(true);
			}
			lastDeviceName = null;
		}

		string[] joysticks = Input.GetJoystickNames();
		// Rebuilt every frame from Input.GetJoystickNames so connects and disconnects are picked
		// up. Empty names keep null mappings and are never selected.
		mInputDevices = new InputDevice[joysticks.Length];
		
		for (int i = 0; i < mInputDevices.Length; i++)
		{
			mInputDevices[i].name = null;
			mInputDevices[i].axisMapping = null;
			mInputDevices[i].keyMapping = null;
			mInputDevices[i].axisInversionMapping = null;
			mInputDevices[i].axisLogic1 = null;
			mInputDevices[i].axisLogic2 = null;
			if (joysticks[i].CompareTo("") != 0)
			{
				mInputDevices[i].name = joysticks[i];
				// Devices are recognized by substrings of their reported name. This first group
				// gets key-only navigation with no axis mapping.
				if (mInputDevices[i].name.Contains("Google Nexus Player Remote") || mInputDevices[i].name.Contains("Android TV Remote"))
				{
					mInputDevices[i].axisMapping = null;
					mInputDevices[i].keyMapping = keyMappingsFireTVRemote;
					mInputDevices[i].axisInversionMapping = null;
				}
				else if (mInputDevices[i].name.Contains("Amazon Fire TV Remote") || mInputDevices[i].name.Contains("Amazon Fire Game Controller"))
				{
					mInputDevices[i].axisMapping = axisMappingsFireTVController;
					mInputDevices[i].keyMapping = keyMappingsFireTVController;
					mInputDevices[i].axisInversionMapping = axisInversionMappingsFireTVController;
				}
				else if (mInputDevices[i].name.Contains("NVIDIA Corporation NVIDIA Controller v01") || mInputDevices[i].name.Contains("Broadcom Bluetooth HID"))
				{
					mInputDevices[i].axisMapping = axisMappingsNvidiaSheildController;
					mInputDevices[i].keyMapping = keyMappingsNvidiaSheildController;
					mInputDevices[i].axisInversionMapping = axisInversionMappingsNvidiaSheildController;
				}
				else
				{
					mInputDevices[i].axisMapping = axisMappingsNvidiaSheildController;
					mInputDevices[i].keyMapping = keyMappingsNvidiaSheildController;
					mInputDevices[i].axisInversionMapping = axisInversionMappingsNvidiaSheildController;
				}
			}
		}

		// A device becomes current when any bound key is held or any mapped axis exceeds 0.5 in
		// magnitude. The break leaves only the inner loop, so when several devices are active in
		// the same frame, the last one in the array wins.
		for (int i = 0; i < mInputDevices.Length; i++)
		{
			for (int j = 0; j < ((int)Button.COUNT); j++)
			{
				if (mInputDevices[i].keyMapping != null && mInputDevices[i].keyMapping[j] != BUTTON_NOT_BOUND && Input.GetKey(mInputDevices[i].keyMapping[j]))
				{
					currentDeviceName = mInputDevices[i].name;
					currentAxisMapping = mInputDevices[i].axisMapping;
					currentKeyMapping = mInputDevices[i].keyMapping;
					currentAxisInversionMapping = mInputDevices[i].axisInversionMapping;
					axisLogic1 = mInputDevices[i].axisLogic1;
					axisLogic2 = mInputDevices[i].axisLogic2;
					break;
				}
			}
			for (int j = 0; j < ((int)Axis.COUNT); j++)
			{
				if (mInputDevices[i].axisMapping != null && mInputDevices[i].axisMapping[j] != null && Mathf.Abs(Input.GetAxis(mInputDevices[i].axisMapping[j])) > 0.5f)
				{
					currentDeviceName = mInputDevices[i].name;
					currentAxisMapping = mInputDevices[i].axisMapping;
					currentKeyMapping = mInputDevices[i].keyMapping;
					currentAxisInversionMapping = mInputDevices[i].axisInversionMapping;
					axisLogic1 = mInputDevices[i].axisLogic1;
					axisLogic2 = mInputDevices[i].axisLogic2;
					break;
				}
			}
		}

		// Resets when the current device no longer appears in the joystick list, or on any touch
		// or Escape press, returning control to touch and the minimal key table.
		bool reset = true;
		if (currentDeviceName != null)
		{
			for (int i = 0; i < mInputDevices.Length; i++)
			{
				if (mInputDevices[i].name != null && mInputDevices[i].name.CompareTo(currentDeviceName) == 0)
				{
					reset = false;
					break;
				}
			}
		}
		else
		{
			reset = false;
		}

		if (Input.touchCount > 0)
		{
			reset = true;
		}
		else if (Input.GetKey(KeyCode.Escape))
		{
			reset = true;
		}

		if (reset)
		{
			currentDeviceName = null;
			currentAxisMapping = null;
			currentKeyMapping = keyMappingsAndroid;
			currentAxisInversionMapping = null;
			axisLogic1 = null;
			axisLogic2 = null;
		}

		// While a gamepad is current, the module stays enabled and the mouse is disabled every
		// frame.
		if (UsingGamepad() == true && inputModule != null)
		{
			if (!inputModule.enabled)
			{
				inputModule.enabled = true;

				if (firstSelectedButtonForNavigation != null)
				{
					firstSelectedButtonForNavigation.Select();
					inputModule.HighlightSelected();
				}
			}
			inputModule.DisableMouse();
			// Re-selects the first button when nothing usable (an active, interactable Selectable)
			// is selected or a new first button was set.
			if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.activeSelf == false ||
                EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() == null ||
                EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().interactable == false ||
                 EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().isActiveAndEnabled == false ||
                 bHighlightSelected == true)
			{
				// bHighlightSelected is cleared only after the first button is actually selected,
				// so the request persists while that button is inactive or not interactable.
				if (firstSelectedButtonForNavigation != null && firstSelectedButtonForNavigation.interactable == true &&
                    firstSelectedButtonForNavigation.isActiveAndEnabled == true)
				{
					firstSelectedButtonForNavigation.Select();
					inputModule.HighlightSelected();


                    bHighlightSelected = false;
				}
			}
			// Bindings are pushed only when the current device changes, not every frame.
			if ((lastDeviceName == null || lastDeviceName.CompareTo(currentDeviceName) != 0) && currentDeviceName != null)
			{
				if (currentAxisMapping != null)
				{
					string horizontalAxis = currentAxisMapping[(int)Axis.L_JOYSTICK_X];
					string verticalAxis = currentAxisMapping[(int)Axis.L_JOYSTICK_Y];
					string horizontalAxis2 = currentAxisMapping[(int)Axis.D_PAD_X];
					string verticalAxis2 = currentAxisMapping[(int)Axis.D_PAD_Y];
					
					if (horizontalAxis != null)
					{
						inputModule.horizontalAxis = horizontalAxis;	
					}
					else
					{
						inputModule.horizontalAxis = null;
					}
					if (verticalAxis != null)
					{
						inputModule.verticalAxis = verticalAxis;
					}
					else
					{
						inputModule.verticalAxis = null;
					}
					if (horizontalAxis2 != null)
					{
						inputModule.horizontalAxis2 = horizontalAxis2;
					}
					else
					{
						inputModule.horizontalAxis2 = null;
					}
					if (verticalAxis2 != null)
					{
						inputModule.verticalAxis2 = verticalAxis2;
					}
					else
					{
						inputModule.verticalAxis2 = null;
					}
				}

				if (currentAxisInversionMapping != null)
				{
					// Indexes 0 and 2 are the L_JOYSTICK_Y and D_PAD_Y flags.
					inputModule.verticalAxisInvert = currentAxisInversionMapping[0];
					inputModule.verticalAxis2Invert = currentAxisInversionMapping[2];
				}
				else
				{
					inputModule.verticalAxisInvert = false;
					inputModule.verticalAxis2Invert = false;
				}

				// The key table serves as the navigation pad only if all four directions are
				// bound; otherwise navigation relies on the axes.
				if (currentKeyMapping != null && DirectionPadIsButtons(currentKeyMapping) == true)
				{
					inputModule.navigationPad = currentKeyMapping;
				}
				else
				{
					inputModule.navigationPad = null;
				}
				
				inputModule.axis1Logic = axisLogic1;
				inputModule.axis2Logic = axisLogic2;

				// When ACTION is bound, submit switches from a named button to that key code;
				// otherwise the previous submit setting is left as is.
				if (currentKeyMapping != null && currentKeyMapping[(int)Button.ACTION] != BUTTON_NOT_BOUND)
				{
					inputModule.submitButton = null;
					inputModule.submitButtonKC = currentKeyMapping[(int)Button.ACTION];
				}
			}
		}
		else if (inputModule != null)
		{
			DisableInputModule();
		}

		if (bListenForDraranorSecretCode)
			ListenForDraranorSecretCode();
	}

	private enum DraranorSecretCodeInput
	{
		UP,
		DOWN,
		LEFT,
		RIGHT,
	}

	/// <summary>
	/// Expected direction sequence; DraranorSecretCodeInputArrayNum is the index of the next
	/// direction to match.
	/// </summary>
	private DraranorSecretCodeInput[] DraranorSecretCodeInputArray =
	{
		DraranorSecretCodeInput.UP,
		DraranorSecretCodeInput.UP,
		DraranorSecretCodeInput.DOWN,
		DraranorSecretCodeInput.DOWN,
		DraranorSecretCodeInput.LEFT,
		DraranorSecretCodeInput.RIGHT,
		DraranorSecretCodeInput.LEFT,
		DraranorSecretCodeInput.RIGHT,
	};

	private int DraranorSecretCodeInputArrayNum = 0;

	private bool bBlockDraranorSecretCodeInput = false;

	public static event Action OnDraranorSecretCodeCode;
	public static bool bListenForDraranorSecretCode = false;

	/// <summary>
	/// Steps through the sequence by press and release: holding the expected direction sets the
	/// block flag, and releasing it advances the index. While not blocked, pressing any other
	/// direction restarts at 0; while blocked, other directions are ignored. Example: UP pressed
	/// then released moves 0→1, but pressing LEFT while waiting for the second UP resets to 0.
	/// Completing all eight fires OnDraranorSecretCodeCode and restarts.
	/// </summary>
	private void ListenForDraranorSecretCode()
	{
		if (IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
		{
			bBlockDraranorSecretCodeInput = true;
		}

		if (!bBlockDraranorSecretCodeInput)
		{
			for (int i = 0; i <= 3; ++i)
			{
				if (((int)DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]) == i)
					continue;

				if (IsKonamiCodeButtonDown((DraranorSecretCodeInput)i))
				{
					DraranorSecretCodeInputArrayNum = 0;
				}
			}
		}
		else
		{
			if (!IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
			{
				++DraranorSecretCodeInputArrayNum;
				bBlockDraranorSecretCodeInput = false;
				if (DraranorSecretCodeInputArrayNum == DraranorSecretCodeInputArray.Length)
				{
					DraranorSecretCodeInputArrayNum = 0;
					if (OnDraranorSecretCodeCode != null)
						OnDraranorSecretCodeCode();
				}
			}
		}
	}

	/// <summary>
	/// A direction counts as down when the left stick or D-pad axis passes 0.5 that way. With no
	/// D-pad axis mapped, GetAxis derives it from the direction buttons.
	/// </summary>
	private bool IsKonamiCodeButtonDown(DraranorSecretCodeInput i)
	{
		switch (i)
		{
			case DraranorSecretCodeInput.UP:
				if (GetAxis(Gamepad.Axis.L_JOYSTICK_Y) > 0.5f)
					return true;
				if (GetAxis(Gamepad.Axis.D_PAD_Y) > 0.5f)
					return true;
				break;
			case DraranorSecretCodeInput.DOWN:
				if (GetAxis(Gamepad.Axis.L_JOYSTICK_Y) < -0.5f)
					return true;
				if (GetAxis(Gamepad.Axis.D_PAD_Y) < -0.5f)
					return true;
				break;
			case DraranorSecretCodeInput.LEFT:
				if (GetAxis(Gamepad.Axis.L_JOYSTICK_X) < -0.5f)
					return true;
				if (GetAxis(Gamepad.Axis.D_PAD_X) < -0.5f)
					return true;
				break;
			case DraranorSecretCodeInput.RIGHT:
				if (GetAxis(Gamepad.Axis.L_JOYSTICK_X) > 0.5f)
					return true;
				if (GetAxis(Gamepad.Axis.D_PAD_X) > 0.5f)
					return true;
				break;
		}
		return false;
	}

	/// <summary>
	/// Links the active buttons left to right by world x position using explicit navigation,
	/// without wrapping the ends. Two active buttons at the same x make SortedList.Add throw
	/// ArgumentException.
	/// </summary>
	public static void LinkButtonsHorizontally(UnityEngine.UI.Button[] buttons)
	{
		SortedList<float, UnityEngine.UI.Button> buttonsSorted = new SortedList<float, UnityEngine.UI.Button>(buttons.Length);
		for (int i = 0; i < buttons.Length; i++)
		{
			UnityEngine.UI.Button b = buttons[i];
			if (b.gameObject.activeSelf)
				buttonsSorted.Add(b.transform.position.x, b);
		}
		// Navigation is a struct, so copies are edited in this array and only take effect once
		// assigned back through the property.
		Navigation[] navarr = new Navigation[buttonsSorted.Count];
		for (int i = 0; i < buttonsSorted.Count; i++)
			navarr[i] = buttonsSorted.Values[i].navigation;
		for (int i = 0; i < buttonsSorted.Count; i++)
			navarr[i].mode = Navigation.Mode.Explicit;
		for (int i = 0; i < buttonsSorted.Count - 1; i++) //don't set the last one to circlular
		{
			navarr[i].selectOnRight = buttonsSorted.Values[i + 1];
			navarr[i + 1].selectOnLeft = buttonsSorted.Values[i];
		}
		for (int i = 0; i < buttonsSorted.Count; i++)
			buttonsSorted.Values[i].navigation = navarr[i];
	}

}
