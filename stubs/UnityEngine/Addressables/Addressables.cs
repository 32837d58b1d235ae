// Stand-in for the Addressables package of the Unity engine: loading from an in-memory registry of assets keyed by address, GUID or label.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	/// <summary>Something that stands for a key in the registry (asset and label references).</summary>
	public interface IKeyEvaluator
	{
		object RuntimeKey { get; }
		bool RuntimeKeyIsValid();
	}

	public class InvalidKeyException : Exception
	{
		public InvalidKeyException(object key, Type type) : base("No asset of type " + type.Name + " is registered under the key '" + key + "'.")
		{
			Key = key;
		}

		public object Key { get; private set; }
	}

	public static class Addressables
	{
		/// <summary>One registered asset with the keys (addresses, GUIDs) and labels it can be loaded by.</summary>
		private class Entry
		{
			public Object m_asset;
			public readonly HashSet<string> m_hashKeys = new HashSet<string>();
			public readonly HashSet<string> m_hashLabels = new HashSet<string>();
		}

		private static readonly List<Entry> s_liEntries = new List<Entry>();
		private static readonly HashSet<GameObject> s_hashInstances = new HashSet<GameObject>();

		/// <summary>
		/// Makes the asset loadable by the key (an address or a GUID) and by each label. Registering the same asset
		/// again adds the further key and labels to it, so an asset can be found by both its address and its GUID.
		/// </summary>
		public static void RegisterAsset(string _strKey, Object _asset, params string[] _arLabels)
		{
			Entry entry = s_liEntries.Find(_e => ReferenceEquals(_e.m_asset, _asset));
			if (entry == null)
			{
				entry = new Entry();
				entry.m_asset = _asset;
				s_liEntries.Add(entry);
			}
			entry.m_hashKeys.Add(_strKey);
			if (_arLabels != null)
			{
				foreach (string strLabel in _arLabels) { entry.m_hashLabels.Add(strLabel); }
			}
		}

		/// <summary>Empties the registry.</summary>
		public static void ClearRegistry()
		{
			s_liEntries.Clear();
			s_hashInstances.Clear();
		}

		/// <summary>The key itself, or the runtime key of an asset or label reference.</summary>
		private static string KeyString(object _key)
		{
			IKeyEvaluator evaluator = _key as IKeyEvaluator;
			if (evaluator != null) { return evaluator.RuntimeKey as string; }
			return _key as string;
		}

		/// <summary>The first asset registered under the key (or, failing that, the label) that is a T.</summary>
		private static bool TryFind<T>(object _key, out T _asset)
		{
			string strKey = KeyString(_key);
			if (strKey != null)
			{
				foreach (Entry entry in s_liEntries)
				{
					if (entry.m_hashKeys.Contains(strKey) && entry.m_asset is T asset) { _asset = asset; return true; }
				}
				foreach (Entry entry in s_liEntries)
				{
					if (entry.m_hashLabels.Contains(strKey) && entry.m_asset is T asset) { _asset = asset; return true; }
				}
			}
			_asset = default(T);
			return false;
		}

		/// <summary>Loads at once; a key with no asset of the type gives a failed handle and logs the error.</summary>
		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
		{
			TObject asset;
			if (TryFind(key, out asset))
			{
				return new AsyncOperationHandle<TObject>(new OperationState(asset, null));
			}
			InvalidKeyException e = new InvalidKeyException(KeyString(key) ?? key, typeof(TObject));
			Debug.LogError(e.Message);
			return new AsyncOperationHandle<TObject>(new OperationState(null, e));
		}

		public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false)
		{
			GameObject prefab;
			if (!TryFind(key, out prefab)) { return LoadAssetAsync<GameObject>(key); }
			GameObject instance = parent != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : Object.Instantiate(prefab);
			s_hashInstances.Add(instance);
			return new AsyncOperationHandle<GameObject>(new OperationState(instance, null));
		}

		public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null)
		{
			GameObject prefab;
			if (!TryFind(key, out prefab)) { return LoadAssetAsync<GameObject>(key); }
			GameObject instance = Object.Instantiate(prefab, position, rotation, parent);
			s_hashInstances.Add(instance);
			return new AsyncOperationHandle<GameObject>(new OperationState(instance, null));
		}

		/// <summary>Destroys an instance made by InstantiateAsync; false for any other object.</summary>
		public static bool ReleaseInstance(GameObject instance)
		{
			if (instance == null || !s_hashInstances.Remove(instance)) { return false; }
			Object.Destroy(instance);
			return true;
		}

		public static void Release(AsyncOperationHandle handle)
		{
			if (handle.m_op != null) { handle.m_op.m_bReleased = true; }
		}

		public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
		{
			if (handle.m_op != null) { handle.m_op.m_bReleased = true; }
		}
	}
}
