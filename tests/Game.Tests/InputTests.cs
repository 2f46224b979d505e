// Gamepad and touch input: a TV remote moves and submits the menu selection through Gamepad and the input module, a stick's drift inside the dead zone moves nothing; touch steers the car through InputManager.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class InputTests : EngineTest
	{
		readonly ExceptionLog log = new ExceptionLog();

		public override void Dispose()
		{
			log.Dispose();
			base.Dispose();
		}

		static Button MakeButton(string name, float x)
		{
			Button button = new GameObject(name).AddComponent<Button>();
			button.transform.position = new Vector3(x, 0f, 0f);
			return button;
		}

		internal static void Press(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineLoop.Run(3, null);
			Input.SetKey(key, false);
			EngineLoop.Step();
		}

		[Fact]
		public void RemoteMovesTheSelectionAndSubmitsIt()
		{
			// The menu scene's event system with the game's input module, and a row of buttons.
			GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
			eventSystem.AddComponent<DraranorStandaloneInputModule>();
			BrakesGlobal.Create();
			Button left = MakeButton("Vehicle", -100f);
			Button middle = MakeButton("Restart", 0f);
			Button right = MakeButton("Share", 100f);
			int clicked = 0;
			right.onClick.AddListener(() => clicked++);
			Gamepad.LinkButtonsHorizontally(new Button[] { right, left, middle });
			Gamepad.SetFirstButtonForNavigation(middle);
			EngineLoop.Step();
			Assert.False(Gamepad.UsingGamepad());

			// A remote's right key takes over: the first button is selected, then the selection moves right.
			Input.SetJoystickNames("Android TV Remote");
			Press(KeyCode.RightArrow);
			Assert.True(Gamepad.UsingGamepad());
			Assert.Same(right.gameObject, Gamepad.GetCurrentlySelected());
			Press(KeyCode.JoystickButton0);
			Assert.Equal(1, clicked);

			// A controller takes over; its stick drifting inside the dead zone leaves the selection where it is.
			Input.SetJoystickNames("Android TV Remote", "NVIDIA Corporation NVIDIA Controller v01");
			Press(KeyCode.JoystickButton2);
			Input.SetAxis("X axis", -0.15f);
			EngineLoop.Run(3, null);
			Assert.Same(right.gameObject, Gamepad.GetCurrentlySelected());

			// A touch hands input back to the screen; Escape still answers as BACK.
			Input.SetTouches(new Touch());
			EngineLoop.Step();
			Assert.False(Gamepad.UsingGamepad());
			Input.SetKey(KeyCode.Escape, true);
			Assert.True(Gamepad.GetButtonDown(Gamepad.Button.BACK));
		}

		[Fact]
		public void RemoteKeepsAToggleSelectedAndLeavesAScrollListForTheFirstButton()
		{
			GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
			eventSystem.AddComponent<DraranorStandaloneInputModule>();
			BrakesGlobal.Create();
			Button restart = MakeButton("Restart", 0f);
			// Right of it a toggle, as a plain Selectable (no Button); and a scroll list, which is no Selectable.
			Selectable toggle = new GameObject("SoundToggle").AddComponent<Selectable>();
			toggle.transform.position = new Vector3(100f, 0f, 0f);
			DraranorScrollRect list = new GameObject("List").AddComponent<DraranorScrollRect>();
			Gamepad.SetFirstButtonForNavigation(restart);
			EngineLoop.Step();

			// The remote's right key moves the selection onto the toggle, which stays selected.
			Input.SetJoystickNames("Android TV Remote");
			Press(KeyCode.RightArrow);
			Assert.Same(toggle.gameObject, Gamepad.GetCurrentlySelected());
			Assert.Empty(log.exceptions);

			// A click selects the list; it takes no remote navigation, so the first button is selected again.
			list.OnPointerClick(new PointerEventData(EventSystem.current));
			EngineLoop.Step();
			Assert.Same(restart.gameObject, Gamepad.GetCurrentlySelected());
			Assert.Empty(log.exceptions);
		}

		[Fact]
		public void TouchSteersAndReleasedSteeringStraightensGradually()
		{
			Screen.SetResolution(1000, 2000, true);
			InputManager input = new GameObject("InputManager").AddComponent<InputManager>();
			input.testSteering = true;
			Input.SetTouches(new Touch { position = new Vector2(900f, 500f) });
			EngineLoop.Run(30, null);
			Assert.Equal(1f, InputManager.steeringInputValue);

			// Released: straightenRate (1 a second) brings it back, a little each fixed step.
			Input.SetTouches();
			EngineLoop.Run(6, null);
			Assert.InRange(InputManager.steeringInputValue, 0.8f, 0.95f);
		}
	}
}
