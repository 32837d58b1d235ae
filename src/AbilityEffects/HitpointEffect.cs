/*
 * Configures a hitpoint effect asset with a modifier amount and a health type. It creates a
 * HitpointEffectImplementation for each application.
 */
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.EntityHealth;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    [CreateAssetMenu(fileName = "HitpointEffect_", menuName = "Effects/Old/Hitpoint/Generic")]
    public class HitpointEffect : GenericAbilityEffectBase<HitpointEffectImplementation>
    {
        /// <summary>
        /// Passed as is to ModifyHealth on each application; it is not scaled by the tick rate.
        /// </summary>
        [SerializeField]
        private float m_fHitpointModifier = 0f;
        public float fHitpointModifier => m_fHitpointModifier;

        [SerializeField]
        private HealthType m_eHealthType;
        public HealthType eHealthType => m_eHealthType;

        public override AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityArea.AbilityAreaObject _abilityAreaOwner = null)
        {
            return null;
        }

        public override HitpointEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new HitpointEffectImplementation(this, _effectImplementationData);
        }
    }
}
