/*
 * Runs a damage effect on one target. It waits for the first tick instead of applying at once, and
 * it pauses the effect's clock while a Heat effect sits on a target with the flammable keyword.
 */
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Keywords;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public class DamageEffectImplementation : AbilityEffectImplementation<DamageEffect>
    {
        /// <summary>
        /// Elapsed time as of the previous frame; restoring it undoes the increment that Update
        /// just added.
        /// </summary>
        private float m_fTimeSinceAppliedCache = 0f;

        public DamageEffectImplementation(DamageEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
        }

        protected override void OnApplyToTarget(float _fTickRate = 0)
        {
        }

        protected override bool bRemoveImplementation()
        {
            return false;
        }

        protected override void OnUpdate(float _fDeltaTime)
        {
            // For example, after 2 s of heat a 0.1 s frame raises m_fTimeSinceApplied to 2.1, and
            // this resets it to 2, so a Temporary effect never expires while the condition holds.
            if (AbilityEffect.eDamageType == DamageType.Heat
                && EntityTarget.bHasKeyword<FlammableKeyword>())
            {
                //Stop time of flammable objects while being heated, no damage is dealt because there's a check in entity damage subcomponent
                m_fTimeSinceApplied = m_fTimeSinceAppliedCache;
            }

            m_fTimeSinceAppliedCache = m_fTimeSinceApplied;
        }

        protected override bool bSkipInstantApplicationWhenNotInstant()
        {
            return true;
        }
    }
}
