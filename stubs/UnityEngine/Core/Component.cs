// Stand-in for the Unity engine: Component, a part attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;

		public Transform transform => m_gameObject?.m_transform;

		public string tag
		{
			get => m_gameObject.tag;
			set => m_gameObject.tag = value;
		}

		internal override string GetName() => m_gameObject != null ? m_gameObject.name : base.GetName();

		internal override void SetName(string _strName)
		{
			if (m_gameObject != null)
			{
				m_gameObject.name = _strName;
			}
			else
			{
				base.SetName(_strName);
			}
		}

		public bool CompareTag(string _strTag) => m_gameObject.CompareTag(_strTag);

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();

		public Component GetComponent(Type _type) => m_gameObject.GetComponent(_type);

		public bool TryGetComponent<T>(out T _component) => m_gameObject.TryGetComponent(out _component);

		public bool TryGetComponent(Type _type, out Component _component) => m_gameObject.TryGetComponent(_type, out _component);

		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();

		public void GetComponents<T>(List<T> _liResults) => m_gameObject.GetComponents(_liResults);

		public Component[] GetComponents(Type _type) => m_gameObject.GetComponents(_type);

		public T GetComponentInChildren<T>(bool _bIncludeInactive = false) => m_gameObject.GetComponentInChildren<T>(_bIncludeInactive);

		public Component GetComponentInChildren(Type _type, bool _bIncludeInactive = false) => m_gameObject.GetComponentInChildren(_type, _bIncludeInactive);

		public T[] GetComponentsInChildren<T>(bool _bIncludeInactive = false) => m_gameObject.GetComponentsInChildren<T>(_bIncludeInactive);

		public void GetComponentsInChildren<T>(List<T> _liResults) => m_gameObject.GetComponentsInChildren(false, _liResults);

		public void GetComponentsInChildren<T>(bool _bIncludeInactive, List<T> _liResults) => m_gameObject.GetComponentsInChildren(_bIncludeInactive, _liResults);

		public Component[] GetComponentsInChildren(Type _type, bool _bIncludeInactive = false) => m_gameObject.GetComponentsInChildren(_type, _bIncludeInactive);

		public T GetComponentInParent<T>(bool _bIncludeInactive = false) => m_gameObject.GetComponentInParent<T>(_bIncludeInactive);

		public Component GetComponentInParent(Type _type, bool _bIncludeInactive = false) => m_gameObject.GetComponentInParent(_type, _bIncludeInactive);

		public T[] GetComponentsInParent<T>(bool _bIncludeInactive = false) => m_gameObject.GetComponentsInParent<T>(_bIncludeInactive);
	}
}
