// Stand-in for the Addressables package of the Unity engine: serialized references to addressable assets and labels.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	/// <summary>A reference to an addressable asset by its GUID.</summary>
	[Serializable]
	public class AssetReference : IKeyEvaluator
	{
		[SerializeField] private string m_AssetGUID = "";

		public AssetReference() { }

		public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

		public virtual string AssetGUID { get { return m_AssetGUID; } }

		public virtual object RuntimeKey { get { return m_AssetGUID; } }

		/// <summary>The handle of the last LoadAssetAsync, until ReleaseAsset.</summary>
		public AsyncOperationHandle OperationHandle { get; internal set; }

		public virtual Object Asset { get { return OperationHandle.IsValid() ? OperationHandle.Result as Object : null; } }

		/// <summary>Valid when the GUID is a well-formed GUID (32 hex digits).</summary>
		public virtual bool RuntimeKeyIsValid()
		{
			Guid guid;
			return Guid.TryParse(m_AssetGUID, out guid);
		}

		public bool IsValid() { return OperationHandle.IsValid(); }

		public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
		{
			AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
			OperationHandle = handle;
			return handle;
		}

		public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
		{
			return Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);
		}

		public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
		{
			return Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);
		}

		public virtual void ReleaseAsset()
		{
			Addressables.Release(OperationHandle);
			OperationHandle = default(AsyncOperationHandle);
		}

		public virtual void ReleaseInstance(GameObject obj) { Addressables.ReleaseInstance(obj); }

		/// <summary>Whether the object may be assigned to this reference (checked by the editor's picker).</summary>
		public virtual bool ValidateAsset(Object obj) { return true; }

		public virtual bool ValidateAsset(string path) { return true; }

		public override string ToString() { return "[" + m_AssetGUID + "]"; }
	}

	/// <summary>A reference restricted to assets of type TObject.</summary>
	[Serializable]
	public class AssetReferenceT<TObject> : AssetReference where TObject : Object
	{
		public AssetReferenceT(string guid) : base(guid) { }

		public virtual AsyncOperationHandle<TObject> LoadAssetAsync() { return LoadAssetAsync<TObject>(); }

		public override bool ValidateAsset(Object obj) { return obj is TObject; }
	}

	/// <summary>A reference to a prefab, loaded and instantiated as its TComponent.</summary>
	[Serializable]
	public class ComponentReference<TComponent> : AssetReference
	{
		public ComponentReference(string guid) : base(guid) { }

		public AsyncOperationHandle<TComponent> LoadAssetAsync()
		{
			return AsComponent(base.LoadAssetAsync<GameObject>());
		}

		public new AsyncOperationHandle<TComponent> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
		{
			return AsComponent(Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent));
		}

		public new AsyncOperationHandle<TComponent> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
		{
			return AsComponent(Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace));
		}

		/// <summary>Destroys an instance made by InstantiateAsync and releases its handle.</summary>
		public void ReleaseInstance(AsyncOperationHandle<TComponent> op)
		{
			Component component = op.Result as Component;
			if (component != null) { Addressables.ReleaseInstance(component.gameObject); }
			Addressables.Release(op);
		}

		/// <summary>Valid for a prefab that has a TComponent.</summary>
		public override bool ValidateAsset(Object obj)
		{
			GameObject go = obj as GameObject;
			return go != null && go.GetComponent<TComponent>() != null;
		}

		private static AsyncOperationHandle<TComponent> AsComponent(AsyncOperationHandle<GameObject> _handle)
		{
			GameObject go = _handle.Result;
			TComponent component = go != null ? go.GetComponent<TComponent>() : default(TComponent);
			Exception e = _handle.OperationException;
			if (e == null && component == null)
			{
				e = new InvalidKeyException(_handle.Result != null ? _handle.Result.name : "", typeof(TComponent));
			}
			return new AsyncOperationHandle<TComponent>(new OperationState(component, e));
		}
	}

	/// <summary>A label; loading by it gives the assets registered with the label.</summary>
	[Serializable]
	public class AssetLabelReference : IKeyEvaluator
	{
		[SerializeField] private string m_LabelString;

		public string labelString { get { return m_LabelString; } set { m_LabelString = value; } }

		public object RuntimeKey { get { return m_LabelString ?? ""; } }

		public bool RuntimeKeyIsValid() { return !string.IsNullOrEmpty(m_LabelString); }

		public override string ToString() { return m_LabelString; }
	}
}
