/*
 * Bobs an object by a sine of time, setting either its y position (local or world) or its uniform
 * scale, with posOffset added to the result. Start applies the first value at once, and LateUpdate
 * repeats the same calculation every frame.
 */
using System;
using UnityEngine;

public class OscillatingMover : MonoBehaviour
{
	public float phase = 0f;
	public Vector3 posOffset;
	public bool applyToScale;
	public bool useLocalSpace;
	public bool randomPhase;
	public float speed = 1f;
	public float height = 1f;
	public bool useUnscaledTime = true;
	private Transform xForm;
	private void Start()
	{
		xForm = base.transform;
		float angle = 0f;
		angle = ((!useUnscaledTime) ? ((Time.time * speed + phase) * (float)Math.PI) : ((Time.unscaledTime * speed + phase) * (float)Math.PI));
		if (applyToScale)
		{
			float scale = Mathf.Sin(angle) * height / 2f;
			xForm.localScale = new Vector3(scale, scale, scale) + posOffset;
		}
		else
		{
			float y = Mathf.Sin(angle) * height / 2f;
			if (useLocalSpace)
			{
				xForm.localPosition = new Vector3(xForm.localPosition.x, y, xForm.localPosition.z) + posOffset;
			}
			else
			{
				xForm.position = new Vector3(xForm.position.x, y, xForm.position.z) + posOffset;
			}
		}
		// The random phase is drawn after the first placement, so it only shifts later frames.
		if (randomPhase)
		{
			phase = UnityEngine.Random.Range(0f, 1f);
		}
	}
	private void LateUpdate()
	{
		float angle = 0f;
		angle = ((!useUnscaledTime) ? ((Time.time * speed + phase) * (float)Math.PI) : ((Time.unscaledTime * speed + phase) * (float)Math.PI));
		if (applyToScale)
		{
			// The value swings between -height/2 and +height/2. Because the angle is scaled by pi,
			// a speed of 1 gives one full cycle every two seconds.
			float scale = Mathf.Sin(angle) * height / 2f;
			xForm.localScale = new Vector3(scale, scale, scale) + posOffset;
			return;
		}
		float y = Mathf.Sin(angle) * height / 2f;
		if (useLocalSpace)
		{
			xForm.localPosition = new Vector3(xForm.localPosition.x, y, xForm.localPosition.z) + posOffset;
		}
		else
		{
			xForm.position = new Vector3(xForm.position.x, y, xForm.position.z) + posOffset;
		}
	}
}
