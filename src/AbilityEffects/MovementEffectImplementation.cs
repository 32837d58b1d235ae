/*
 * Runtime side of a movement effect on one target, built on the shared lifecycle with ticks and
 * immediate application left at their defaults.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public class MovementEffectImplementation : AbilityEffectImplementation<MovementEffect>
    {
        public MovementEffectImplementation(MovementEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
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
