/*
 * One entry of an effect group: exposes its timing and effect type and builds an effect
 * implementation instance from application data.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using static ELLEDEX.Entities.Effects.EntityEffectDataEnums;

namespace ELLEDEX.Entities.Effects.EffectGroup {
    public interface IEntityEffectGroupEntry {
        EffectTiming eTiming { get; }
        EffectType eEffectType { get; }

        EntityEffectImplementationBase CreateEffectInstance(EntityEffectGroupApplicationData _applicationData);
    }
}
