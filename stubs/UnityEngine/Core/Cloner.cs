// Stand-in for the Unity engine: the copying behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Copies objects as the engine's serializer does: the serialized fields (public or [SerializeField]/[SerializeReference],
	/// not readonly, not [NonSerialized], not delegates; on the engine's own types every such field) are copied, lists,
	/// arrays, dictionaries and [Serializable] classes deeply; references to objects inside the cloned hierarchy point
	/// into the clone, other references are shared. Other fields keep the values the constructor gives them.
	/// </summary>
	internal static class Cloner
	{
		private const int c_iMaxDepth = 10;
		private static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
		private static readonly Dictionary<Type, List<FieldInfo>> s_dictFields = new Dictionary<Type, List<FieldInfo>>();

		internal static Object Clone(Object _original, Transform _parent, bool _bWorldSpace, bool _bHasPose, Vector3 _v3Position, Quaternion _qRotation)
		{
			if (!_original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject root = _original as GameObject ?? (_original as Component)?.gameObject;
			if (root == null)
			{
				Object copy = (Object)CreateUninitialized(_original.GetType());
				CopyFields(_original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
				copy.name = _original.name + "(Clone)";
				if (copy is ScriptableObject so)
				{
					EngineLoop.InitScriptableObject(so);
				}
				return copy;
			}

			Dictionary<object, object> dictMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject cloneRoot = CloneHierarchy(root, _parent, dictMap);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(dictMap))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, dictMap, 0);
				}
			}

			Transform t = cloneRoot.transform;
			Transform tOriginal = root.transform;
			if (_bHasPose)
			{
				t.position = _v3Position;
				t.rotation = _qRotation;
			}
			else if (_parent == null || _bWorldSpace)
			{
				t.position = tOriginal.position;
				t.rotation = tOriginal.rotation;
			}
			cloneRoot.name = root.name + "(Clone)";
			EngineLoop.ActivateHierarchy(cloneRoot);
			return (Object)dictMap[_original];
		}

		/// <summary>Makes the objects and components of the hierarchy, without messages or field values yet.</summary>
		private static GameObject CloneHierarchy(GameObject _original, Transform _parent, Dictionary<object, object> _dictMap)
		{
			GameObject clone = new GameObject(_original.name);
			clone.m_bActiveSelf = _original.m_bActiveSelf;
			clone.layer = _original.layer;
			clone.tag = _original.tag;
			clone.hideFlags = _original.hideFlags;
			_dictMap[_original] = clone;
			_dictMap[_original.transform] = clone.transform;
			if (_parent != null)
			{
				clone.transform.m_parent = _parent;
				_parent.m_liChildren.Add(clone.transform);
			}
			clone.transform.localPosition = _original.transform.localPosition;
			clone.transform.localRotation = _original.transform.localRotation;
			clone.transform.localScale = _original.transform.localScale;
			foreach (Component c in _original.m_liComponents.ToArray())
			{
				if (c is Transform || c.m_bDestroyed)
				{
					continue;
				}
				Component cClone = EngineLoop.CreateComponent(clone, c.GetType(), false);
				if (c is Behaviour b)
				{
					((Behaviour)cClone).m_bEnabled = b.m_bEnabled;
				}
				_dictMap[c] = cClone;
			}
			foreach (Transform child in _original.transform.m_liChildren.ToArray())
			{
				CloneHierarchy(child.gameObject, clone.transform, _dictMap);
			}
			return clone;
		}

		private static object CreateUninitialized(Type _type)
		{
			try
			{
				return Activator.CreateInstance(_type, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(_type);
			}
		}

		private static void CopyFields(object _source, object _target, Dictionary<object, object> _dictMap, int _iDepth)
		{
			foreach (FieldInfo field in SerializedFields(_source.GetType()))
			{
				field.SetValue(_target, CopyValue(field.GetValue(_source), _dictMap, _iDepth));
			}
		}

		private static List<FieldInfo> SerializedFields(Type _type)
		{
			if (s_dictFields.TryGetValue(_type, out List<FieldInfo> liFields))
			{
				return liFields;
			}
			liFields = new List<FieldInfo>();
			for (Type t = _type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
				{
					break;
				}
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					if (field.IsPublic || t.Assembly == s_engineAssembly || HasSerializeAttribute(field))
					{
						liFields.Add(field);
					}
				}
			}
			s_dictFields[_type] = liFields;
			return liFields;
		}

		private static bool HasSerializeAttribute(FieldInfo _field)
		{
			foreach (object attribute in _field.GetCustomAttributes(true))
			{
				string strName = attribute.GetType().Name;
				if (strName == "SerializeField" || strName == "SerializeReference" || strName == "OdinSerializeAttribute")
				{
					return true;
				}
			}
			return false;
		}

		private static object CopyValue(object _value, Dictionary<object, object> _dictMap, int _iDepth)
		{
			// A null value stays null here, whereas Unity's serializer gives a null field of a
			// [Serializable] class a new default instance in the clone.
			if (_value == null || _value is string)
			{
				return _value;
			}
			if (_value is Object obj)
			{
				return _dictMap.TryGetValue(obj, out object clone) ? clone : obj;
			}
			Type type = _value.GetType();
			if (type.IsValueType || _value is Delegate || _value is Type)
			{
				return _value;
			}
			// An object met twice is copied once and stays shared in the clone; Unity copies each
			// field holding a [Serializable] class on its own, unless the field is
			// [SerializeReference].
			if (_dictMap.TryGetValue(_value, out object copied))
			{
				return copied;
			}
			// Past ten levels the original object is shared with the clone, whereas Unity stops
			// serializing at that depth and leaves such values out.
			if (_iDepth >= c_iMaxDepth)
			{
				return _value;
			}
			switch (_value)
			{
				case Array array:
					Array arCopy = Array.CreateInstance(type.GetElementType(), array.Length);
					_dictMap[_value] = arCopy;
					for (int i = 0; i < array.Length; i++)
					{
						arCopy.SetValue(CopyValue(array.GetValue(i), _dictMap, _iDepth + 1), i);
					}
					return arCopy;
				case IList list when type.IsGenericType:
					IList liCopy = (IList)Activator.CreateInstance(type);
					_dictMap[_value] = liCopy;
					foreach (object item in list)
					{
						liCopy.Add(CopyValue(item, _dictMap, _iDepth + 1));
					}
					return liCopy;
				// Generic dictionaries are copied deeply here, whereas Unity's serializer skips
				// dictionary fields and leaves the clone the value its field initializer gives.
				case IDictionary dict when type.IsGenericType:
					IDictionary dictCopy = (IDictionary)Activator.CreateInstance(type);
					_dictMap[_value] = dictCopy;
					foreach (DictionaryEntry entry in dict)
					{
						dictCopy[CopyValue(entry.Key, _dictMap, _iDepth + 1)] = CopyValue(entry.Value, _dictMap, _iDepth + 1);
					}
					return dictCopy;
			}
			if (!type.IsDefined(typeof(SerializableAttribute), false))
			{
				return _value;
			}
			object copy = CreateUninitialized(type);
			_dictMap[_value] = copy;
			CopyFields(_value, copy, _dictMap, _iDepth + 1);
			return copy;
		}
	}
}
