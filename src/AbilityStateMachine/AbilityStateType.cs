/*
 * States an ability state machine can be in; Idle is the zero default.
 */
namespace ELLEDEX.AbilityStateMachine {
    public enum AbilityStateType {
        Idle,
        Charge,
        Continuous,
        SingleActivation,
        Recovery,
        Powercharge,
        Aim
    }
}
