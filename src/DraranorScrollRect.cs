/*
 * A ScrollRect that also scrolls from move events with momentum and from gamepad axes, and selects
 * itself on click or drag so move events reach it. OnMove builds speed, and each Update turns
 * speed into position, decays it, then adds stick and d-pad input.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraranorScrollRect : ScrollRect, IMoveHandler, IPointerClickHandler
{
	const float speedMultiplier = 0.1f;
	
	float xSpeed;
	float ySpeed;

	float hPos;
	float vPos;

	/// <summary>
	/// Each move adds more the faster it already goes: from 0, two rightward moves give 0.1, then
	/// 0.3.
	/// </summary>
	public void OnMove(AxisEventData e)
	{
		if (horizontal) {
			xSpeed += e.moveVector.x * (Mathf.Abs(xSpeed)+speedMultiplier);
		}
		if (vertical) {
			ySpeed += e.moveVector.y * (Mathf.Abs(ySpeed)+speedMultiplier);
		}
	}

	const float JoystickSensitivity = .0175f;
	void Update()
	{
		if (horizontal)
		{
			hPos = horizontalNormalizedPosition + xSpeed * speedMultiplier;
			// Speed loses a tenth of itself each frame.
			xSpeed = Mathf.Lerp(xSpeed, 0, speedMultiplier);
			if (movementType == MovementType.Clamped) hPos = Mathf.Clamp01(hPos);

			float move = (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) * .75f + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X)) * JoystickSensitivity;
			// Dead zone: a full stick gives 0.0175 and a full d-pad 0.013, both above 0.01.
			if (Mathf.Abs(move) > .01f)
			{
				hPos += move;
			}
		}
		if (vertical)
		{
			vPos = verticalNormalizedPosition + ySpeed * speedMultiplier;
			ySpeed = Mathf.Lerp(ySpeed, 0, speedMultiplier);
			if (movementType == MovementType.Clamped) vPos = Mathf.Clamp01(vPos);

			float move = (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) * .75f + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y)) * JoystickSensitivity;
			if (Mathf.Abs(move) > .01f)
			{
				vPos += move;
			}
		}
		normalizedPosition = new Vector2(hPos, vPos);
	}

	public void OnPointerClick(PointerEventData e)
	{
		EventSystem.current.SetSelectedGameObject(gameObject);
	}
	
	public override void OnBeginDrag(PointerEventData eventData)
	{
		EventSystem.current.SetSelectedGameObject(gameObject);
		base.OnBeginDrag(eventData);
	}
}
