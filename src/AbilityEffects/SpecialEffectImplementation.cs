/*
 * Runtime side of a special effect on one target, using the shared lifecycle with default tick and
 * immediate-application behaviour.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public class SpecialEffectImplementation : AbilityEffectImplementation<SpecialEffect>
    {
        public SpecialEffectImplementation(SpecialEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
        }

        protected override void OnApplyToTarget(float _fTickRate = 0f)
        {
        }

        protected override bool bRemoveImplementation()
        {
            return false;
        }
    }
}
