/*
 * Configures a force applied to a target: either a fixed vector in the source's local space, or a
 * horizontal push away from the source scaled by distance across the ability area. The direction
 * can be inverted, the falloff reversed and the Unity ForceMode chosen. Each application creates a
 * PhysicsEffectImplementation.
 */
using ELLEDEX.Entities;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.AbilityEffects
{
    [CreateAssetMenu(fileName = "PhysicsEffect_", menuName = "Effects/Old/Physics/Generic")]
    public class PhysicsEffect : GenericAbilityEffectBase<PhysicsEffectImplementation>
    {
        [SerializeField]
        [Tooltip("If true, the force will be applied in the local space of the source transform. Otherwise it will act as an explosion force originating from the ability area.")]
        private bool m_bLocalForce = false;
        public bool bLocalForce => m_bLocalForce;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the older field name when assets load.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_bInvert")]
        private bool m_bInvertDirection = false;
        public bool bInvertDirection => m_bInvertDirection;

        /// <summary>
        /// Defaults to Impulse.
        /// </summary>
        [SerializeField]
        private ForceMode m_eForceMode = ForceMode.Impulse;
        public ForceMode eForceMode => m_eForceMode;

        /// <summary>
        /// Strength of the radial push; used only when bLocalForce is false.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_fPushbackForce")]
        private float m_fExplosionForce = 0;
        public float fExplosionForce => m_fExplosionForce;

        [SerializeField]
        [Tooltip("If true, the explosion force will be stronger for targets further away from the source instead of being stronger for targets closer to it.")]
        private bool m_bInvertDistanceFallof = false;
        public bool bInvertDistanceFallof => m_bInvertDistanceFallof;

        /// <summary>
        /// Transformed from the source's local space on each application; ignored when bLocalForce
        /// is false.
        /// </summary>
        [SerializeField]
        private Vector3 m_v3LocalForce = default;
        public Vector3 v3LocalForce => m_v3LocalForce;

        [SerializeField]
        private float m_fDisableMovementDuration = default;
        public float fDisableMovementDuration => m_fDisableMovementDuration;

        public override AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityArea.AbilityAreaObject _abilityAreaOwner = null)
        {
            return null;
        }

        public override PhysicsEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new PhysicsEffectImplementation(this, _effectImplementationData);
        }
    }
}
