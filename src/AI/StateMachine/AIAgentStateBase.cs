/*
 * Provides the shared lifecycle of the agent's AI states. The state machine calls OnEnterState,
 * then OnUpdateState each tick, then OnExitState, and each wraps a virtual hook that subclasses
 * override. Around those hooks it plays audio chosen by eGetStateType from the entity's FX data: a
 * one-shot on entry, a loop held until exit, and random one-shots at random intervals while
 * active. It also holds the switch-cooldown flag set by a coroutine, plus helpers that tick and
 * test entry-condition lists.
 */
using System.Collections;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.AI.Behaviors.Movement;
using ELLEDEX.Audio;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using AudioManager = ELLEDEX.Audio.AudioManager;

namespace ELLEDEX.AI.StateMachine
{
    public abstract class AIAgentStateBase
    {
        protected EntityAIAgent m_aiAgent;
        protected EntityAIData m_aiData;
        protected AIAgentStateMachine m_aiAgentStateMachine;

        /// <summary>
        /// False from the start of the cooldown coroutine until it finishes, and false before any
        /// coroutine runs. Subclasses skip every transition check while it is false.
        /// </summary>
        protected bool m_bAggroStateSwitchAllowed;

        private EntityFXComponent m_fxComponent;
        private AutoRecycleAudioSource m_whileActiveSfx;
        /// <summary>
        /// Seconds between while-active one-shots, drawn from the list's range. It keeps its old
        /// value when the state has no list.
        /// </summary>
        private float m_fWhileActiveOneShotInterval;
        /// <summary>
        /// The interval is subtracted rather than zeroed, so leftover time carries into the next
        /// wait.
        /// </summary>
        private float m_fTimeSinceLastWhileActiveOneShot;
        private AudioClipSettings m_sfxWhileActiveSettings;
        protected AIBehaviourPreset m_customBehaviourPreset;

        public abstract AIAgentStates eGetStateType();

        protected AIAgentStateBase(EntityAIAgent _aiAgent, EntityAIData _aiData,
            AIAgentStateMachine _aiAgentStateMachine)
        {
            m_aiAgent = _aiAgent;
            m_aiData = _aiData;
            m_aiAgentStateMachine = _aiAgentStateMachine;

            m_fxComponent = _aiAgent.Entity.SubComponent<EntityFXComponent>();
            m_sfxWhileActiveSettings = new AudioClipSettings();
        }

        /// <summary>
        /// The subclass hook runs first so its preset and flags are set. Then comes the optional
        /// entry sound, then the loop starts and the one-shot timer restarts with a fresh interval.
        /// The loop source is kept so exit can stop it.
        /// </summary>
        internal void OnEnterState(bool _bPlayEnterStateSfx)
        {
            OnEnterStateInternal();

            if (_bPlayEnterStateSfx)
            {
                TryPlayEnterStateSfx();
            }

            m_whileActiveSfx = TryPlayWhileActiveLoopSfx();
            m_fTimeSinceLastWhileActiveOneShot = 0.0f;
            PickRandomOneShotInterval();
        }

        public void SetCustomPreset(AIBehaviourPreset _preset)
        {
            m_customBehaviourPreset = _preset;
        }

        protected virtual void OnEnterStateInternal()
        {
        }

        public void OnUpdateState(float _fDeltaTime)
        {
            OnUpdateStateInternal(_fDeltaTime);
        }

        protected virtual void OnUpdateStateInternal(float _fDeltaTime)
        {
            HandleWhileActiveOneShotSfx(_fDeltaTime);
        }

        internal void OnExitState()
        {
            OnExitStateInternal();
            StopWhileActiveSfx();
        }

        private void StopWhileActiveSfx()
        {
            if (m_whileActiveSfx != null)
            {
                m_whileActiveSfx.StopPlaying();
                m_whileActiveSfx = null;
            }
        }

        protected virtual void OnExitStateInternal()
        {
        }

        /// <summary>
        /// Uses real time, so the cooldown lasts its full length even when the game time scale is
        /// changed or zero.
        /// </summary>
        protected IEnumerator coroWaitForAggroSwitchCooldown(float _fCooldown)
        {
            m_bAggroStateSwitchAllowed = false;
            yield return new WaitForSecondsRealtime(_fCooldown);
            m_bAggroStateSwitchAllowed = true;
        }
        protected void UpdateConditions(EntityDataConditionList _conditionList, float _fDeltaTime)
        {
            _conditionList.OnUpdate(_fDeltaTime, m_aiAgent.Entity, m_aiAgent.Entity);
        }

        /// <summary>
        /// Returns false when no agent is set. Otherwise it reports whether the list's conditions
        /// hold now, with the entity as both source and target.
        /// </summary>
        internal bool bCanEnterState(EntityDataConditionList _conditionList)
        {
            if (m_aiAgent == null)
            {
                return false;
            }

            if (_conditionList.bUpdateConditionStates(m_aiAgent.Entity, m_aiAgent.Entity))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Once the cache is true it is left alone, so a match seen at any update while casting
        /// survives later updates where the conditions fail. A null list leaves the cache
        /// unchanged.
        /// </summary>
        protected void CacheConditionStates(ref bool _bCache, EntityDataConditionList _conditionList)
        {
            if (_bCache || _conditionList == null)
            {
                return;
            }
            _bCache = bCanEnterState(_conditionList);
        }

        private void TryPlayEnterStateSfx()
        {
            GameplaySFXHelper.Instance.PlayOneShot(GetEnterStateSfx(), m_aiAgent.transform.position,
                m_aiAgent.transform.rotation, m_fxComponent.FxData?.Audio3DSettings, m_fxComponent.FxData);
        }

        private AudioClipData GetEnterStateSfx()
        {
            return eGetStateType() switch
            {
                AIAgentStates.Idle => m_fxComponent.FxData?.AIIdleStateEnterSfx,
                AIAgentStates.Alert => m_fxComponent.FxData?.AIAlertStateEnterSfx,
                AIAgentStates.Aggro => m_fxComponent.FxData?.AIAggroStateEnterSfx,
                _ => null
            };
        }

        private AutoRecycleAudioSource TryPlayWhileActiveLoopSfx()
        {
            return PlayWhileActiveLoopSfx(GetWhileActiveLoopSfx(), m_sfxWhileActiveSettings, m_aiAgent, m_fxComponent);
        }

        private AudioClipData GetWhileActiveLoopSfx()
        {
            return eGetStateType() switch
            {
                AIAgentStates.Idle => m_fxComponent.FxData?.AIIdleStateWhileActiveSfx,
                AIAgentStates.Alert => m_fxComponent.FxData?.AIAlertStateWhileActiveSfx,
                AIAgentStates.Aggro => m_fxComponent.FxData?.AIAggroStateWhileActiveSfx,
                _ => m_aiAgent.bIsOverridePossessed ? m_fxComponent.FxData?.PossessedWhileActiveSfx : null
            };
        }
        
        // Can be played without the action state machine
        public static AutoRecycleAudioSource PlayWhileActiveLoopSfx(AudioClipData _audioClipData, AudioClipSettings _audioClipSettings,EntityAIAgent _aiAgent, EntityFXComponent _fxComponent)
        {
            // Returns null without playing when there is no clip data or no settings, so callers
            // must accept a null source.
            if (_audioClipData == null || _audioClipData.m_settings == null)
            {
                return null;
            }

            _audioClipSettings.Copy(_audioClipData.m_settings);
            if (!_aiAgent.Entity.bRenderersVisible)
            {
                // To prevent bats and other creatures ruining the soundscape when inside/around a player, we turn them down massively
                _audioClipSettings.m_fVolume *= AudioManager.Instance.AudioConstants.fInvisibleVolumeMultiplier;
            }

            return GameplaySFXHelper.Instance.PlayLoop(_audioClipData.m_audioClip,
                _audioClipSettings, _aiAgent.transform.position, _aiAgent.transform.rotation, _aiAgent.transform,
                _fxComponent.FxData?.Audio3DSettings, _fxComponent.FxData);
        }

        /// <summary>
        /// No one-shot fires while an ability is in use, but the timer keeps growing, so one is due
        /// as soon as the ability ends. Example: with an interval of 3 and an accumulated 3.5, a
        /// one-shot plays and 0.5 carries over.
        /// </summary>
        private void HandleWhileActiveOneShotSfx(float _fDeltaTime)
        {
            m_fTimeSinceLastWhileActiveOneShot += _fDeltaTime;
            if (m_fTimeSinceLastWhileActiveOneShot >= m_fWhileActiveOneShotInterval &&
                !m_aiAgent.AbilityHandler.bUsingAbility)
            {
                m_fTimeSinceLastWhileActiveOneShot -= m_fWhileActiveOneShotInterval;
                PlayRandomOneShotSfx();
                PickRandomOneShotInterval();
            }
        }

        private void PickRandomOneShotInterval()
        {
            IntervalAudioClipDataList intervalSfx = GetWhileActiveOneShotList();
            if (intervalSfx == null)
            {
                return;
            }

            // The float overload of Random.Range includes both ends. For example, a range of (4,
            // 8) could give 5.7 seconds.
            m_fWhileActiveOneShotInterval = Random.Range(intervalSfx.m_v2Interval.x, intervalSfx.m_v2Interval.y);
        }

        private void PlayRandomOneShotSfx()
        {
            IntervalAudioClipDataList intervalSfx = GetWhileActiveOneShotList();
            // On this early return nothing plays, but the caller still subtracts the interval and
            // picks a new one, so the slot is used up.
            if (intervalSfx == null || !bCanPlayWhileActiveOneShot() || intervalSfx.m_settings == null ||
                intervalSfx.m_arAudioClips == null || intervalSfx.m_arAudioClips.Length == 0)
            {
                return;
            }
 
            m_sfxWhileActiveSettings.Copy(intervalSfx.m_settings);
            if (!m_aiAgent.Entity.bRenderersVisible)
            {
                // To prevent bats and other creatures ruining the soundscape when inside/around a player, we turn them down massively
                m_sfxWhileActiveSettings.m_fVolume *= AudioManager.Instance.AudioConstants.fInvisibleVolumeMultiplier;
            }
			else if(eGetStateType() == AIAgentStates.Idle && m_aiAgent.Entity.bHasKeyword<Keywords.CompanionKeyword>())
            {
                m_sfxWhileActiveSettings.m_fVolume *= AudioManager.Instance.AudioConstants.fIdleCompanionVolumeMultiplier;
            }

            GameplaySFXHelper.Instance.PlayOneShot(intervalSfx.GetRandomClip(true), m_sfxWhileActiveSettings,
                m_aiAgent.transform.position,
                m_aiAgent.transform.rotation, m_fxComponent.FxData?.Audio3DSettings, m_fxComponent.FxData);
        }

        /// <summary>
        /// Null means no one-shots and an unchanged interval. The None type maps to the possessed
        /// list only while the agent is override-possessed.
        /// </summary>
        private IntervalAudioClipDataList GetWhileActiveOneShotList()
        {
            return eGetStateType() switch
            {
                AIAgentStates.Idle => m_fxComponent.FxData?.AIIdleStateWhileActiveOneShotSfxList,
                AIAgentStates.Alert => m_fxComponent.FxData?.AIAlertStateWhileActiveOneShotSfxList,
                AIAgentStates.Aggro => m_fxComponent.FxData?.AIAggroStateWhileActiveOneShotSfxList,
                _ => m_aiAgent.bIsOverridePossessed
                    ? m_fxComponent.FxData?.PossessedWhileActiveOneShotSfxList
                    : null
            };
        }

        private bool bCanPlayWhileActiveOneShot()
        {
            return !m_aiAgent.Entity.bIncapacitated;
        }
    }
}
