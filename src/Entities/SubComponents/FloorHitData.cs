using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    /// <summary>
    /// Represents metadata about a hit of the floor raycast for an Entity
    /// </summary>
    public struct FloorHitData
    {
        /// <summary>
        /// true - the Entity is above the floor, false otherwise
        /// </summary>
        public bool m_bAboveFloor;

        /// <summary>
        /// the collider the floor consists of
        /// </summary>
        public Collider m_floorCollider;

        /// <summary>
        /// the position on the floor the raycast hit
        /// </summary>
        public Vector3 m_v3RaycastHitPosition;

        /// <summary>
        /// Every field is assigned here, as a struct constructor requires.
        /// </summary>
        public FloorHitData(bool _bAboveFloor, Collider _floorCollider, Vector3 _v3RaycastHitPosition)
        {
            m_bAboveFloor = _bAboveFloor;
            m_floorCollider = _floorCollider;
            m_v3RaycastHitPosition = _v3RaycastHitPosition;
        }

        /// <summary>
        /// Only clears the collider reference; the flag and hit position keep their values. Since
        /// this is a struct, only the copy it is called on is cleared, not copies already handed
        /// out.
        /// </summary>
        public void Dispose()
        {
            m_floorCollider = null;
        }
    }
}
