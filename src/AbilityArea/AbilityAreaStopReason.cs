/*
 * Lists why an ability area stopped; values count up implicitly from 0, so LifeTimeExpired is the
 * default.
 */
namespace ELLEDEX.AbilityArea {
    public enum AbilityAreaStopReason {
        LifeTimeExpired,
        WorldAreaDisabled,
        ContinuousAbilityFinished,
        StoppedAfterFirstActivation,
        EntityTargetableConditionChanged,
        TargetExitedArea,
        AreaChangedTarget,
        ContinuousExploitRemoved,
    }
}
