// Stand-in for the Unity engine: GUILayout (immediate-mode debug GUI; nothing is drawn).
using System;

namespace UnityEngine
{
	public class GUILayout
	{
		public static void Label(string text)
		{
		}
	}
}
