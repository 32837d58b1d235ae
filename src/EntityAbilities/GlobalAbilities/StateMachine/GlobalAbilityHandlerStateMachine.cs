/*
 * Drives a GlobalAbilityHandler's cast with the generic ability state machine, using only the
 * generic idle, charge, single activation and continuous states. StartAbility picks the state from
 * the charged and continuous flags, with charged taking priority. The handler's usage data is kept
 * by reference and registered as a dependency, so modifications applied during the cast reach it.
 * Finishing notifies the handler before the cast sequence ends. Room points are searched around
 * the handler's target or owner on a grid graph chosen by index.
 */
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using Pathfinding;
using System;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.GlobalAbilities.StateMachine
{
    public class GlobalAbilityHandlerStateMachine : ELLEDEX.AbilityStateMachine.GenericAbilityStateMachine<GlobalAbilityHandler>
    {
        public GlobalAbilityHandlerStateMachine(GlobalAbilityHandler _IAbilityHandler, Transform _tOwnerTransform, AbilityConstants _abilityConstants, BeforeCastSequenceFinishedEvent _beforeCastSequenceFinishedCallback, CastSequenceFinishedEvent _castSequenceFinishedCallback, Action _cooldownFinishedCallback = null) : base(_IAbilityHandler, _tOwnerTransform, _abilityConstants, _beforeCastSequenceFinishedCallback, _castSequenceFinishedCallback, _cooldownFinishedCallback) { }

        /// <summary>
        /// This is necessary since the handler is not a regular ownertransform can be returned.
        /// </summary>
        public void SetOwnerTransform(Transform _tOwner)
        {
            // Replaces the owner transform passed to the constructor, because the handler has no
            // entity transform of its own.
            m_tOwnerTransform = _tOwner;
        }

        protected override void SetupStates()
        {
            // No recovery or powercharge state is created here, so this machine only uses these
            // four states.
            m_idleAbilityState = new IdleAbilityState<GlobalAbilityHandler>(m_abilityHandler, this);
            m_chargeAbilityState = new ChargeAbilityState<GlobalAbilityHandler>(m_abilityHandler, this);
            m_singleActivationAbilityState = new SingleActivationAbilityState<GlobalAbilityHandler>(m_abilityHandler, this);
            m_continuousAbilityState = new ContinuousAbilityState<GlobalAbilityHandler>(m_abilityHandler, this);
        }

        protected override void StartAbility(float _fStartTimeOffset)
        {
            // Restarts the timer measured from the last ability start.
            m_fTimeSinceLastAbilityStart = 0;

            // Charged is tested first, so an ability flagged both charged and continuous enters
            // the charge state.
            if (m_abilityUsageData.ActivationData.bIsChargedAbility)
            {
                EnterState(ChargeAbilityState, _fStartTimeOffset);
            }

            else if (m_abilityUsageData.ActivationData.bIsContinuousAbility)
            {
                EnterState(ContinuousAbilityState, _fStartTimeOffset);
            }

            else
            {
                EnterState(SingleActivationAbilityState, _fStartTimeOffset);
            }
        }
        protected override void CacheAbilityUsageDataCopy(AbilityUsageData _abilityUsageData)
        {
            // Stores the caller's instance itself rather than a copy, so the handler and this
            // machine see the same object.
            m_abilityUsageData = _abilityUsageData;

            // This is necessary since ModificationData can be applied during ability Usage
            // This guarantees changes to happen for this registered ability usage.
            m_abilityUsageData.AddDependency(this);
        }

        public override void FinishUsingAbility(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, float _fTimeOffset)
        {
            // The handler is told first, then the cast sequence finishes with the same mode.
            m_abilityHandler.IOnAbilityFinished(m_abilityUsageData, _eFinishAbilityMode);

            FinishCastSequence(_eFinishAbilityMode);
        }

        /// <summary>
        /// Left empty, so the room target position is not reset between uses.
        /// </summary>
        protected override void ResetRoomTargetPosition(AbilityUsageData _abilityUsageData)
        {
        }

        public override bool TryGenerateRandomPointInRoom(AbilityUsageData _currentAbilityUsageData, out Vector3 _v3TargetPosition)
        {
            if (!m_bGenerateRoomPoint)
            {
                _v3TargetPosition = _currentAbilityUsageData.OwnerEntity.transform.position;
                return false;
            }
            Transform tTarget = m_abilityHandler.tGetAbilityTarget();
            // GroundWalkable maps to graph index 0 and every other graph type maps to 1. The graph
            // at that index is cast to GridGraph directly.
            int iGraphIndex = _currentAbilityUsageData.TargetingData.m_validGraphType != AbilityBase.GraphType.GroundWalkable ? 1 : 0;
            GridGraph gridGraph = (GridGraph)AstarPath.active.graphs[iGraphIndex];
            Vector2 v2Range = _currentAbilityUsageData.TargetingData.m_v2Range;

            // The target transform is the origin when it exists and the targeting data asks for
            // it; otherwise the owner entity's transform is used.
            Transform origin = tTarget != null && _currentAbilityUsageData.TargetingData.m_bUseAbilityTargetAsOrigin ? tTarget : m_abilityHandler.GetOwnerEntity().transform;
            bool bResult = PathfindingHelper.bCalculateRoomPointAroundTarget(gridGraph, s_iMaxRoomTargetNodeSearchIterations, v2Range.x, v2Range.y, origin.position, out _v3TargetPosition, _currentAbilityUsageData.TargetingData.m_bConsiderUnwalkableNodes, _currentAbilityUsageData.TargetingData.m_bRequiresPath);

            if (!bResult)
            {
                // A failed search is only logged; false is returned for the caller to handle.
                Debug.LogError($"RoomTarget could not find walkable Node around {origin} with {s_iMaxRoomTargetNodeSearchIterations} tries. Using Target Position instead.");
            }

            return bResult;
        }
    }
}
