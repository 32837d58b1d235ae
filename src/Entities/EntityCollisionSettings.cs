/*
 * Serializable bundle of collision tuning values and effect assets, stored inside another object's
 * Inspector data and read only through getters.
 */
using System;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [Serializable]
    public class EntityCollisionSettings
    {
        /// <summary>
        /// Defaults to 0.5, in whatever time unit the caller compares fCollisionCooldown against.
        /// </summary>
        [SerializeField]
        private float m_fCollisionCooldown = 0.5f;

        [SerializeField]
        private float m_fCollisionForceThreshhold = 5f;

        [SerializeField]
        private EffectGroupData m_genericCollisionEffectGroupData;
        /// <summary>
        /// Kept apart from the entity collision group so collisions with objects that are not
        /// entities can apply different effects.
        /// </summary>
        [SerializeField]
        private EffectGroupData m_genericNonEntityCollisionEffectGroupData;
        [SerializeField] private LB_ObjectPooling.Unity.AutoRecycleComponents.AutoRecycleParticleSystem m_collisionCourseVFX;

        public float fCollisionCooldown => m_fCollisionCooldown;
        /// <summary>
        /// The squared threshold lets callers compare against a sqrMagnitude and skip a square
        /// root; with the default of 5 this gives 25.
        /// </summary>
        public float fSqrCollisionForceThreshold => m_fCollisionForceThreshhold * m_fCollisionForceThreshhold;
        public float fCollisionForceThreshhold => m_fCollisionForceThreshhold;
        public EffectGroupData GenericCollisionEffectGroupData => m_genericCollisionEffectGroupData;
        public EffectGroupData GenericNonEntityCollisionEffectGroupData => m_genericNonEntityCollisionEffectGroupData;
        public LB_ObjectPooling.Unity.AutoRecycleComponents.AutoRecycleParticleSystem CollisionCourseVFX => m_collisionCourseVFX;
    }
}
