// Stand-in for the Unity engine: Gizmos (editor scene-view drawing; there is no scene view, so nothing is drawn).
using System;

namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static Color color = new Color(1f, 1f, 1f, 1f);

		public static void DrawSphere(Vector3 center, float radius)
		{
		}
	}
}
