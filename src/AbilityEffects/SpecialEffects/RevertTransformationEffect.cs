/*
 * Special-effect asset with no settings of its own. On each application its implementation tells
 * the target entity, not the owner, to revert to its original form through RevertEntityToOriginal.
 */
using UnityEngine;

namespace ELLEDEX.AbilityEffects.SpecialEffects
{
    [CreateAssetMenu(fileName = "SpecialEffect_RevertTransformation", menuName = "Effects/Old/Special/Revert Transformation")]
    public class RevertTransformationEffect : SpecialEffect
    {
        public override SpecialEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData) => new RevertTransformationEffectImplementation(this, _effectImplementationData);
    }

    public class RevertTransformationEffectImplementation : SpecialEffectImplementation
    {
        /// <summary>
        /// Accepts any SpecialEffect and stores nothing beyond what the base constructor keeps.
        /// </summary>
        public RevertTransformationEffectImplementation(SpecialEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
        }

        protected override void OnApplyToTarget(float _fTickRate = 0)
        {
            base.OnApplyToTarget();
            m_implementationData.m_entityTarget.RevertEntityToOriginal();
        }
    }
}
