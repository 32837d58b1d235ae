// Stand-in for the Unity engine: Object, the base of everything the engine owns (naming, cloning, destruction).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public class Object
	{
		private static int s_iNextInstanceId = 1;

		private readonly int m_iInstanceId = s_iNextInstanceId++;
		private string m_strName = "";
		internal bool m_bDestroyed;

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get => GetName();
			set => SetName(value);
		}

		internal virtual string GetName() => m_strName;

		internal virtual void SetName(string _strName) => m_strName = _strName ?? "";

		public int GetInstanceID() => m_iInstanceId;

		public override string ToString() => m_bDestroyed ? "null" : $"{name} ({GetType().FullName})";

		public override bool Equals(object _other) => _other is Object other ? this == other : (_other == null && m_bDestroyed);

		public override int GetHashCode() => m_iInstanceId;

		public static bool operator ==(Object _a, Object _b)
		{
			bool bANull = ReferenceEquals(_a, null) || _a.m_bDestroyed;
			bool bBNull = ReferenceEquals(_b, null) || _b.m_bDestroyed;
			if (bANull || bBNull)
			{
				return bANull && bBNull;
			}
			return ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) => !(_a == _b);

		public static implicit operator bool(Object _o) => !ReferenceEquals(_o, null) && !_o.m_bDestroyed;

		// ---------------------------------------------------------------- cloning

		public static T Instantiate<T>(T _original) where T : Object => (T)Instantiate((Object)_original);

		public static T Instantiate<T>(T _original, Transform _parent) where T : Object => Instantiate(_original, _parent, false);

		public static T Instantiate<T>(T _original, Transform _parent, bool _bInstantiateInWorldSpace) where T : Object
			=> (T)Cloner.Clone(_original, _parent, _bInstantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);

		public static T Instantiate<T>(T _original, Vector3 _v3Position, Quaternion _qRotation) where T : Object
			=> (T)Cloner.Clone(_original, null, false, true, _v3Position, _qRotation);

		public static T Instantiate<T>(T _original, Vector3 _v3Position, Quaternion _qRotation, Transform _parent) where T : Object
			=> (T)Cloner.Clone(_original, _parent, false, true, _v3Position, _qRotation);

		public static Object Instantiate(Object _original) => Cloner.Clone(_original, null, true, false, Vector3.zero, Quaternion.identity);

		public static Object Instantiate(Object _original, Transform _parent) => Cloner.Clone(_original, _parent, false, false, Vector3.zero, Quaternion.identity);

		public static Object Instantiate(Object _original, Vector3 _v3Position, Quaternion _qRotation)
			=> Cloner.Clone(_original, null, false, true, _v3Position, _qRotation);

		public static Object Instantiate(Object _original, Vector3 _v3Position, Quaternion _qRotation, Transform _parent)
			=> Cloner.Clone(_original, _parent, false, true, _v3Position, _qRotation);

		// ---------------------------------------------------------------- destruction

		/// <summary>Destroys the object at the end of the frame, or after the delay.</summary>
		public static void Destroy(Object _obj, float _fDelay = 0f)
		{
			if (_obj)
			{
				EngineLoop.QueueDestroy(_obj, _fDelay);
			}
		}

		/// <summary>
		/// The flag is ignored here; Unity refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object _obj, bool _bAllowDestroyingAssets = false)
		{
			if (_obj)
			{
				EngineLoop.DestroyNow(_obj);
			}
		}

		/// <summary>
		/// Here the root of a child object is moved; Unity moves only root objects (or components
		/// on them) and warns for any other.
		/// </summary>
		public static void DontDestroyOnLoad(Object _target)
		{
			GameObject go = _target as GameObject ?? (_target as Component)?.gameObject;
			if (go)
			{
				SceneManagement.SceneManager.MoveGameObjectToScene(go.transform.root.gameObject, SceneManagement.SceneManager.DontDestroyOnLoadScene);
			}
		}

		// ---------------------------------------------------------------- finding

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

		public static T FindObjectOfType<T>(bool _bIncludeInactive) where T : Object => (T)FindObjectOfType(typeof(T), _bIncludeInactive);

		public static Object FindObjectOfType(Type _type) => FindObjectOfType(_type, false);

		public static Object FindObjectOfType(Type _type, bool _bIncludeInactive)
		{
			foreach (Object obj in EngineLoop.EnumerateObjects(_type, _bIncludeInactive))
			{
				return obj;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

		public static T[] FindObjectsOfType<T>(bool _bIncludeInactive) where T : Object
		{
			List<T> li = new List<T>();
			foreach (Object obj in EngineLoop.EnumerateObjects(typeof(T), _bIncludeInactive))
			{
				li.Add((T)obj);
			}
			return li.ToArray();
		}

		public static Object[] FindObjectsOfType(Type _type) => FindObjectsOfType(_type, false);

		public static Object[] FindObjectsOfType(Type _type, bool _bIncludeInactive)
		{
			return new List<Object>(EngineLoop.EnumerateObjects(_type, _bIncludeInactive)).ToArray();
		}

		/// <summary>Called when the object is destroyed, after the scripts' OnDestroy.</summary>
		internal virtual void OnEngineDestroy()
		{
		}
	}
}
