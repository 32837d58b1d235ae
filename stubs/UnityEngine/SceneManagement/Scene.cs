// Stand-in for the Unity engine: Scene, a handle on a loaded set of root objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	/// <summary>The state behind a Scene handle.</summary>
	internal sealed class SceneData
	{
		private static int s_iNextHandle = 1;

		internal readonly int m_iHandle = s_iNextHandle++;
		internal string m_strName;
		internal int m_iBuildIndex;
		internal bool m_bLoaded;

		internal SceneData(string _strName, int _iBuildIndex)
		{
			m_strName = _strName;
			m_iBuildIndex = _iBuildIndex;
		}
	}

	public struct Scene
	{
		internal readonly SceneData m_data;

		internal Scene(SceneData _data) => m_data = _data;

		public string name => m_data?.m_strName;

		/// <summary>
		/// The path is built from the scene name under a fixed Assets/Scenes folder, whereas Unity
		/// gives the path of the scene asset that was actually loaded.
		/// </summary>
		public string path => m_data == null ? "" : "Assets/Scenes/" + m_data.m_strName + ".unity";

		public int buildIndex => m_data?.m_iBuildIndex ?? -1;

		public int handle => m_data?.m_iHandle ?? 0;

		public bool isLoaded => m_data != null && m_data.m_bLoaded;

		public int rootCount => GetRootGameObjects().Length;

		public bool IsValid() => m_data != null;

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> li = new List<GameObject>();
			GetRootGameObjects(li);
			return li.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> _liRootGameObjects)
		{
			_liRootGameObjects.Clear();
			if (m_data == null)
			{
				return;
			}
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.transform.m_parent == null && go.m_sceneData == m_data)
				{
					_liRootGameObjects.Add(go);
				}
			}
		}

		public static bool operator ==(Scene _a, Scene _b) => _a.m_data == _b.m_data;

		public static bool operator !=(Scene _a, Scene _b) => _a.m_data != _b.m_data;

		public override bool Equals(object _other) => _other is Scene other && other.m_data == m_data;

		public override int GetHashCode() => handle;

		public override string ToString() => name ?? "";
	}
}
