/*
 * Dynamic dialog whose popup counts down: the timeout is set on the popup before the normal Show
 * runs.
 */
using System;
using UnityEngine;

public class TimedDynamicDialog : DynamicDialog
{
	public TimedDynamicDialog(Transform xForm)
		: base(xForm)
	{

	}
	public void Show(string header, string message, Sprite image, bool sdf, Action<int> result, float timeout, params string[] options)
	{
		((TimedPopupDialog)popupDialog).SetTimeout(timeout);
		base.Show(header, message, image, sdf, result, options);
	}
}
