using LB_ObjectPooling;
using LB_ObjectPooling.Unity;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class AbilityLine : MonoBehaviour, IObjectPoolable
    {
        [SerializeField] GameObject m_goVisualParent;
        [SerializeField] LineRenderer m_lineRenderer;

        Transform m_tOrigin;
        Transform m_tTarget;

        Vector3 m_v3TargetDirection;

        int m_iLineRendererPositionCount;

        UnityObjectPool m_objectPool; // object pool that this object was spawned from

        public void OnBeforeRecycle()
        {
        }

        public void OnBeforeSpawn()
        {
        }

        public void OnPoolCulled()
        {
        }

        /// <param name="_objectPool"> Object pool this object belongs to</param>
        internal void Initialize(UnityObjectPool _objectPool)
        {
            m_objectPool = _objectPool;
            // The point count is read from the renderer as set up in the prefab and cached here.
            // Changing positionCount on the renderer afterwards does not change how many points
            // UpdateLineRendererPositions writes.
            m_iLineRendererPositionCount = m_lineRenderer.positionCount;
            m_lineRenderer.enabled = true;
        }

        public void Recycle()
        {
            if (m_objectPool != null)
            {
                // The pool reference is cleared before handing the object back. A second Recycle
                // call then does nothing, so the object cannot be returned to its pool twice.
                UnityObjectPool tempPool = m_objectPool;
                m_objectPool = null;
                tempPool.Recycle(this);
            }
        }

        /// <summary>
        /// Both ends are kept as Transforms, not positions, so each update follows the current
        /// positions of the owner and the target.
        /// </summary>
        internal void SetTransforms(Transform _ownerTransform, Transform _targetTransform)
        {
            m_tOrigin = _ownerTransform;
            m_tTarget = _targetTransform;
        }

        internal void UpdateLineRendererPositions()
        {
            // Nothing is drawn until both ends are set by SetTransforms, and nothing is drawn
            // while the renderer is disabled. The positions from the last update stay as they
            // were.
            if (m_tOrigin == null || m_tTarget == null || m_lineRenderer.enabled == false)
            {
                return;
            }

            Vector3 v3Origin = m_tOrigin.position;
            Vector3 v3Target = m_tTarget.position;

            m_v3TargetDirection = v3Target - v3Origin;

            Vector3 v3Delta = m_v3TargetDirection / Mathf.Max(1, m_iLineRendererPositionCount - 1);

            // Each of the n points sits i/(n-1) of the way from origin to the target, for i from 0
            // to n-1. With n = 5 and a direction of (8,0,0), the step is (2,0,0) and the points
            // are at x = 0, 2, 4, 6 and 8 past the origin.
            for (int i = 0; i < m_iLineRendererPositionCount; ++i)
            {
                Vector3 v3ArcPosition = v3Origin + i * v3Delta;
                m_lineRenderer.SetPosition(i, v3ArcPosition);
            }
        }
    }
}
