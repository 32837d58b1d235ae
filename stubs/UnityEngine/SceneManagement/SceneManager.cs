// Stand-in for the Unity engine: SceneManager, scenes as named sets of root objects built by registered callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	public enum UnloadSceneOptions
	{
		None = 0,
		UnloadAllEmbeddedSceneObjects = 1,
	}

	public static class SceneManager
	{
		private static readonly List<string> s_liRegisteredNames = new List<string>();
		private static readonly Dictionary<string, Action<Scene>> s_dictBuilders = new Dictionary<string, Action<Scene>>();
		private static readonly List<SceneData> s_liLoaded = new List<SceneData>();
		private static SceneData s_active;
		private static SceneData s_building;
		private static SceneData s_dontDestroyOnLoad;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static event Action<Scene> sceneUnloaded;

		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Registers a scene that LoadScene/LoadSceneAsync can load by name (its build index is the registration order).
		/// The callback creates the scene's objects; they go into the scene being loaded.</summary>
		public static void RegisterScene(string _strName, Action<Scene> _build)
		{
			// Scenes come only from these registered callbacks, not from Unity's build settings;
			// registering a name again replaces its callback but keeps its build index.
			if (!s_dictBuilders.ContainsKey(_strName))
			{
				s_liRegisteredNames.Add(_strName);
			}
			s_dictBuilders[_strName] = _build;
		}

		public static int sceneCount => s_liLoaded.Count;

		public static int sceneCountInBuildSettings => s_liRegisteredNames.Count;

		/// <summary>The scene new root objects go to: the scene being built, else the active scene (an empty one made on demand).</summary>
		internal static SceneData SceneForNewObjects
		{
			get
			{
				if (s_building != null)
				{
					return s_building;
				}
				if (s_active == null)
				{
					s_active = new SceneData("Untitled", -1) { m_bLoaded = true };
					s_liLoaded.Add(s_active);
				}
				return s_active;
			}
		}

		internal static Scene DontDestroyOnLoadScene
		{
			get
			{
				if (s_dontDestroyOnLoad == null)
				{
					s_dontDestroyOnLoad = new SceneData("DontDestroyOnLoad", -1) { m_bLoaded = true };
				}
				return new Scene(s_dontDestroyOnLoad);
			}
		}

		public static Scene GetActiveScene() => new Scene(s_active ?? s_building ?? SceneForNewObjects);

		public static bool SetActiveScene(Scene _scene)
		{
			if (!_scene.isLoaded || _scene.m_data == s_dontDestroyOnLoad)
			{
				return false;
			}
			Scene previous = new Scene(s_active);
			s_active = _scene.m_data;
			if (previous != _scene)
			{
				activeSceneChanged?.Invoke(previous, _scene);
			}
			return true;
		}

		public static Scene GetSceneAt(int _iIndex) => new Scene(s_liLoaded[_iIndex]);

		public static Scene GetSceneByName(string _strName)
		{
			foreach (SceneData data in s_liLoaded)
			{
				if (data.m_strName == _strName)
				{
					return new Scene(data);
				}
			}
			return default;
		}

		public static Scene GetSceneByBuildIndex(int _iBuildIndex)
		{
			foreach (SceneData data in s_liLoaded)
			{
				if (data.m_iBuildIndex == _iBuildIndex)
				{
					return new Scene(data);
				}
			}
			return default;
		}

		public static Scene CreateScene(string _strName)
		{
			SceneData data = new SceneData(_strName, -1) { m_bLoaded = true };
			s_liLoaded.Add(data);
			return new Scene(data);
		}

		public static void MoveGameObjectToScene(GameObject _go, Scene _scene)
		{
			if (_go == null || !_scene.IsValid())
			{
				throw new ArgumentException("MoveGameObjectToScene needs a GameObject and a valid scene.");
			}
			if (_go.transform.parent != null)
			{
				Debug.LogError("Gameobject is not a root in a scene");
				return;
			}
			_go.m_sceneData = _scene.m_data;
		}

		// ---------------------------------------------------------------- loading

		public static void LoadScene(string _strName) => LoadScene(_strName, LoadSceneMode.Single);

		/// <summary>
		/// Unity finishes a LoadScene call in the next frame, but this stub builds the scene and
		/// raises sceneLoaded before the call returns.
		/// </summary>
		public static void LoadScene(string _strName, LoadSceneMode _eMode) => Load(_strName, _eMode);

		public static void LoadScene(int _iBuildIndex, LoadSceneMode _eMode = LoadSceneMode.Single) => Load(NameOf(_iBuildIndex), _eMode);

		public static AsyncOperation LoadSceneAsync(string _strName) => LoadSceneAsync(_strName, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(string _strName, LoadSceneMode _eMode)
		{
			if (!s_dictBuilders.ContainsKey(_strName))
			{
				Debug.LogError($"Scene '{_strName}' couldn't be loaded because it has not been registered.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			op.m_onActivate = () => Load(_strName, _eMode);
			EngineLoop.AddOperation(op);
			return op;
		}

		public static AsyncOperation LoadSceneAsync(int _iBuildIndex, LoadSceneMode _eMode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(_iBuildIndex), _eMode);

		public static AsyncOperation UnloadSceneAsync(string _strName) => UnloadSceneAsync(GetSceneByName(_strName));

		public static AsyncOperation UnloadSceneAsync(int _iBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(_iBuildIndex));

		/// <summary>
		/// The options argument is ignored here, whereas in Unity UnloadAllEmbeddedSceneObjects
		/// also unloads the objects embedded in the scene.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(Scene _scene, UnloadSceneOptions _eOptions = UnloadSceneOptions.None)
		{
			if (!_scene.isLoaded || s_liLoaded.Count <= 1)
			{
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			op.m_onActivate = () => Unload(_scene.m_data);
			EngineLoop.AddOperation(op);
			return op;
		}

		private static string NameOf(int _iBuildIndex) => _iBuildIndex >= 0 && _iBuildIndex < s_liRegisteredNames.Count ? s_liRegisteredNames[_iBuildIndex] : "#" + _iBuildIndex;

		private static void Load(string _strName, LoadSceneMode _eMode)
		{
			if (!s_dictBuilders.TryGetValue(_strName, out Action<Scene> build))
			{
				Debug.LogError($"Scene '{_strName}' couldn't be loaded because it has not been registered.");
				return;
			}
			if (_eMode == LoadSceneMode.Single)
			{
				foreach (SceneData old in new List<SceneData>(s_liLoaded))
				{
					Unload(old);
				}
			}
			SceneData data = new SceneData(_strName, s_liRegisteredNames.IndexOf(_strName));
			s_liLoaded.Add(data);
			Scene scene = new Scene(data);
			SceneData previousBuilding = s_building;
			s_building = data;
			try
			{
				build?.Invoke(scene);
			}
			finally
			{
				s_building = previousBuilding;
			}
			data.m_bLoaded = true;
			if (_eMode == LoadSceneMode.Single || s_active == null)
			{
				SetActiveScene(scene);
			}
			sceneLoaded?.Invoke(scene, _eMode);
		}

		private static void Unload(SceneData _data)
		{
			if (!s_liLoaded.Contains(_data))
			{
				return;
			}
			foreach (GameObject go in new Scene(_data).GetRootGameObjects())
			{
				EngineLoop.DestroyNow(go);
			}
			_data.m_bLoaded = false;
			s_liLoaded.Remove(_data);
			if (s_active == _data)
			{
				s_active = null;
				if (s_liLoaded.Count > 0)
				{
					SetActiveScene(new Scene(s_liLoaded[0]));
				}
			}
			sceneUnloaded?.Invoke(new Scene(_data));
		}

		/// <summary>Forgets all loaded scenes (the registry stays), for EngineLoop.Reset.</summary>
		internal static void ResetScenes()
		{
			s_liLoaded.Clear();
			s_active = null;
			s_building = null;
			s_dontDestroyOnLoad = null;
		}
	}
}
