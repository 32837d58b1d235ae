/*
 * Contract for objects that veto effects by effect type or by effect-group subtype, get told when
 * they prevented an effect on a handler, and report whether an effect implementation belongs to
 * them.
 */
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.AbilityEffects {
    public interface IEffectBlocker {
        bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType);
        bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType);

        void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler);
        bool bIsPartOfEffectImplementation<T>(T _effectImplementation) where T : EntityEffectImplementationBase;
    }
}
