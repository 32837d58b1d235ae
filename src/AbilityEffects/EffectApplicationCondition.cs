/*
 * Three-state choice for applying effects, with None as the zero default.
 */
namespace ELLEDEX.AbilityEffects {
    public enum EffectApplicationCondition {
        None = 0,
        Apply = 1,
        DontApply = 2,
    }
}
