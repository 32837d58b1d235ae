/*
 * An effect blocker whose checks allow only the Physics and Damage effect types and every
 * effect-group subtype. Its apply, removal and prevented-effect methods do nothing, so nothing in
 * this class registers it with a handler.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Keywords
{
    public class MicroKeywordImplementation : KeywordImplementation<MicroKeyword>, IEffectBlocker
    {
        public MicroKeywordImplementation(MicroKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
        {
            // Every other effect type, None included, gets false from this blocker.
            if (_effectType == EntityEffectDataEnums.EffectType.Physics || _effectType == EntityEffectDataEnums.EffectType.Damage)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
        {
            return true;
        }

        /// <summary>
        /// No message or event is raised when this blocker stops an effect.
        /// </summary>
        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
        { }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        { }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        { }
    }
}
