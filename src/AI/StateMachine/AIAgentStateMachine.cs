/*
 * Owns one instance of each AI state for an agent and switches between them. EnterState exits the
 * current state, resets all three entry-condition lists, updates the animator flags, enters the
 * new state and reports the change to the agent. Start enters Idle without its entry sound. Update
 * forwards time to the current state or, when there is none and the agent is override-possessed,
 * to a lazily created possessed state. Stop exits the current state and sets None.
 * ResetStateMachine rebuilds the states for new data and picks a starting state from their
 * conditions.
 */
using System;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.AI.StateMachine
{
    public class AIAgentStateMachine : IDisposable
    {
        private bool m_bIsRunning;
        private AIAgentPlayerPossessedState m_playerPossessedState;
        public bool bIsRunning => m_bIsRunning;

        public EntityAIAgent AIAgent { get; private set; }
        public EntityAIData AIData { get; private set; }

        public AIAgentStates eCurrentState { get; private set; }
        public AIAgentStateBase CurrentState { get; private set; }

        public AIAgentIdleState IdleState { get; private set; }
        public AIAgentAlertState AlertState { get; private set; }
        public AIAgentAggroState AggroState { get; private set; }
        public AIAgentCustomState CustomState { get; private set; }

        public AIAgentStateMachine(EntityAIAgent _aIAgent, EntityAIData _aiData)
        {
            AIAgent = _aIAgent;
            AIData = _aiData;

            SetupStates();
        }

        /// <summary>
        /// Rebuilds every state for the new data, then enters the first state whose conditions
        /// hold: aggro, then alert, with idle as the fallback. The old CurrentState instance is
        /// still the one exited inside EnterState. The switch is skipped while the machine is
        /// stopped.
        /// </summary>
        internal void ResetStateMachine(EntityAIData _aiData)
        {
            AIData = _aiData;
            SetupStates();
            EnterState(eGetStateToEnter());

            AIAgentStates eGetStateToEnter()
            {
                if (AIData.EnterAggroConditions.bHasConditions &&
                    AggroState.bCanEnterState(AIData.EnterAggroConditions))
                {
                    return AIAgentStates.Aggro;
                }
                if (AIData.EnterAlertConditions.bHasConditions && AlertState.bCanEnterState(AIData.EnterAlertConditions))
                {
                    return AIAgentStates.Alert;
                }

                return AIAgentStates.Idle;
            }
        }

        public void DisposeEnterStateConditions()
        {
            if (AIData == null)
            {
                return;
            }

            AIData.EnterIdleConditions.Dispose();
            AIData.EnterAlertConditions.Dispose();
            AIData.EnterAggroConditions.Dispose();
        }

        /// <summary>
        /// New instances drop any custom preset and cached flags held by the old ones. The idle and
        /// alert constructors also initialise their event-based conditions again.
        /// </summary>
        internal void SetupStates()
        {
            IdleState = new AIAgentIdleState(AIAgent, AIData, this);
            AlertState = new AIAgentAlertState(AIAgent, AIData, this);
            AggroState = new AIAgentAggroState(AIAgent, AIData, this);
            CustomState = new AIAgentCustomState(AIAgent, AIData, this);
        }

        public void StartStateMachine()
        {
            m_bIsRunning = true;
            EnterState(AIAgentStates.Idle, false);
        }

        /// <summary>
        /// Does nothing while stopped. Entering the state that is already current still exits and
        /// re-enters it, re-running its entry steps and cooldown, but leaves the animator
        /// unchanged.
        /// </summary>
        public void EnterState(AIAgentStates _eStateType, bool _bPlayEnterStateSfx = true)
        {
            if (!m_bIsRunning)
            {
                return;
            }

            AIAgentStates ePreviousState = eCurrentState;
            if (CurrentState != null)
            {
                CurrentState.OnExitState();
                // Every list is reset, not only the ones the old state used, so the new state
                // starts from reset condition data.
                AIData.EnterIdleConditions.ConditionsResetData();
                AIData.EnterAlertConditions.ConditionsResetData();
                AIData.EnterAggroConditions.ConditionsResetData();
            }

            UpdateAnimatorStateOnStateChange(_eStateType);
            CurrentState = GetStateForType(_eStateType);
            eCurrentState = _eStateType;

            if (CurrentState != null)
            {
                CurrentState.OnEnterState(_bPlayEnterStateSfx);
            }

            AIAgent.AggroStateChanged(ePreviousState, eCurrentState);
        }

        /// <summary>
        /// Clears the old state's flag before setting the new one, so at most one of the four
        /// animator flags is true, and None sets none. It runs before eCurrentState changes because
        /// it reads the old value.
        /// </summary>
        private void UpdateAnimatorStateOnStateChange(AIAgentStates _eNewState)
        {
            if (_eNewState == eCurrentState)
            {
                return;
            }

            EntityAnimation entityAnimation = AIAgent.Entity.SubComponent<EntityAnimation>();
            switch (eCurrentState)
            {
                case AIAgentStates.Idle:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiIdleStateAnimParam, false);
                    break;
                case AIAgentStates.Alert:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiAlertStateAnimParam, false);
                    break;
                case AIAgentStates.Aggro:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiAggroStateAnimParam, false);
                    break;
                case AIAgentStates.Custom:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiCustomStateAnimParam, false);
                    break;
                case AIAgentStates.None:
                default:
                    break;
            }

            switch (_eNewState)
            {
                case AIAgentStates.Idle:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiIdleStateAnimParam, true);
                    break;
                case AIAgentStates.Alert:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiAlertStateAnimParam, true);
                    break;
                case AIAgentStates.Aggro:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiAggroStateAnimParam, true);
                    break;
                case AIAgentStates.Custom:
                    entityAnimation.SetBool(EntityAnimatorParameters.s_iAiCustomStateAnimParam, true);
                    break;
                case AIAgentStates.None:
                default:
                    break;
            }
        }

        private AIAgentStateBase GetStateForType(AIAgentStates _eType)
        {
            return _eType switch
            {
                AIAgentStates.Idle => IdleState,
                AIAgentStates.Alert => AlertState,
                AIAgentStates.Aggro => AggroState,
                AIAgentStates.Custom => CustomState,
                _ => null,
            };
        }

        /// <summary>
        /// A running machine with a current state returns after updating it. The possessed state
        /// runs only when the machine is stopped or has no current state.
        /// </summary>
        public void Update(float _fDeltaTime)
        {
            if (m_bIsRunning && CurrentState != null)
            {
                CurrentState.OnUpdateState(_fDeltaTime);
                return;
            }

            if (AIAgent.bIsOverridePossessed)
            {
                m_playerPossessedState ??= new AIAgentPlayerPossessedState(AIAgent, AIData, this);
                m_playerPossessedState.OnUpdateState(_fDeltaTime);
            }
        }


        /// <summary>
        /// With no current state, the previous type falls back to the enum's zero value. The agent
        /// is notified before the running flag is cleared.
        /// </summary>
        public void StopStateMachine(bool _bDispose = false)
        {
            if (!m_bIsRunning)
            {
                return;
            }

            AIAgentStates ePreviousState = CurrentState != null ? CurrentState.eGetStateType() : 0;
            if (CurrentState != null)
            {
                CurrentState.OnExitState();
                CurrentState = null;
            }

            eCurrentState = AIAgentStates.None;
            AIAgent.AggroStateChanged(ePreviousState, eCurrentState);
            m_bIsRunning = false;
            if (_bDispose)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            IdleState = null;
            AlertState = null;
            AggroState = null;
            CustomState = null;
            m_playerPossessedState = null;
        }
    }
}
