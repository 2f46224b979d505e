// Stand-in for the Unity engine: Renderer and its kinds (materials, enabled state and bounds kept as state; nothing is drawn).
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool[] instanced = new bool[0];
		public bool enabled = true;

		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		public UnityEngine.Rendering.LightProbeUsage lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
		public UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { SetFirst(value, false); }
		}

		/// <summary>On first read the shared material is replaced by a copy owned by this renderer, as Unity does.</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
					return null;
				if (!instanced[0] && m_Materials[0] != null)
				{
					Material copy = new Material(m_Materials[0]);
					copy.name = m_Materials[0].name + " (Instance)";
					SetFirst(copy, true);
				}
				return m_Materials[0];
			}
			set { SetFirst(value, true); }
		}

		void SetFirst(Material value, bool ownCopy)
		{
			if (m_Materials.Length == 0)
			{
				m_Materials = new Material[1];
				instanced = new bool[1];
			}
			m_Materials[0] = value;
			instanced[0] = ownCopy;
		}

		/// <summary>The world-space box around what the renderer draws; a point at the object's position when there is nothing to measure.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		// The local box carried to world space through the object's transform.
		internal Bounds WorldBounds(Bounds local)
		{
			Vector3 min = local.min, max = local.max;
			Vector3 wMin = Vector3.zero, wMax = Vector3.zero;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
				Vector3 w = transform.TransformPoint(corner);
				if (i == 0)
				{
					wMin = w;
					wMax = w;
				}
				else
				{
					wMin = Vector3.Min(wMin, w);
					wMax = Vector3.Max(wMax, w);
				}
			}
			Bounds b = new Bounds();
			b.SetMinMax(wMin, wMax);
			return b;
		}
	}

	public class MeshRenderer : Renderer
	{
		/// <summary>The mesh filter's mesh bounds in world space.</summary>
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
					return base.bounds;
				return WorldBounds(filter.sharedMesh.bounds);
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = new Color(1f, 1f, 1f, 1f);

		/// <summary>The sprite's rectangle in world units around its pivot.</summary>
		public override Bounds bounds
		{
			get
			{
				if (sprite == null)
					return base.bounds;
				float ppu = sprite.pixelsPerUnit;
				Rect r = sprite.rect;
				Vector3 min = new Vector3(-sprite.pivot.x / ppu, -sprite.pivot.y / ppu, 0f);
				Vector3 max = min + new Vector3(r.width / ppu, r.height / ppu, 0f);
				Bounds local = new Bounds();
				local.SetMinMax(min, max);
				return WorldBounds(local);
			}
		}
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];

		public int positionCount
		{
			get { return positions.Length; }
			set { Array.Resize(ref positions, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}
}
