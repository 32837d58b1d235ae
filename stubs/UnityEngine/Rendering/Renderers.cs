// Stand-in for the Unity engine: the renderer components, as plain state (materials, colours, line points); nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_arSharedMaterials = new Material[0];
		private bool m_bMaterialsInstanced;

		public bool enabled { get; set; } = true;

		public uint renderingLayerMask { get; set; } = 1u;

		public Material sharedMaterial
		{
			get { return m_arSharedMaterials.Length > 0 ? m_arSharedMaterials[0] : null; }
			set
			{
				if (m_arSharedMaterials.Length == 0) { m_arSharedMaterials = new Material[1]; }
				m_arSharedMaterials[0] = value;
				m_bMaterialsInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_arSharedMaterials.Clone(); }
			set
			{
				m_arSharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
				m_bMaterialsInstanced = false;
			}
		}

		/// <summary>This renderer's own copy of its first material, made on first access as the engine does.</summary>
		public Material material
		{
			get
			{
				InstanceMaterials();
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				InstanceMaterials();
				return sharedMaterials;
			}
			set { sharedMaterials = value; }
		}

		private void InstanceMaterials()
		{
			if (m_bMaterialsInstanced) { return; }
			for (int i = 0; i < m_arSharedMaterials.Length; i++)
			{
				if (m_arSharedMaterials[i] != null)
				{
					Material copy = new Material(m_arSharedMaterials[i]);
					copy.name = m_arSharedMaterials[i].name + " (Instance)";
					m_arSharedMaterials[i] = copy;
				}
			}
			m_bMaterialsInstanced = true;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] m_arPositions = new Vector3[2];

		/// <summary>Changing the count keeps the points that remain and adds points at the origin.</summary>
		public int positionCount
		{
			get { return m_arPositions.Length; }
			set { Array.Resize(ref m_arPositions, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position) { m_arPositions[index] = position; }

		public Vector3 GetPosition(int index) { return m_arPositions[index]; }
	}

	public class TrailRenderer : Renderer
	{
		/// <summary>Seconds a trail point lives.</summary>
		public float time { get; set; } = 5f;

		public bool emitting { get; set; } = true;

		/// <summary>Removes the trail's points; headless there are none to remove.</summary>
		public void Clear()
		{
		}
	}
}
