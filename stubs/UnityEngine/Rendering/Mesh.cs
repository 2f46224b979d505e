// Stand-in for the Unity engine: Mesh (vertex arrays and sub-mesh indices kept as plain data), BoneWeight, MeshTopology, MeshFilter, CombineInstance.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only Triangles is defined here; Unity's MeshTopology also has Quads, Lines, LineStrip and
	/// Points.
	/// </summary>
	public enum MeshTopology
	{
		Triangles = 0
	}

	public struct BoneWeight
	{
		public int boneIndex0;
		public int boneIndex1;
		public int boneIndex2;
		public int boneIndex3;
		public float weight0;
		public float weight1;
		public float weight2;
		public float weight3;
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Color[] m_Colors = new Color[0];
		Vector2[] m_Uv = new Vector2[0];
		BoneWeight[] m_BoneWeights = new BoneWeight[0];
		Matrix4x4[] m_Bindposes = new Matrix4x4[0];
		List<int[]> subMeshIndices = new List<int[]>();
		List<MeshTopology> subMeshTopology = new List<MeshTopology>();

		// Arrays go in and out as copies, as Unity's do.
		static T[] Copy<T>(T[] source)
		{
			return source != null ? (T[])source.Clone() : new T[0];
		}

		public Bounds bounds { get; private set; }

		public int vertexCount { get { return m_Vertices.Length; } }

		public Vector3[] vertices
		{
			get { return Copy(m_Vertices); }
			set { m_Vertices = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return Copy(m_Normals); }
			set { m_Normals = Copy(value); }
		}

		public Color[] colors
		{
			get { return Copy(m_Colors); }
			set { m_Colors = Copy(value); }
		}

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++)
					result[i] = m_Colors[i];
				return result;
			}
			set
			{
				Color[] result = new Color[value != null ? value.Length : 0];
				for (int i = 0; i < result.Length; i++)
					result[i] = value[i];
				m_Colors = result;
			}
		}

		public Vector2[] uv
		{
			get { return Copy(m_Uv); }
			set { m_Uv = Copy(value); }
		}

		public BoneWeight[] boneWeights
		{
			get { return Copy(m_BoneWeights); }
			set { m_BoneWeights = Copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return Copy(m_Bindposes); }
			set { m_Bindposes = Copy(value); }
		}

		public int subMeshCount
		{
			get { return subMeshIndices.Count; }
			set
			{
				while (subMeshIndices.Count < value)
				{
					subMeshIndices.Add(new int[0]);
					subMeshTopology.Add(MeshTopology.Triangles);
				}
				if (subMeshIndices.Count > value)
				{
					subMeshIndices.RemoveRange(value, subMeshIndices.Count - value);
					subMeshTopology.RemoveRange(value, subMeshTopology.Count - value);
				}
			}
		}

		/// <summary>
		/// Bounds are left as they were and indices are not checked against the vertex count,
		/// unlike Unity, which recalculates bounds by default and reports indices that point past
		/// the vertices.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh >= subMeshCount)
				subMeshCount = submesh + 1;
			subMeshIndices[submesh] = Copy(indices);
			subMeshTopology[submesh] = topology;
		}

		public int[] GetIndices(int submesh)
		{
			return Copy(subMeshIndices[submesh]);
		}

		public uint GetIndexCount(int submesh)
		{
			return (uint)subMeshIndices[submesh].Length;
		}

		public MeshTopology GetTopology(int submesh)
		{
			return subMeshTopology[submesh];
		}

		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Colors = new Color[0];
			m_Uv = new Vector2[0];
			m_BoneWeights = new BoneWeight[0];
			subMeshIndices.Clear();
			subMeshTopology.Clear();
			bounds = new Bounds();
		}

		/// <summary>Sets bounds to the box around the vertices.</summary>
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			bounds = b;
		}

		// A copy of every array, for MeshFilter.mesh.
		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name + " Instance";
			copy.m_Vertices = m_Vertices;
			copy.m_Normals = m_Normals;
			copy.m_Colors = m_Colors;
			copy.m_Uv = m_Uv;
			copy.m_BoneWeights = m_BoneWeights;
			copy.m_Bindposes = m_Bindposes;
			copy.bounds = bounds;
			copy.subMeshIndices = new List<int[]>(subMeshIndices);
			copy.subMeshTopology = new List<MeshTopology>(subMeshTopology);
			return copy;
		}

		/// <summary>There is no graphics device to upload to: the data stays readable.</summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; instanced = false; }
		}

		/// <summary>On first read the shared mesh is replaced by a copy owned by this filter, as Unity does.</summary>
		public Mesh mesh
		{
			get
			{
				// With no mesh assigned this answers null, unlike Unity, which creates a new empty
				// mesh and assigns it to the filter.
				if (!instanced && m_Mesh != null)
				{
					m_Mesh = m_Mesh.Copy();
					instanced = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; instanced = true; }
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}
}
