// Stand-in for the Unity engine: GameObject, a named, layered, activatable holder of components in a scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_liComponents = new List<Component>();
		internal Transform m_transform;
		internal bool m_bActiveSelf = true;
		internal SceneData m_sceneData;
		private int m_iLayer;
		private string m_strTag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string _strName)
		{
			name = _strName;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_liComponents.Add(m_transform);
			m_sceneData = SceneManager.SceneForNewObjects;
			EngineLoop.RegisterGameObject(this);
		}

		public GameObject(string _strName, params Type[] _arComponents) : this(_strName)
		{
			foreach (Type type in _arComponents)
			{
				AddComponent(type);
			}
		}

		public GameObject gameObject => this;

		public Transform transform => m_transform;

		public int layer
		{
			get => m_iLayer;
			// Any value is stored here; Unity rejects a layer outside 0 to 31 with an error.
			set => m_iLayer = value;
		}

		public string tag
		{
			get => m_strTag;
			// Any non-null string is accepted here, and null turns into Untagged; Unity throws for
			// a tag that is not defined in its tag manager.
			set => m_strTag = value ?? "Untagged";
		}

		/// <summary>
		/// A plain string comparison here; Unity also reports an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string _strTag) => m_strTag == _strTag;

		public Scene scene => new Scene(transform.root.gameObject.m_sceneData);

		public bool activeSelf => m_bActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (m_bDestroyed)
				{
					return false;
				}
				Transform t = m_transform;
				while (t != null)
				{
					if (!t.m_gameObject.m_bActiveSelf)
					{
						return false;
					}
					t = t.m_parent;
				}
				return true;
			}
		}

		public void SetActive(bool _bValue)
		{
			if (m_bActiveSelf == _bValue)
			{
				return;
			}
			List<(GameObject, bool)> liBefore = EngineLoop.CaptureActiveStates(this);
			m_bActiveSelf = _bValue;
			EngineLoop.ApplyActiveStateChanges(liBefore);
		}

		// ---------------------------------------------------------------- components

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type _type) => EngineLoop.AddComponent(this, _type);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type _type)
		{
			foreach (Component c in m_liComponents)
			{
				if (!c.m_bDestroyed && _type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public bool TryGetComponent<T>(out T _component)
		{
			_component = GetComponent<T>();
			return _component != null && !(_component is Object o && !o);
		}

		public bool TryGetComponent(Type _type, out Component _component)
		{
			_component = GetComponent(_type);
			return _component != null;
		}

		public T[] GetComponents<T>()
		{
			List<T> li = new List<T>();
			GetComponents(li);
			return li.ToArray();
		}

		public void GetComponents<T>(List<T> _liResults)
		{
			_liResults.Clear();
			AddComponentsOf(typeof(T), _liResults);
		}

		public Component[] GetComponents(Type _type)
		{
			List<Component> li = new List<Component>();
			AddComponentsOf(_type, li);
			return li.ToArray();
		}

		private void AddComponentsOf<T>(Type _type, List<T> _liResults)
		{
			foreach (Component c in m_liComponents)
			{
				if (!c.m_bDestroyed && _type.IsInstanceOfType(c))
				{
					_liResults.Add((T)(object)c);
				}
			}
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool _bIncludeInactive) => (T)(object)GetComponentInChildren(typeof(T), _bIncludeInactive);

		public Component GetComponentInChildren(Type _type) => GetComponentInChildren(_type, false);

		public Component GetComponentInChildren(Type _type, bool _bIncludeInactive)
		{
			if (!_bIncludeInactive && !activeInHierarchy)
			{
				return null;
			}
			Component c = GetComponent(_type);
			if (c != null)
			{
				return c;
			}
			foreach (Transform child in m_transform.m_liChildren)
			{
				c = child.m_gameObject.GetComponentInChildren(_type, _bIncludeInactive);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool _bIncludeInactive)
		{
			List<T> li = new List<T>();
			GetComponentsInChildren(_bIncludeInactive, li);
			return li.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> _liResults) => GetComponentsInChildren(false, _liResults);

		public void GetComponentsInChildren<T>(bool _bIncludeInactive, List<T> _liResults)
		{
			_liResults.Clear();
			CollectInChildren(typeof(T), _bIncludeInactive, _liResults);
		}

		public Component[] GetComponentsInChildren(Type _type, bool _bIncludeInactive = false)
		{
			List<Component> li = new List<Component>();
			CollectInChildren(_type, _bIncludeInactive, li);
			return li.ToArray();
		}

		private void CollectInChildren<T>(Type _type, bool _bIncludeInactive, List<T> _liResults)
		{
			if (!_bIncludeInactive && !activeInHierarchy)
			{
				return;
			}
			AddComponentsOf(_type, _liResults);
			foreach (Transform child in m_transform.m_liChildren)
			{
				child.m_gameObject.CollectInChildren(_type, _bIncludeInactive, _liResults);
			}
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

		public T GetComponentInParent<T>(bool _bIncludeInactive) => (T)(object)GetComponentInParent(typeof(T), _bIncludeInactive);

		public Component GetComponentInParent(Type _type, bool _bIncludeInactive = false)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (_bIncludeInactive || t.m_gameObject.activeInHierarchy)
				{
					Component c = t.m_gameObject.GetComponent(_type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>(bool _bIncludeInactive = false)
		{
			List<T> li = new List<T>();
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (_bIncludeInactive || t.m_gameObject.activeInHierarchy)
				{
					t.m_gameObject.AddComponentsOf(typeof(T), li);
				}
			}
			return li.ToArray();
		}
	}
}
