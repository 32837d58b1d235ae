/*
 * Holds precomputed Animator parameter hashes for entity animation, so code can set parameters by
 * integer ID instead of by name string. Each field is computed once by Animator.StringToHash when
 * the static class is first accessed. Because the class is internal, only code in the same
 * assembly can read them. A hash only reaches the intended parameter when its string equals the
 * parameter name in the animator controller exactly, including case. Renaming a parameter there
 * therefore requires changing the matching string here.
 */
using UnityEngine;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// The fields are static and readonly, so all entities share one set of hashes and none can be
    /// reassigned after the type initializer runs.
    /// </summary>
    internal static class EntityAnimatorParameters
    {
        // Internal constants because they are non-optional for the system to function.
        internal static readonly int s_iTimeScaleParam = Animator.StringToHash("fEntityTimeScale");

        /// <summary>
        /// The short prefix in each string is part of the name the hash is taken from. Dropping or
        /// changing that prefix yields a different hash that no longer matches the controller.
        /// </summary>
        internal static readonly int s_iAirborneAnimParam = Animator.StringToHash("bAirborne");
        internal static readonly int s_iIncapacitatedAnimParam = Animator.StringToHash("bIncapacitated");

        internal static readonly int s_iInteractingAnimParam = Animator.StringToHash("bIsInteracting");
        /// <summary>
        /// StringToHash takes only the name, so nothing here records a parameter's type. The caller
        /// must use the Animator setter that matches the parameter's type in the controller.
        /// </summary>
        internal static readonly int s_iStartInteractionAnimParam = Animator.StringToHash("triggerStartInteraction");

        internal static readonly int s_iGetHitAnimParam = Animator.StringToHash("triggerGetHit");
        internal static readonly int s_iRelativeHealthAnimParam = Animator.StringToHash("fRelativeHealth"); // Only used in conjunction with the getHit anim modifications.
        internal static readonly int s_iInitDefeatedAnimParam = Animator.StringToHash("triggerInitDefeated");
        internal static readonly int s_iDefeatedAnimParam = Animator.StringToHash("bDefeated");

        internal static readonly int s_iToggleWandAnimParam = Animator.StringToHash("triggerToggleWand");
        internal static readonly int s_iWandActiveAnimParam = Animator.StringToHash("bWandDrawn");

        /// <summary>
        /// Each multiplier is a separate parameter, so writing one leaves the other's value in the
        /// animator unchanged.
        /// </summary>
        internal static readonly int s_iChargeTimeMultiplierAnimParam = Animator.StringToHash("fAbilityChargeTimeMultiplier");
        internal static readonly int s_iRecoveryTimeMultiplierAnimParam = Animator.StringToHash("fAbilityRecoveryTimeMultiplier");
        internal static readonly int s_iSelfCastAnimParam = Animator.StringToHash("bSelfCast");
        internal static readonly int s_iInCastSequenceAnimParam = Animator.StringToHash("bInCastSequence");

        internal static readonly int s_iInstantActivationAnimParam = Animator.StringToHash("bAbilityInstantActivation");

        internal static readonly int s_iChargeAnimParam = Animator.StringToHash("bChargeAbility");
        internal static readonly int s_iIsChargingAnimParam = Animator.StringToHash("bIsChargingAbility");
        internal static readonly int s_iFinishedAimingOrNotAimedAnimParam = Animator.StringToHash("bFinishedAimingOrNotAimed");

        internal static readonly int s_iContinuousAbilityAnimParam = Animator.StringToHash("bContinuousAbility");

        internal static readonly int s_iChannelAbilityAnimParam = Animator.StringToHash("bChannelAbility");

        internal static readonly int s_iAbilityRecoveryAnimParam = Animator.StringToHash("bAbilityRecovery");
        internal static readonly int s_iAbilityRecoveryActiveAnimParam = Animator.StringToHash("bAbilityRecoveryActive");
        internal static readonly int s_iInterruptRecoveryAnimParam = Animator.StringToHash("triggerInterruptRecovery");

        internal static readonly int s_iChainIndexAnimParam = Animator.StringToHash("iAbilityChainIndex");

        internal static readonly int s_iPowerChargeLevelAnimParam = Animator.StringToHash("iActiveAbilityPowerChargeLevel");

        /// <summary>
        /// There are four parallel stationary-movement flags plus the masked-transition flag, and
        /// each has its own hash. Setting one flag never changes the others.
        /// </summary>
        internal static readonly int s_iAimStationaryMovementAnimParam = Animator.StringToHash("bAimMovementIsStationary");
        internal static readonly int s_iChargeStationaryMovementAnimParam = Animator.StringToHash("bChargeMovementIsStationary");
        internal static readonly int s_iContinuousStationaryMovementAnimParam = Animator.StringToHash("bContinuousMovementIsStationary");
        internal static readonly int s_iRecoveryStationaryMovementAnimParam = Animator.StringToHash("bRecoveryMovementIsStationary");
        internal static readonly int s_iUseMaskedRecoveryTransitionAnimParam = Animator.StringToHash("bUseMaskedRecoveryTransition");

        internal static readonly int s_iMoveSpeedAnimParam = Animator.StringToHash("fMoveSpeed");
        /// <summary>
        /// The angle and its absolute value are separate parameters, so writing one does not update
        /// the other. The caller has to supply both values.
        /// </summary>
        internal static readonly int s_iLookDirectionAngleAnimParam = Animator.StringToHash("fLookDirectionAngle");
        internal static readonly int s_iLookDirectionAngleAbsAnimParam = Animator.StringToHash("fLookDirectionAngleAbs");
        internal static readonly int s_iStartStandingRotationLerpAnimParam = Animator.StringToHash("triggerStartStandingRotationLerp");
        internal static readonly int s_iStandingRotationLerpAngleAnimParam = Animator.StringToHash("fStandingRotationLerpAngle");
        /// <summary>
        /// World input, local input and raw local input each have their own hashes. None of these
        /// values is derived from another here, so every one must be set explicitly.
        /// </summary>
        internal static readonly int s_iWorldMoveInputHorizontalAnimParam = Animator.StringToHash("fWorldMoveInputHorizontal");
        internal static readonly int s_iWorldMoveInputVerticalAnimParam = Animator.StringToHash("fWorldMoveInputVertical");
        internal static readonly int s_iLocalMoveInputHorizontalRawAnimParam = Animator.StringToHash("fLocalMoveInputHorizontalRaw");
        internal static readonly int s_iLocalMoveInputVerticalRawAnimParam = Animator.StringToHash("fLocalMoveInputVerticalRaw");
        internal static readonly int s_iLocalMoveInputHorizontalAnimParam = Animator.StringToHash("fLocalMoveInputHorizontal");
        internal static readonly int s_iLocalMoveInputVerticalAnimParam = Animator.StringToHash("fLocalMoveInputVertical");
        internal static readonly int s_iStrafingAnimParam = Animator.StringToHash("bStrafing");
        internal static readonly int s_iSlowedByAbilityUsageAnimParam = Animator.StringToHash("bSlowedByAbilityUsage");
        internal static readonly int s_iCanMoveWhileCastingAnimParam = Animator.StringToHash("bCanMoveWhileCasting");
        internal static readonly int s_iLeftLegDominantAnimParam = Animator.StringToHash("bLeftLegDominant");
        internal static readonly int s_iIsGroundedAnimParam = Animator.StringToHash("bIsGrounded");

        /// <summary>
        /// Four AI state hashes with distinct names. Nothing in this class keeps them mutually
        /// exclusive, so any such rule rests with the code that sets them.
        /// </summary>
        internal static readonly int s_iAiIdleStateAnimParam = Animator.StringToHash("bAiIdleState");
        internal static readonly int s_iAiAlertStateAnimParam = Animator.StringToHash("bAiAlertState");
        internal static readonly int s_iAiAggroStateAnimParam = Animator.StringToHash("bAiAggroState");
        internal static readonly int s_iAiCustomStateAnimParam = Animator.StringToHash("bAiCustomState");
    }
}
