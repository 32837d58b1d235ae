/*
 * Keeps one countdown timer per AI action, at the same index as the action in AIData.liAIActions,
 * and reports when a timer reaches zero. InitializeCooldowns fills the list once the action data
 * exists, and OnUpdate then lowers every timer that belongs to a real action each frame. When a
 * timer goes from above zero to zero or below, OnAbilityFinishedCooldownEvent is raised with that
 * index. ResetAbilityCooldown rolls a new time after an action is used. For bosses, the two-boss
 * state can scale new rolls, and losing one boss shortens long timers. Dispose undoes the
 * constructor's subscription.
 */
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AI.Behaviors;
using ELLEDEX.Entities.SubComponents;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.AI
{
    [Serializable]
    public class AgentCooldowns
    {
        private EntityAIAgent m_aiAgent;
        /// <summary>
        /// Raised once per transition to ready, with the action index, so a timer that stays at or
        /// below zero does not raise it again.
        /// </summary>
        public event Action<int> OnAbilityFinishedCooldownEvent;

        /// <summary>
        /// Values are in the units of the delta passed to OnUpdate and keep falling below zero once
        /// ready. Null or ability-less actions hold PositiveInfinity, so they never become ready.
        /// </summary>
        [DebugWatch]
        private List<float> m_liAbilityCooldownTimer = new List<float>();

        public AgentCooldowns (EntityAIAgent _aiAgent)
        {
            m_aiAgent = _aiAgent;

            // Only bosses subscribe, and Dispose uses the same check to unsubscribe.
            if (m_aiAgent.bIsBoss)
            {
                m_aiAgent.BothBossesAlive.OnRuntimeValueChanged += OnBothBossesAliveChanged;
            }
        }

        public void OnUpdate( float _fDeltaTime)
        {
            UpdateCooldownTimer(_fDeltaTime);
        }
        public void ResetAbilityCooldown(int _iAbilityIndex)
        {
            // The boss modifier applies only when all three hold: the agent is a boss, the volume
            // modifier is active and both bosses are alive.
            bool bUpdateWithCooldownModifier = m_aiAgent.bIsBoss && m_aiAgent.VolumeModifierActive.RuntimeValue && m_aiAgent.BothBossesAlive.RuntimeValue;

            InitializeCooldown(_iAbilityIndex, false, bUpdateWithCooldownModifier); 
            
        }

        public void ClearAbilityCooldownList()
        {
            m_liAbilityCooldownTimer.Clear();
        }

        public bool bIsAbilityReady(int _iAbilityIndex)
        {
            // Both bounds are checked, so an index past either list returns false instead of
            // throwing.
            bool bHasAbilityAtIndex = m_aiAgent.AIData.liAIActions.Count > _iAbilityIndex;
            bool bHasCooldownAtIndex = m_liAbilityCooldownTimer.Count > _iAbilityIndex;

            if (bHasAbilityAtIndex && bHasCooldownAtIndex && m_liAbilityCooldownTimer[_iAbilityIndex] <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update the ability cooldown and triggers a ready event when going from not ready to ready
        /// </summary>
        /// <param name="_fDeltaTime"></param>
        private void UpdateCooldownTimer(float _fDeltaTime)
        {
            if (m_liAbilityCooldownTimer.Count < 1)
            {
                return;
            }

            for (int i = 0; i < m_aiAgent.AIData.liAIActions.Count; i++)
            {
                // Timers exist for every action, because initialization adds a never-ready slot
                // for null actions.
                if (m_aiAgent.AIData.liAIActions[i] != null && m_aiAgent.AIData.liAIActions[i].Ability != null)
                {
                    // Readiness is sampled before and after the subtraction. Example: a timer of
                    // 0.01 with a delta of 0.016 becomes -0.006, going from not ready to ready, so
                    // the event fires on this frame only.
                    bool bWasReady = bIsAbilityReady(i);

                    //8-10-2021
                    // we can potentially run into floating point precision issues since this is running at a high frequency. May need to increase the resolution if this makes a meaningful impact.
                    m_liAbilityCooldownTimer[i] -= _fDeltaTime;

                    if (bWasReady == false && bIsAbilityReady(i))
                    {
                        OnAbilityFinishedCooldownEvent?.Invoke(i);
                    }
                }
            }
        }

        /// <summary>
        /// Call this only after AIData is initialised, because it rolls one timer per action in
        /// index order. Passing true uses the initial cooldown range, which the boss modifier never
        /// scales.
        /// </summary>
        internal void InitializeCooldowns(bool _bWithInitialCooldown)
        {
            bool bUpdateWithCooldownModifier = m_aiAgent.bIsBoss && m_aiAgent.VolumeModifierActive.RuntimeValue && m_aiAgent.BothBossesAlive.RuntimeValue;

            //need to do it after the data is initialized 
            for (int i = 0; i < m_aiAgent.AIData.liAIActions.Count; i++)
            {
                InitializeCooldown(i, _bWithInitialCooldown, bUpdateWithCooldownModifier);
            }
        }

        private void InitializeCooldown(int _iAbilityIndex, bool _bWithInitialCooldown, bool _bApplyCooldownModifier)
        {
            AIAction aiAction = m_aiAgent.AIData.liAIActions[_iAbilityIndex];

            if (aiAction == null || aiAction.Ability == null)
            {
                // Keep a never-ready slot so later indices stay aligned with the action list.
                SetAbilityCooldown(_iAbilityIndex, float.PositiveInfinity);
                return;
            }

            // UnityEngine.Random.Range with floats can return any value from min to max, both
            // inclusive.
            float fRandomTime = _bWithInitialCooldown ?
                UnityEngine.Random.Range(aiAction.fMinInitialAbilityCooldown, aiAction.fMaxInitialAbilityCooldown) :
                UnityEngine.Random.Range(aiAction.fMinAbilityCooldown, aiAction.fMaxAbilityCooldown);

            // Example: a roll of 4 with a modifier of 0.5 gives a 2 second cooldown. Initial
            // cooldowns are left unscaled.
            if (!_bWithInitialCooldown && _bApplyCooldownModifier)
            {
                fRandomTime *= m_aiAgent.BossCooldownModifier.RuntimeValue;
            }
            
            SetAbilityCooldown(_iAbilityIndex, fRandomTime);
        }

        /// <summary>
        /// When the index is past the end, the value is appended at position Count, not at
        /// _iAbilityIndex. Calls for new slots must therefore arrive in ascending order from the
        /// current count, as InitializeCooldowns does.
        /// </summary>
        private void SetAbilityCooldown(int _iAbilityIndex, float _fCooldownTime)
        {
            if (m_liAbilityCooldownTimer.Count > _iAbilityIndex)
            {
                m_liAbilityCooldownTimer[_iAbilityIndex] = _fCooldownTime;
            } else
            {
                m_liAbilityCooldownTimer.Add(_fCooldownTime);
            }
        }

        private void OnBothBossesAliveChanged()
        {
            // Acts only when the value turns false, meaning one boss is gone. A change back to
            // true leaves the timers alone.
            if (m_aiAgent.BothBossesAlive.RuntimeValue)
            {
                return;
            }

            for (int i = 0; i < m_aiAgent.AIData.liAIActions.Count; i++)
            {
                AIAction aiAction = m_aiAgent.AIData.liAIActions[i];

                if (aiAction == null || aiAction.Ability == null)
                {
                    continue;
                }

                // Relies on InitializeCooldowns having filled one timer per action. The shortcut
                // roll uses the plain range without the boss modifier.
                float fCurrentCooldown = m_liAbilityCooldownTimer[i];
                float fNewCooldownTime = UnityEngine.Random.Range(aiAction.fMinAbilityCooldown, aiAction.fMaxAbilityCooldown);
                
                // Timers are only shortened, never lengthened. Example: a current 9 with a roll of
                // 5 becomes 5, while a current 3 with a roll of 5 stays at 3.
                if (fCurrentCooldown > fNewCooldownTime)
                {
                    m_liAbilityCooldownTimer[i] = fNewCooldownTime;
                }
            }
        }

        internal void Dispose()
        {
            if (m_aiAgent.bIsBoss)
            {
                // Must run before m_aiAgent is cleared, since both the check and the
                // unsubscription read through it.
                m_aiAgent.BothBossesAlive.OnRuntimeValueChanged -= OnBothBossesAliveChanged;
            }
            m_aiAgent = null;
            m_liAbilityCooldownTimer = new List<float>();
            // Drops every subscriber, so listeners must re-subscribe to any new instance.
            OnAbilityFinishedCooldownEvent = null;
        }
    }
}
