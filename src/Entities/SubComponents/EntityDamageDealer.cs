/*
 * Passes raw damage on to the target's TakeDamage, together with a multiplier. The multiplier is
 * the damage effect's potency multiplier, also scaled by the empowered factor from DamageConstants
 * while SetIsEmpowered(true) is in force. The empowered flag stays set until the next
 * SetIsEmpowered call.
 */
using ELLEDEX.Entities.Effects;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityDamageDealer : EntitySubComponent
    {
        [SerializeField] private DamageConstants m_damageConstants = null;

        private bool m_bIsEmpowered = false;

        public void DealDamageToEntity(float _fDamage, EntityDamageEffectImplementation _damageEffectImplementation, Entity _entityTarget)
        {
            _entityTarget.TakeDamage(_fDamage, fGetDamageMultiplier(_damageEffectImplementation), _damageEffectImplementation, 0f);
        }

        private float fGetDamageMultiplier(EntityDamageEffectImplementation _damageEffectImplementation)
        {
            // The factors multiply rather than add: a potency of 1.5 with an empowered factor of 2
            // gives 3.
            float fDamageMultiplier = _damageEffectImplementation.GetPotencyDamageMultiplier();

            if (m_bIsEmpowered)
            {
                fDamageMultiplier *= m_damageConstants.fEmpoweredDamageMultiplier;
            }

            return fDamageMultiplier;
        }

        public void SetIsEmpowered(bool _bIsEmpowered)
        {
            m_bIsEmpowered = _bIsEmpowered;
        }
    }
}
