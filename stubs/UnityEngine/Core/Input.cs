// Stand-in for the Unity engine: Input, Touch, TouchPhase and KeyCode. Nothing is pressed or touched unless the host or a
// test sets it: Input.SetKey, SetButton, SetMouseButton, SetAxis, SetMousePosition, SetTouches, SetAcceleration,
// SetJoystickNames.
// A key, button or mouse button set down (or up) reads as "Down" (or "Up") until the end of the next frame EngineLoop.Step runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum TouchType
	{
		Direct = 0,
		Indirect = 1,
		Stylus = 2
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float maximumPossiblePressure { get; set; }
		public TouchType type { get; set; }
		public float radius { get; set; }
		public float radiusVariance { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Print = 316,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		JoystickButton0 = 330,
		JoystickButton1 = 331,
		JoystickButton2 = 332,
		JoystickButton3 = 333,
		JoystickButton4 = 334,
		JoystickButton5 = 335,
		JoystickButton6 = 336,
		JoystickButton7 = 337,
		JoystickButton8 = 338,
		JoystickButton9 = 339,
		JoystickButton10 = 340,
		JoystickButton11 = 341,
		JoystickButton12 = 342,
		JoystickButton13 = 343,
		JoystickButton14 = 344,
		JoystickButton15 = 345,
		JoystickButton16 = 346,
		JoystickButton17 = 347,
		JoystickButton18 = 348,
		JoystickButton19 = 349
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>();
		static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
		static readonly HashSet<string> s_ButtonsUp = new HashSet<string>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Touch[] s_Touches = new Touch[0];
		static Vector3 s_MousePosition;
		static Vector3 s_Acceleration;
		static string[] s_JoystickNames = new string[0];

		public static bool multiTouchEnabled { get; set; } = true;

		public static bool simulateMouseWithTouches { get; set; } = true;

		public static bool touchSupported
		{
			get { return true; }
		}

		public static bool mousePresent
		{
			get { return false; }
		}

		// ---- setters for the host and tests ----

		/// <summary>
		/// Presses (true) or releases (false) a key; the change reads as GetKeyDown/GetKeyUp for one frame.
		/// </summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				if (s_KeysHeld.Add(key))
					s_KeysDown.Add(key);
			}
			else if (s_KeysHeld.Remove(key))
				s_KeysUp.Add(key);
		}

		/// <summary>
		/// Presses or releases a named virtual button (as GetButton reads it).
		/// </summary>
		public static void SetButton(string buttonName, bool down)
		{
			if (down)
			{
				if (s_ButtonsHeld.Add(buttonName))
					s_ButtonsDown.Add(buttonName);
			}
			else if (s_ButtonsHeld.Remove(buttonName))
				s_ButtonsUp.Add(buttonName);
		}

		/// <summary>
		/// Presses or releases mouse button 0, 1 or 2 (KeyCode.Mouse0 to Mouse2).
		/// </summary>
		public static void SetMouseButton(int button, bool down)
		{
			SetKey(KeyCode.Mouse0 + button, down);
		}

		/// <summary>
		/// Sets the value a named axis answers (GetAxis and GetAxisRaw), -1 to 1.
		/// </summary>
		public static void SetAxis(string axisName, float value)
		{
			s_Axes[axisName] = Mathf.Clamp(value, -1f, 1f);
		}

		public static void SetMousePosition(Vector3 position)
		{
			s_MousePosition = position;
		}

		/// <summary>
		/// Sets the touches on the screen (kept until set again; none clears them).
		/// </summary>
		public static void SetTouches(params Touch[] touches)
		{
			s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
		}

		public static void SetAcceleration(Vector3 acceleration)
		{
			s_Acceleration = acceleration;
		}

		/// <summary>
		/// Sets the names of the connected joysticks (an empty name is a free slot).
		/// </summary>
		public static void SetJoystickNames(params string[] names)
		{
			s_JoystickNames = names != null ? (string[])names.Clone() : new string[0];
		}

		// ---- what the game reads ----

		public static bool GetKey(KeyCode key)
		{
			return s_KeysHeld.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_KeysUp.Contains(key);
		}

		public static bool GetKey(string name)
		{
			return GetKey(KeyOf(name));
		}

		public static bool GetKeyDown(string name)
		{
			return GetKeyDown(KeyOf(name));
		}

		public static bool GetKeyUp(string name)
		{
			return GetKeyUp(KeyOf(name));
		}

		static KeyCode KeyOf(string name)
		{
			KeyCode key;
			if (name != null && name.Length == 1 && char.IsLetterOrDigit(name[0]))
				return char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : (KeyCode)char.ToLowerInvariant(name[0]);
			if (name != null && Enum.TryParse<KeyCode>(name.Replace(" ", ""), true, out key))
				return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetButton(string buttonName)
		{
			return s_ButtonsHeld.Contains(buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return s_ButtonsDown.Contains(buttonName);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return s_ButtonsUp.Contains(buttonName);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static Vector2 mouseScrollDelta
		{
			get { return new Vector2(0f, 0f); }
		}

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length)
				throw new ArgumentException("Index out of bounds.");
			return s_Touches[index];
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Vector3 acceleration
		{
			get { return s_Acceleration; }
		}

		public static bool anyKey
		{
			get { return s_KeysHeld.Count > 0 || s_ButtonsHeld.Count > 0 || s_Touches.Length > 0; }
		}

		public static bool anyKeyDown
		{
			get { return s_KeysDown.Count > 0 || s_ButtonsDown.Count > 0; }
		}

		public static string inputString
		{
			get { return ""; }
		}

		public static string[] GetJoystickNames()
		{
			return (string[])s_JoystickNames.Clone();
		}

		public static void ResetInputAxes()
		{
			s_Axes.Clear();
			s_KeysHeld.Clear();
			s_ButtonsHeld.Clear();
		}

		// Called by EngineLoop at the end of each frame: Down/Up last one frame.
		internal static void EndFrame()
		{
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			s_ButtonsDown.Clear();
			s_ButtonsUp.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			s_KeysHeld.Clear();
			s_ButtonsHeld.Clear();
			s_Axes.Clear();
			s_Touches = new Touch[0];
			s_MousePosition = new Vector3(0f, 0f, 0f);
			s_Acceleration = new Vector3(0f, 0f, 0f);
			s_JoystickNames = new string[0];
		}
	}
}
