/*
 * Holds the physics tuning for entities: the default physic material, ground and air friction for
 * the character controller, angular drag for entities left to their Rigidbody, the layer masks
 * that stop collision effects, a speed threshold for movement sound, and external force settings.
 * Each value is set in the inspector and returned unchanged by a read-only property; the asset
 * does no calculation of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "PhysicsConstants", menuName = "GameConstants/Physics")]
    public class PhysicsConstants : ScriptableObject
    {
        [SerializeField]
        private PhysicMaterial m_entityDefaultPhysicsMaterial = null;

        /// <summary>
        /// The Header attribute groups the fields from here on under "Easy Character Controller" in
        /// the inspector; it affects only how they are displayed.
        /// </summary>
        [SerializeField]
        [Tooltip("Setting that affects movement control." +
                 "Higher values allow faster changes in direction. " +
                 "Also affects the ability to stop more quickly when braking.")]
        [Header("Easy Character Controller")]
        private float m_fGroundFriction = 0;

        [SerializeField]
        [Tooltip("Friction coefficient applied when 'not grounded'.")]
        private float m_fAirFriction = 0;

        /// <summary>
        /// The grounded default of 1 is a hundred times the airborne default of 0.01, so an
        /// unpossessed entity's spin dies out far faster on the ground than in the air.
        /// </summary>
        [SerializeField]
        [Tooltip("Angular drag to be used while the Entity is unpossessed and the movement is handled solely by the Rigidbody.")]
        private float m_fUnpossessedAngularDragGrounded = 1;

        [SerializeField]
        [Tooltip("Angular drag to be used while the Entity is unpossessed and the movement is handled solely by the Rigidbody.")]
        private float m_fUnpossessedAngularDragAirborne = 0.01f;

        /// <summary>
        /// A LayerMask left unset holds 0, which matches no layer, so an empty mask excludes no
        /// collision layer.
        /// </summary>
        [SerializeField]
        [Tooltip("The default collision layers which will prevent a NonEntityCollision.")]
        [FormerlySerializedAs("m_ignoreCollisionDamageLayerMask")]
        private LayerMask m_defaultIgnoreCollisionEffectsLayerMask;

        [SerializeField]
        [Tooltip("The override collision layers which will prevent a NonEntityCollision. " +
                 "Physics Effects can enable the usage of this LayerMask for a specific entity.")]
        [FormerlySerializedAs("m_ignoreCollisionDamageLayerMask")]
        private LayerMask m_overrideIgnoreCollisionEffectsLayerMask;

        [SerializeField]
        [Tooltip("The minimum velocity an Entity needs to play its Continuous Movement Sfx.")]
        private float m_fContinuousMovementSfxVelocityThreshold = 1f;

        [SerializeField]
        private float m_fMaxExternalForce = 0;

        /// <summary>
        /// Starts as an empty list rather than null, so readers can count or iterate it even when
        /// the asset defines no entries.
        /// </summary>
        [SerializeField]
        private List<float> m_liExternalForceMultiplier = new List<float>();

        public PhysicMaterial EntityDefaultPhysicsMaterial => m_entityDefaultPhysicsMaterial;
        public float fGroundFriction => m_fGroundFriction;
        public float fAirFriction => m_fAirFriction;
        public float fUnpossessedAngularDragGrounded => m_fUnpossessedAngularDragGrounded;
        public float fUnpossessedAngularDragAirborne => m_fUnpossessedAngularDragAirborne;
        public LayerMask DefaultIgnoreCollisionEffectsLayerMask => m_defaultIgnoreCollisionEffectsLayerMask;
        public LayerMask OverrideIgnoreCollisionEffectsLayerMask => m_overrideIgnoreCollisionEffectsLayerMask;
        public float fContinuousMovementSfxVelocityThreshold => m_fContinuousMovementSfxVelocityThreshold;

        public float fMaxExternalForce => m_fMaxExternalForce;
        /// <summary>
        /// Returns the asset's own list, not a copy, so adding, removing or changing entries
        /// through this property edits the shared data for every reader.
        /// </summary>
        public List<float> liExternalForceMultiplier => m_liExternalForceMultiplier;
    }
}
