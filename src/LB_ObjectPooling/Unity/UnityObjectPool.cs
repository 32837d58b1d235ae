using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LB_ObjectPooling.Unity
{
    /// <summary>
    /// Pool of copies of one prefab. Inactive copies wait under the pooler's inactive root and are
    /// reused before a new copy is instantiated. The IObjectPoolable components on a copy's root
    /// get OnBeforeSpawn when it is handed out and OnBeforeRecycle when it comes back.
    /// </summary>
    public class UnityObjectPool
    {
        private readonly GameObject m_goPrefab;
        private readonly Stack<GameObject> m_stackInactive = new Stack<GameObject>();
        private readonly HashSet<GameObject> m_hashInactive = new HashSet<GameObject>();
        private int m_iCullBlockCount;

        internal UnityObjectPool(GameObject _goPrefab, bool _bCullable)
        {
            m_goPrefab = _goPrefab;
            bCullable = _bCullable;
        }

        /// <summary>
        /// A cullable pool destroys its inactive copies when a scene is unloaded, unless culling is
        /// blocked.
        /// </summary>
        internal bool bCullable { get; set; }

        internal bool bCullingBlocked => m_iCullBlockCount > 0;

        /// <summary>
        /// Hands out a copy at the given pose, active, under the given parent, or in the active
        /// scene when the parent is null.
        /// </summary>
        public T Spawn<T>(Vector3 _v3Position, Quaternion _qRotation, Transform _tParent = null) where T : Component
        {
            GameObject go = Take();

            if (_tParent != null)
            {
                go.transform.SetParent(_tParent, false);
            }
            else
            {
                MoveToActiveScene(go);
            }

            go.transform.SetPositionAndRotation(_v3Position, _qRotation);
            go.SetActive(true);
            return go.GetComponent<T>();
        }

        /// <summary>
        /// Takes a copy out of the pool without activating it: it is moved to the active scene and
        /// stays inactive until the caller places and activates it.
        /// </summary>
        public T Claim<T>() where T : Component
        {
            GameObject go = Take();
            MoveToActiveScene(go);
            return go.GetComponent<T>();
        }

        /// <summary>
        /// Returns a copy to the pool: its poolable hooks run, then it is deactivated and parked
        /// under the pool root. A copy that is already in the pool is left alone.
        /// </summary>
        public void Recycle(Component _instance)
        {
            if (_instance != null)
            {
                Recycle(_instance.gameObject);
            }
        }

        private void Recycle(GameObject _goInstance)
        {
            if (_goInstance == null || m_hashInactive.Contains(_goInstance))
            {
                return;
            }

            UnityObjectPooler.RegisterInstance(_goInstance, this);

            // A fresh array, since a hook may recycle other copies of this pool.
            IObjectPoolable[] arPoolables = _goInstance.GetComponents<IObjectPoolable>();
            for (int i = 0; i < arPoolables.Length; i++)
            {
                arPoolables[i].OnBeforeRecycle();
            }

            _goInstance.SetActive(false);
            _goInstance.transform.SetParent(UnityObjectPooler.PoolRoot, false);

            m_stackInactive.Push(_goInstance);
            m_hashInactive.Add(_goInstance);
        }

        internal void BlockCulling()
        {
            m_iCullBlockCount++;
        }

        internal void UnblockCulling()
        {
            if (m_iCullBlockCount > 0)
            {
                m_iCullBlockCount--;
            }
        }

        /// <summary>
        /// Destroys the waiting copies after their OnPoolCulled hooks; copies in use are kept.
        /// </summary>
        internal void Cull()
        {
            while (m_stackInactive.Count > 0)
            {
                GameObject go = m_stackInactive.Pop();
                m_hashInactive.Remove(go);
                if (go == null)
                {
                    continue;
                }

                IObjectPoolable[] arPoolables = go.GetComponents<IObjectPoolable>();
                for (int i = 0; i < arPoolables.Length; i++)
                {
                    arPoolables[i].OnPoolCulled();
                }

                UnityObjectPooler.UnregisterInstance(go);
                Object.Destroy(go);
            }
        }

        /// <summary>
        /// Reuses an inactive copy or instantiates one, runs OnBeforeSpawn and returns it inactive.
        /// </summary>
        private GameObject Take()
        {
            GameObject go = null;
            while (go == null && m_stackInactive.Count > 0)
            {
                go = m_stackInactive.Pop();
                m_hashInactive.Remove(go);
            }

            if (go == null)
            {
                // Instantiated under the inactive root, so it stays asleep until it is placed.
                go = Object.Instantiate(m_goPrefab, UnityObjectPooler.PoolRoot);
                go.name = m_goPrefab.name;
                UnityObjectPooler.RegisterInstance(go, this);
            }

            go.SetActive(false);

            IObjectPoolable[] arPoolables = go.GetComponents<IObjectPoolable>();
            for (int i = 0; i < arPoolables.Length; i++)
            {
                arPoolables[i].OnBeforeSpawn();
            }

            return go;
        }

        private static void MoveToActiveScene(GameObject _go)
        {
            _go.transform.SetParent(null, false);
            SceneManager.MoveGameObjectToScene(_go, SceneManager.GetActiveScene());
        }
    }
}
