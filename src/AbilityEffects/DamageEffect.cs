/*
 * Configures a damage effect asset with an amount, a damage type and a collision flag. It creates
 * a DamageEffectImplementation bound to this asset for each application.
 */
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    [CreateAssetMenu(fileName = "DamageEffect_", menuName = "Effects/Old/Damage/Generic")]
    public class DamageEffect : GenericAbilityEffectBase<DamageEffectImplementation>
    {
        [SerializeField]
        [Tooltip("If Effect Duration is not instant, this is a damage per second value.")]
        private float m_fDamage;
        public float fDamage => m_fDamage;

        /// <summary>
        /// Heat on a target that has the flammable keyword makes the implementation freeze the
        /// effect's elapsed time.
        /// </summary>
        [SerializeField]
        private DamageType m_eDamageType;
        public DamageType eDamageType => m_eDamageType;

        [SerializeField]
        private bool m_bIsCollisionDamage = false;
        public bool bIsCollisionDamage => m_bIsCollisionDamage;


        public override AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityArea.AbilityAreaObject _abilityAreaOwner = null)
        {
            return null;
        }

        /// <summary>
        /// Each call makes a new implementation, so every target gets its own timer and state.
        /// </summary>
        public override DamageEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new DamageEffectImplementation(this, _effectImplementationData);
        }
    }
}
