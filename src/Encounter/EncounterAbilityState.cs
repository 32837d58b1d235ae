using ELLEDEX.AbilityStateMachine;
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Encounter
{
    /// <summary>
    /// Ability state machine of all ability states that an <see cref="EncounterAbilityHandler"/> can use.
    /// </summary>
    public class EncounterAbilityStateMachine : GenericAbilityStateMachine<EncounterAbilityHandler>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_IAbilityHandler">Ability state machine owner</param>
        /// <param name="_tOwnerTransform">Owner's transform</param>
        /// <param name="_abilityConstants">General ability constants</param>
        /// <param name="_beforeStateMachineStoppedCallback">(Optional) callback for when the state machine was successfully finished</param>
        /// <param name="_stateMachineStoppedCallback">(Optional) callback for when the state machine was stopped</param>
        /// <param name="_cooldownFinishedCallback">(Optional) callback for when the cooldown state was finished</param>
        public EncounterAbilityStateMachine(
            EncounterAbilityHandler _IAbilityHandler,
            Transform _tOwnerTransform,
            AbilityConstants _abilityConstants,
            BeforeCastSequenceFinishedEvent _beforeStateMachineStoppedCallback = null,
            CastSequenceFinishedEvent _stateMachineStoppedCallback = null,
            System.Action _cooldownFinishedCallback = null
            )
            : base(_IAbilityHandler, _tOwnerTransform, _abilityConstants, _beforeStateMachineStoppedCallback, _stateMachineStoppedCallback, _cooldownFinishedCallback)
        {
        }

        /// <summary>
        /// Only the continuous state is encounter specific; the others are generic states.
        /// </summary>
        protected override void SetupStates()
        {
            m_continuousAbilityState = new EncounterContinuousAbilityState(m_abilityHandler, this);
            m_chargeAbilityState = new ChargeAbilityState<EncounterAbilityHandler>(m_abilityHandler, this);
            m_idleAbilityState = new IdleAbilityState<EncounterAbilityHandler>(m_abilityHandler, this);
            m_singleActivationAbilityState = new SingleActivationAbilityState<EncounterAbilityHandler>(m_abilityHandler, this);
            m_recoveryState = new RecoveryAbilityState<EncounterAbilityHandler>(m_abilityHandler, this);
        }

        /// <summary>
        /// Left empty on purpose so the target position is never reset between activations.
        /// </summary>
        protected override void ResetRoomTargetPosition(AbilityUsageData _abilityUsageData)
        {
            // To not have any user to calculated the targeting room, we want to use the encounter's location always. This means that we do not need to change the position at all.
        }

        public override bool TryGenerateRandomPointInRoom(AbilityUsageData _currentAbilityUsageData, out Vector3 _v3TargetPosition)
        {
            // With no room point requested, falls back to the owner entity position and reports
            // failure.
            if (!m_bGenerateRoomPoint)
            {
                _v3TargetPosition = _currentAbilityUsageData.OwnerEntity.transform.position;
                return false;
            }

            Vector3 v3GeneratedPosition = default;
            // The point is searched around the encounter position within the range's x to y
            // bounds, not around the target.
            bool bFoundPoint = Pathfinding.PathfindingHelper.bCalculateRoomPointAroundTarget(Pathfinding.PathfindingHelper.GetGridGraphByGraphType(_currentAbilityUsageData.TargetingData.m_validGraphType),
                                                                            s_iMaxRoomTargetNodeSearchIterations,
                                                                            _currentAbilityUsageData.TargetingData.m_v2Range.x,
                                                                            _currentAbilityUsageData.TargetingData.m_v2Range.y,
                                                                            m_abilityHandler.Encounter.transform.position,
                                                                            out v3GeneratedPosition,
                                                                            _currentAbilityUsageData.TargetingData.m_bConsiderUnwalkableNodes,
                                                                            _currentAbilityUsageData.TargetingData.m_bRequiresPath);

            // Cleared so the next point is generated only when a new one is requested.
            m_bGenerateRoomPoint = false;
            _v3TargetPosition = v3GeneratedPosition;
            return bFoundPoint;
        }
    }

    /// <summary>
    /// Continuous state
    /// </summary>
    public class EncounterContinuousAbilityState : ContinuousAbilityState<EncounterAbilityHandler>
    {
        public EncounterContinuousAbilityState(
            EncounterAbilityHandler _IAbilityHandler,
            GenericAbilityStateMachine<EncounterAbilityHandler> _abilityStateMachine)
            : base(_IAbilityHandler, _abilityStateMachine) { }

        /// <summary>
        /// Activation and continuous effects spawn on the encounter's self transform.
        /// </summary>
        protected override void ActivateOnEnterState(AbilityUsageData _abilityUsageData)
        {
            SpawnParticleSystem(
                _abilityUsageData.ActivationData.m_vfxActivateOnSelf,
                m_abilityHandler.tSelfTransform);

            m_vfxContinuous = SpawnParticleSystem(
                _abilityUsageData.ActivationData.m_vfxContinuousOnSelf,
                m_abilityHandler.tSelfTransform);

            base.ActivateOnEnterState(_abilityUsageData);
        }
    }
}
