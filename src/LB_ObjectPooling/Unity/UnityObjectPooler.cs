using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace LB_ObjectPooling.Unity
{
    /// <summary>
    /// Keeps one UnityObjectPool per prefab. Spawn hands out a pooled copy of a prefab (reused or
    /// newly instantiated) and Recycle returns it. Cullable pools that are not blocked lose their
    /// inactive copies whenever a scene is unloaded.
    /// </summary>
    public static class UnityObjectPooler
    {
        private static readonly Dictionary<GameObject, UnityObjectPool> s_dictPools = new Dictionary<GameObject, UnityObjectPool>();
        private static readonly Dictionary<string, UnityObjectPool> s_dictAddressablePools = new Dictionary<string, UnityObjectPool>();
        private static readonly Dictionary<GameObject, UnityObjectPool> s_dictInstancePools = new Dictionary<GameObject, UnityObjectPool>();
        private static GameObject s_goPoolRoot;

        static UnityObjectPooler()
        {
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        /// <summary>
        /// Inactive parent of every pooled copy that waits in a pool; kept across scene loads.
        /// </summary>
        internal static Transform PoolRoot
        {
            get
            {
                if (s_goPoolRoot == null)
                {
                    s_goPoolRoot = new GameObject("[UnityObjectPooler]");
                    s_goPoolRoot.SetActive(false);
                    Object.DontDestroyOnLoad(s_goPoolRoot);
                }
                return s_goPoolRoot.transform;
            }
        }

        /// <summary>
        /// Returns the prefab's pool, creating it on first use. A pool asked for once as not
        /// cullable stays not cullable.
        /// </summary>
        public static UnityObjectPool GetPool<T>(T _prefab, bool _bCullable = true) where T : Component
        {
            return _prefab == null ? null : GetPool(_prefab.gameObject, _bCullable);
        }

        /// <summary>
        /// Loads the referenced prefab (blocking) and returns its pool, or null when the reference
        /// does not lead to a prefab.
        /// </summary>
        public static UnityObjectPool GetAddressablePool(AssetReference _assetReference, bool _bCullable = true)
        {
            if (_assetReference == null || string.IsNullOrEmpty(_assetReference.AssetGUID))
            {
                return null;
            }

            if (s_dictAddressablePools.TryGetValue(_assetReference.AssetGUID, out UnityObjectPool pool))
            {
                if (!_bCullable)
                {
                    pool.bCullable = false;
                }
                return pool;
            }

            AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(_assetReference.RuntimeKey);
            GameObject goPrefab = handle.WaitForCompletion();
            if (goPrefab == null)
            {
                Debug.LogError($"UnityObjectPooler: no prefab could be loaded for the asset reference {_assetReference.AssetGUID}.");
                return null;
            }

            // The handle is kept, so the prefab stays loaded while its pool exists.
            pool = GetPool(goPrefab, _bCullable);
            s_dictAddressablePools.Add(_assetReference.AssetGUID, pool);
            return pool;
        }

        public static T Spawn<T>(T _prefab, Vector3 _v3Position, Quaternion _qRotation, Transform _tParent = null) where T : Component
        {
            return GetPool(_prefab).Spawn<T>(_v3Position, _qRotation, _tParent);
        }

        /// <summary>
        /// Spawns without a parent from a pool that is cullable or not as given.
        /// </summary>
        public static T Spawn<T>(T _prefab, Vector3 _v3Position, Quaternion _qRotation, bool _bCullable) where T : Component
        {
            return GetPool(_prefab, _bCullable).Spawn<T>(_v3Position, _qRotation);
        }

        /// <summary>
        /// Takes a copy out of the prefab's pool without activating it.
        /// </summary>
        public static T ClaimObject<T>(T _prefab) where T : Component
        {
            return GetPool(_prefab).Claim<T>();
        }

        /// <summary>
        /// Returns a copy to the pool it came from, or to the prefab's pool for a copy that was not
        /// spawned through a pool.
        /// </summary>
        public static void Recycle<T>(T _prefab, T _instance) where T : Component
        {
            if (_instance == null)
            {
                return;
            }

            if (!s_dictInstancePools.TryGetValue(_instance.gameObject, out UnityObjectPool pool))
            {
                pool = GetPool(_prefab);
            }
            pool.Recycle(_instance);
        }

        /// <summary>
        /// Returns a copy to the pool it came from; a copy of no pool is destroyed.
        /// </summary>
        public static void Recycle(Component _instance)
        {
            if (_instance == null)
            {
                return;
            }

            if (s_dictInstancePools.TryGetValue(_instance.gameObject, out UnityObjectPool pool))
            {
                pool.Recycle(_instance);
            }
            else
            {
                Object.Destroy(_instance.gameObject);
            }
        }

        /// <summary>
        /// Keeps the pool from being culled until a matching UnblockCullableObjectPool.
        /// </summary>
        public static void BlockCullableObjectPool(UnityObjectPool _pool)
        {
            _pool?.BlockCulling();
        }

        public static void UnblockCullableObjectPool(UnityObjectPool _pool)
        {
            _pool?.UnblockCulling();
        }

        /// <summary>
        /// Destroys the inactive copies of every cullable pool whose culling is not blocked.
        /// </summary>
        private static void CullPools()
        {
            foreach (UnityObjectPool pool in s_dictPools.Values)
            {
                if (pool.bCullable && !pool.bCullingBlocked)
                {
                    pool.Cull();
                }
            }

            // Copies destroyed with their scene leave stale keys behind.
            List<GameObject> liStale = null;
            foreach (GameObject go in s_dictInstancePools.Keys)
            {
                if (go == null)
                {
                    (liStale ??= new List<GameObject>()).Add(go);
                }
            }
            if (liStale != null)
            {
                for (int i = 0; i < liStale.Count; i++)
                {
                    s_dictInstancePools.Remove(liStale[i]);
                }
            }
        }

        internal static void RegisterInstance(GameObject _goInstance, UnityObjectPool _pool)
        {
            s_dictInstancePools[_goInstance] = _pool;
        }

        internal static void UnregisterInstance(GameObject _goInstance)
        {
            s_dictInstancePools.Remove(_goInstance);
        }

        private static UnityObjectPool GetPool(GameObject _goPrefab, bool _bCullable)
        {
            if (!s_dictPools.TryGetValue(_goPrefab, out UnityObjectPool pool))
            {
                pool = new UnityObjectPool(_goPrefab, _bCullable);
                s_dictPools.Add(_goPrefab, pool);
            }
            else if (!_bCullable)
            {
                pool.bCullable = false;
            }
            return pool;
        }

        private static void OnSceneUnloaded(Scene _scene)
        {
            CullPools();
        }
    }
}
