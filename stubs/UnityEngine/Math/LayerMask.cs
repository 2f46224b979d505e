// Stand-in for the Unity engine: LayerMask (bit mask of the 32 object layers) and the project's layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		private int m_Mask;

		// The project's layers: the engine's built-in ones and the names the scripts ask for.
		private static readonly string[] layerNames = new string[]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ground", "Vehicle", "Vehicle_Traffic", "Driver", "Destructible", "DestructibleSmall", "DestructibleTrigger", "HamsterBall",
			"Projectile", "Shadows", "", "", "", "", "", "",
			"", "", "", "", "", "", "", ""
		};

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = intVal;
			return mask;
		}

		// Layer index of a name, or -1 when no layer has it.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(layerNames, layerName);
		}
	}
}
