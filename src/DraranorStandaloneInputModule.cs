using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The EventSystem's input module for gamepads and TV remotes: Gamepad hands it the current
/// device's axes, inverts, key pad and submit key, and it moves and submits the UI selection with
/// them.
/// </summary>
public class DraranorStandaloneInputModule : StandaloneInputModule
{
	/// <summary>
	/// Turns a device's raw axis pair into the direction the selection moves.
	/// </summary>
	public delegate Vector2 CustomDirectionLogic(Vector2 axis);

	/// <summary>
	/// The second axis pair, the D-pad; horizontalAxis and verticalAxis are the stick.
	/// </summary>
	public string horizontalAxis2;
	public string verticalAxis2;
	public bool verticalAxisInvert;
	public bool verticalAxis2Invert;
	/// <summary>
	/// Keys for UP, DOWN, LEFT and RIGHT, in Gamepad.Button order; null when the device has none.
	/// </summary>
	public KeyCode[] navigationPad;
	public CustomDirectionLogic axis1Logic;
	public CustomDirectionLogic axis2Logic;
	/// <summary>
	/// Axis values nearer zero than this do not move the selection.
	/// </summary>
	public float DEADZONE = 0.25f;
	/// <summary>
	/// Submits when set, in place of the submitButton axis name.
	/// </summary>
	public KeyCode submitButtonKC = KeyCode.None;

	bool mouseDisabled;
	MoveDirection lastMove = MoveDirection.None;
	float nextMoveTime;

	protected override void OnEnable()
	{
		base.OnEnable();
		mouseDisabled = false;
	}

	/// <summary>
	/// Until the module is next enabled, pointer input is left alone and only the device's
	/// navigation and submit are processed.
	/// </summary>
	public void DisableMouse()
	{
		mouseDisabled = true;
	}

	/// <summary>
	/// Sends the select event again, so the selected button shows its highlight.
	/// </summary>
	public void HighlightSelected()
	{
		GameObject selected = eventSystem.currentSelectedGameObject;
		if (selected != null)
		{
			ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.selectHandler);
		}
	}

	public override void Process()
	{
		if (!mouseDisabled)
		{
			base.Process();
			return;
		}

		GameObject selected = eventSystem.currentSelectedGameObject;
		if (selected == null || !eventSystem.sendNavigationEvents)
			return;

		if (!SendMove(selected))
			SendSubmit(selected);
	}

	/// <summary>
	/// The first of stick, D-pad and key pad out of the dead zone gives the direction. A held
	/// direction repeats after repeatDelay, then inputActionsPerSecond times a second.
	/// </summary>
	bool SendMove(GameObject selected)
	{
		Vector2 move = ReadAxes(horizontalAxis, verticalAxis, verticalAxisInvert, axis1Logic);
		if (move.magnitude < DEADZONE)
			move = ReadAxes(horizontalAxis2, verticalAxis2, verticalAxis2Invert, axis2Logic);
		if (move.magnitude < DEADZONE)
			move = ReadPad();

		AxisEventData axisEventData = GetAxisEventData(move.x, move.y, DEADZONE);
		MoveDirection direction = axisEventData.moveDir;
		if (direction == MoveDirection.None)
		{
			lastMove = MoveDirection.None;
			return false;
		}

		float time = Time.unscaledTime;
		if (direction == lastMove && time < nextMoveTime)
			return false;
		nextMoveTime = time + (direction == lastMove ? 1f / inputActionsPerSecond : repeatDelay);
		lastMove = direction;

		ExecuteEvents.Execute(selected, axisEventData, ExecuteEvents.moveHandler);
		return axisEventData.used;
	}

	bool SendSubmit(GameObject selected)
	{
		bool pressed = submitButtonKC != KeyCode.None ? Input.GetKeyDown(submitButtonKC) : (!string.IsNullOrEmpty(submitButton) && Input.GetButtonDown(submitButton));
		if (!pressed)
			return false;

		BaseEventData data = GetBaseEventData();
		ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
		return data.used;
	}

	Vector2 ReadAxes(string horizontal, string vertical, bool invertVertical, CustomDirectionLogic logic)
	{
		Vector2 axis = Vector2.zero;
		if (!string.IsNullOrEmpty(horizontal))
			axis.x = Input.GetAxisRaw(horizontal);
		if (!string.IsNullOrEmpty(vertical))
			axis.y = invertVertical ? -Input.GetAxisRaw(vertical) : Input.GetAxisRaw(vertical);
		return logic != null ? logic(axis) : axis;
	}

	Vector2 ReadPad()
	{
		Vector2 pad = Vector2.zero;
		if (navigationPad == null)
			return pad;
		if (Input.GetKey(navigationPad[(int)Gamepad.Button.UP]))
			pad.y += 1f;
		if (Input.GetKey(navigationPad[(int)Gamepad.Button.DOWN]))
			pad.y -= 1f;
		if (Input.GetKey(navigationPad[(int)Gamepad.Button.LEFT]))
			pad.x -= 1f;
		if (Input.GetKey(navigationPad[(int)Gamepad.Button.RIGHT]))
			pad.x += 1f;
		return pad;
	}
}
