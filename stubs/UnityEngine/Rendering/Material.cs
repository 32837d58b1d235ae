// Stand-in for the Unity engine: Shader and Material, property values kept as state; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> s_dictPropertyIds = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> s_dictShaders = new Dictionary<string, Shader>();

		/// <summary>A unique id per property name, handed out in order of first use.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_dictPropertyIds.TryGetValue(name, out id))
			{
				id = s_dictPropertyIds.Count + 1;
				s_dictPropertyIds[name] = id;
			}
			return id;
		}

		/// <summary>The shader of that name; every name exists headless, made on first use.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_dictShaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				s_dictShaders[name] = shader;
			}
			return shader;
		}
	}

	/// <summary>Property values by id; a property exists once it has been set.</summary>
	public class Material : Object
	{
		private static readonly int s_iColorId = Shader.PropertyToID("_Color");

		private readonly Dictionary<int, Color> m_dictColors = new Dictionary<int, Color>();
		private readonly Dictionary<int, float> m_dictFloats = new Dictionary<int, float>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_dictColors = new Dictionary<int, Color>(source.m_dictColors);
			m_dictFloats = new Dictionary<int, float>(source.m_dictFloats);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor(s_iColorId); }
			set { SetColor(s_iColorId, value); }
		}

		public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return m_dictColors.ContainsKey(nameID) || m_dictFloats.ContainsKey(nameID); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_dictColors[nameID] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { Color c; return m_dictColors.TryGetValue(nameID, out c) ? c : Color.clear; }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_dictFloats[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { float f; return m_dictFloats.TryGetValue(nameID, out f) ? f : 0f; }
	}
}
