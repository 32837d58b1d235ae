/*
 * Changes the target's health by the asset's modifier on each tick. The first-frame application is
 * skipped unless the effect is Instant.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public class HitpointEffectImplementation : AbilityEffectImplementation<HitpointEffect>
    {
        public HitpointEffectImplementation(HitpointEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
        }

        protected override void OnApplyToTarget(float _fTickRate = 0)
        {
            // Runs only while health is below its maximum. At 100 of 100 nothing happens; at 90 of
            // 100 the modifier is passed on in full.
            if (EntityTarget != null && EntityTarget.DataSheetInstance.fHealth < EntityTarget.DataSheetInstance.fMaxHealth)
            {
                EntityTarget.ModifyHealth(AbilityEffect.fHitpointModifier);
            }
        }

        protected override bool bRemoveImplementation()
        {
            return false;
        }

        protected override bool bSkipInstantApplicationWhenNotInstant()
        {
            return true;
        }
    }
}
