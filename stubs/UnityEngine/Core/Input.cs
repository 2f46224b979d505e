// Stand-in for the Unity engine: Input, Touch, TouchPhase and KeyCode. Nothing is pressed, moved or touched unless a test
// sets it: Input.SetKey, SetMouseButton, SetAxis, SetTouches, SetJoystickNames. No virtual button is ever pressed, the
// mouse stays at (0, 0) and the device does not accelerate.
// A key or mouse button set down (or up) reads as "Down" (or "Up") until the end of the next frame EngineLoop.Step runs.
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

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Print = 316,
		Menu = 319,
		Mouse0 = 323,
		JoystickButton0 = 330,
		JoystickButton1 = 331,
		JoystickButton2 = 332,
		JoystickButton3 = 333
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Touch[] s_Touches = new Touch[0];
		static string[] s_JoystickNames = new string[0];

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

		/// <summary>
		/// Sets the touches on the screen (kept until set again; none clears them).
		/// </summary>
		public static void SetTouches(params Touch[] touches)
		{
			s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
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

		public static bool GetButtonDown(string buttonName)
		{
			return false;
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
			get { return Vector3.zero; }
		}

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length)
				throw new ArgumentException("There is no touch " + index + ".");
			return s_Touches[index];
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Vector3 acceleration
		{
			get { return Vector3.zero; }
		}

		public static string[] GetJoystickNames()
		{
			return (string[])s_JoystickNames.Clone();
		}

		// Called by EngineLoop at the end of each frame: Down/Up last one frame.
		internal static void EndFrame()
		{
			s_KeysDown.Clear();
			s_KeysUp.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			s_KeysHeld.Clear();
			s_Axes.Clear();
			s_Touches = new Touch[0];
			s_JoystickNames = new string[0];
		}
	}
}
