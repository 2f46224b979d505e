// Stand-in for the trail component (Trails.TrailEmitter): the trail settings and whether a trail is being drawn, as state.
using System;
using UnityEngine;

namespace Trails
{
	public class TrailEmitter : MonoBehaviour
	{
		public float width = 1f;
		public float roughness;
		public bool softSourceEnd;
		public Material material;
		public float decayTime = 1f;

		bool active;

		/// <summary>
		/// True between NewTrail and EndTrail.
		/// </summary>
		public bool Active
		{
			get { return active; }
		}

		public void NewTrail()
		{
			active = true;
		}

		public void EndTrail()
		{
			active = false;
		}
	}
}
