// Stand-in for the Unity engine: Mesh (vertex and triangle data with its bounds), Sprite and Texture assets.
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] m_arVertices = new Vector3[0];
		private Vector3[] m_arNormals = new Vector3[0];
		private int[] m_arTriangles = new int[0];

		/// <summary>Setting the vertices recalculates the bounds, as the engine does.</summary>
		public Vector3[] vertices
		{
			get { return (Vector3[])m_arVertices.Clone(); }
			set
			{
				m_arVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_arNormals.Clone(); }
			set { m_arNormals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public int[] triangles
		{
			get { return (int[])m_arTriangles.Clone(); }
			set { m_arTriangles = value != null ? (int[])value.Clone() : new int[0]; }
		}

		public int vertexCount { get { return m_arVertices.Length; } }

		public Bounds bounds { get; set; }

		public void Clear()
		{
			m_arVertices = new Vector3[0];
			m_arNormals = new Vector3[0];
			m_arTriangles = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_arVertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_arVertices[0], Vector3.zero);
			for (int i = 1; i < m_arVertices.Length; i++) { b.Encapsulate(m_arVertices[i]); }
			bounds = b;
		}

		/// <summary>Vertex normals as the normalised sum of the face normals of the triangles that use each vertex.</summary>
		public void RecalculateNormals()
		{
			Vector3[] arNormals = new Vector3[m_arVertices.Length];
			for (int i = 0; i + 2 < m_arTriangles.Length; i += 3)
			{
				int a = m_arTriangles[i], b = m_arTriangles[i + 1], c = m_arTriangles[i + 2];
				Vector3 n = Vector3.Cross(m_arVertices[b] - m_arVertices[a], m_arVertices[c] - m_arVertices[a]);
				arNormals[a] += n;
				arNormals[b] += n;
				arNormals[c] += n;
			}
			for (int i = 0; i < arNormals.Length; i++) { arNormals[i] = arNormals[i].normalized; }
			m_arNormals = arNormals;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Sprite : Object
	{
	}
}
