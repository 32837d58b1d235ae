/*
 * Runtime side of a keyword effect on one target. It turns off periodic ticks in its constructor,
 * so OnApplyToTarget runs only from the immediate application in ApplyToTarget.
 */
using ELLEDEX.EntityAbilities;
using ELLEDEX.Keywords;
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public class KeywordEffectImplementation : AbilityEffectImplementation<KeywordEffect>
    {
        public KeywordEffectImplementation(KeywordEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
            // Set in the constructor, so it is already false before the first Update.
            m_bHandleTicks = false;
        }

        protected override void OnBeforeApplyImplementation()
        {
        }

        protected override void OnApplyToTarget(float _fTickRate = 0)
        {
        }

        protected override bool bRemoveImplementation()
        {
            return false;
        }

        protected override void OnEffectRemoved(EffectRemovalData _effectRemovalData)
        {
        }
    }
}
