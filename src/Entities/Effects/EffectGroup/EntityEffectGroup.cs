/*
 * Defines a configurable group of effect entries and runs it on a target at run time, with pooled
 * copies of each asset doing the live work. InstantiateEffectGroup hands out a copy,
 * RegisterEffectHandler optionally attaches a handler that can block effect types, and
 * ApplyToTarget computes the duration and creates implementations for OnStart and Continuous
 * entries. UpdateGroup and FixedUpdateGroup then drive the active implementations and a fixed-rate
 * tick, while blocker events pull continuous effects out and later reapply them. RemoveFromTarget
 * ends the effects and applies the OnFinish or OnCancel entries. Dispose clears the runtime state
 * and queues the copy for reuse, so the order matters: instantiate, apply, update, remove,
 * dispose.
 */
using System.Collections.Generic;
using System.Linq;
using LB_ObjectPooling.Unity;
using ELLEDEX.Audio;
using ELLEDEX.Entities.DataConditions;
using UnityEngine;
using WelroRix.Unity.EventManager;
using WelroRix;
using WelroRix.Singletons;
using WelroRix.Unity.OdinInspector;
using WelroRix.Extensions;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.GameConstants;
using ELLEDEX.Keywords;
using Sirenix.OdinInspector;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    /// <summary>
    /// Assets made from this menu act as templates: runtime code works on copies from
    /// InstantiateEffectGroup, so setters such as SetDuration change only the copy, never the
    /// asset.
    /// </summary>
    [CreateAssetMenu(fileName = "EntityEffectGroup_", menuName = "Effects/Group")]
    public class EntityEffectGroup : SerializedScriptableObject
    {
        /// <summary>
        /// Set only on copies made by InstantiateEffectGroup and kept across reuses; it is the pool
        /// key in Dispose and is passed to the SFX helper. NonSerialized keeps Instantiate from
        /// copying it.
        /// </summary>
        [System.NonSerialized]
        public EntityEffectGroup m_effectGroupSO;

        /// <summary>
        /// Each member is a single bit, so a group can combine subtypes; for example Fire | Debuff
        /// is 4 | 64 = 68. The combined value is passed to the handler's bBlocksEffect check.
        /// </summary>
        [System.Flags]
        public enum EffectGroupSubType
        {
            Curse = 1 << 0,
            Ground = 1 << 1,
            Fire = 1 << 2,
            Collision = 1 << 3,
            Environmental = 1 << 4,
            Buff = 1 << 5,
            Debuff = 1 << 6,
            Exploit = 1 << 7,
        }

        [SerializeField] private string m_strName;
        [SerializeField, IconPreviewField] private Sprite m_icon;
        [SerializeField] private EffectGroupSubType m_eEffectGroupSubType;
        [SerializeField] protected EntityEffectDataEnums.DurationType m_eDurationType;
        /// <summary>
        /// Runtime duration: ApplyToTarget sets it from fBaseDuration and the ability potency, and
        /// Refresh may replace it; bShouldExpire compares against it.
        /// </summary>
        private float m_fCalculatedDuration = 0f;
        /// <summary>
        /// Min(0) only limits inspector input; SetDuration can write any value, which takes effect
        /// at the next ApplyToTarget.
        /// </summary>
        [SerializeField, Min(0f)] private float m_fDuration = 0f;
        [SerializeField] private bool m_bDontAffectOwner = false;
        /// <summary>
        /// When true, bTryApplyEffect refuses every entry that is not of type Special.
        /// </summary>
        [SerializeField] private bool m_bApplyWithoutTarget;
        [SerializeField, HideInInspector] private bool m_bShowNoTargetErrorBox;
        [SerializeField] private bool m_bHideInUi;
        [SerializeField] private bool m_bIsExploit;
        /// <summary>
        /// When true, bIsEffectOfTypeAllowed reports every type as allowed, so handler blockers
        /// neither stop application nor ticks for this group.
        /// </summary>
        [SerializeField] private bool m_bIgnoreBlocker;
        [SerializeField] private EntityDataConditionList m_preventApplicationCondition = new EntityDataConditionList();
        [SerializeField] private bool m_bInterruptOnPrevention;

        /// <summary>
        /// Entry definitions; each carries an effect type, timing flags and a factory
        /// (CreateEffectInstance) for the runtime implementation.
        /// </summary>
        [SerializeField] private List<IEntityEffectGroupEntry> m_liEffects = new List<IEntityEffectGroupEntry>();

        public Audio3DSettings m_audio3DSettings;

        public AudioClipData m_sfxOnStart;
        public AudioClipData m_sfxWhileActive;
        public AudioClipData m_sfxOnEnd;

        /// <summary>
        /// Looping source started by TryPlayWhileActiveSfx; Dispose stops it and drops the
        /// reference.
        /// </summary>
        private AutoRecycleAudioSource m_continuousSfxAudioSource;
        /// <summary>
        /// Fetched lazily on the first ApplyToTarget; Dispose does not clear it, so a reused copy
        /// keeps the same pool.
        /// </summary>
        private UnityObjectPool m_audioObjectPool;

        public string strName => m_strName;
        public Sprite Icon => m_icon;
        public EffectGroupSubType eEffectGroupSubType => m_eEffectGroupSubType;
        public EntityEffectDataEnums.DurationType eDurationType => m_eDurationType;
        public float fCalculatedDuration => m_fCalculatedDuration;
        public float fBaseDuration => m_fDuration;
        public bool bDontAffectOwner => m_bDontAffectOwner;
        public bool bApplyWithoutTarget => m_bApplyWithoutTarget;
        public bool bHideInUi => m_bHideInUi;
        public bool bIsExploit => m_bIsExploit;
        public bool bIgnoreBlocker => m_bIgnoreBlocker;
        public EntityDataConditionList PreventApplicationCondition => m_preventApplicationCondition;
        public bool bInterruptOnPrevention => m_bInterruptOnPrevention;
        public List<IEntityEffectGroupEntry> liEffects => m_liEffects;

        /// <summary>
        /// Ability data that may be used by the effect group
        /// Can be null if the group is not used by an ability
        /// </summary>
        public EntityAbilities.AbilityUsageData AbilityUsageData { get; private set; }
        /// <summary>
        /// These read the application data, which Dispose sets to null, so they are valid only
        /// between ApplyToTarget and Dispose.
        /// </summary>
        public Entity EntityOwner => m_applicationData.EntityOwner;
        public Entity EntityTarget => m_applicationData.EntityTarget;

        public bool bIsInnate => m_applicationData.bIsInnate;

        public bool bIsContact { get; private set; }

        public List<EntityEffectGroup> liChildEffectGroups => m_applicationData.liChildEffectGroups;

        /// <summary>
        /// Order matters: ApplyEffectsOfTimings applies an entry with the first timing in the array
        /// that its flags contain. An entry flagged OnStart | Continuous is therefore applied once,
        /// as OnStart. Keeping the arrays static avoids allocating one per call.
        /// </summary>
        private static readonly EntityEffectDataEnums.EffectTiming[] m_arStartContinuousTimings = new[]
        {
            EntityEffectDataEnums.EffectTiming.OnStart,
            EntityEffectDataEnums.EffectTiming.Continuous,
        };
        private static readonly EntityEffectDataEnums.EffectTiming[] m_arOnCancelTiming = new[]
        {
            EntityEffectDataEnums.EffectTiming.OnCancel,
        };

        private static readonly EntityEffectDataEnums.EffectTiming[] m_arOnFinishTiming = new[]
        {
            EntityEffectDataEnums.EffectTiming.OnFinish,
        };

        /// <summary>
        /// Static pool shared by all copies, keyed by the source asset; each queue holds copies
        /// returned by Dispose that are waiting for reuse.
        /// </summary>
        private static Dictionary<EntityEffectGroup, Queue<EntityEffectGroup>> s_dictEffectGroupPool = new Dictionary<EntityEffectGroup, Queue<EntityEffectGroup>>();

        /// <summary>
        /// Set by Dispose and cleared by ResetValues; loops check it after work that may dispose
        /// the group mid-call.
        /// </summary>
        public bool bDisposed { get; private set; }

        /// <summary>
        /// Live implementations, one list per effect type; they are filled only through the
        /// RegisterEffectImplementation overloads and emptied by Dispose.
        /// </summary>
        private List<EntityKeywordEffectImplementation> m_liActiveKeywordEffects = new List<EntityKeywordEffectImplementation>();
        private List<EntityPhysicsEffectImplementation> m_liActivePhysicsEffects = new List<EntityPhysicsEffectImplementation>();
        private List<EntitySpecialEffectImplementation> m_liActiveSpecialEffects = new List<EntitySpecialEffectImplementation>();
        private List<EntityMovementEffectImplementation> m_liActiveMovementEffects = new List<EntityMovementEffectImplementation>();
        private List<EntityHitpointEffectImplementation> m_liActiveHitpointEffects = new List<EntityHitpointEffectImplementation>();
        private List<EntityDamageEffectImplementation> m_liActiveDamageEffects = new List<EntityDamageEffectImplementation>();

        /// <summary>
        /// Holds entry definitions rather than implementations, so a new instance is created when
        /// the entry is retried in OnEffectBlockerRemoved.
        /// </summary>
        private List<IEntityEffectGroupEntry> m_liBlockedContinuousEffects = new List<IEntityEffectGroupEntry>();

        /// <summary>
        /// Count of type lists that ticked in the most recent tick pass, 0 to 6.
        /// </summary>
        private int m_iValidTicks = 0;

        /// <summary>
        /// Returns a queued copy for the asset if one exists, otherwise clones the asset. For
        /// example, the first call for asset A creates its empty queue and a clone; after that
        /// clone is disposed, the next call for A returns it again. A reused copy still holds its
        /// old timers until ApplyToTarget resets them.
        /// </summary>
        public static EntityEffectGroup InstantiateEffectGroup(EntityEffectGroup _effectGroupSO)
        {
            // Set pool to group so scenes can get cleared
            if (!s_dictEffectGroupPool.TryGetValue(_effectGroupSO, out Queue<EntityEffectGroup> pooledObjects))
            {
                pooledObjects = new Queue<EntityEffectGroup>();
                s_dictEffectGroupPool.Add(_effectGroupSO, pooledObjects);
            }

            if (pooledObjects.Count > 0)
            {
                return pooledObjects.Dequeue();
            }
            else
            {
                // Instantiate copies serialized fields, so the copy starts with the asset's
                // configured entries and settings.
                EntityEffectGroup effectGroup = Instantiate(_effectGroupSO);
                effectGroup.m_effectGroupSO = _effectGroupSO;

                return effectGroup;
            }
        }

        public float fTimeSinceApplied => m_fTimeSinceApplied;

        private float m_fTimeSinceApplied;
        private float m_fTimeSinceLastTick;
        private EntityEffectGroupApplicationData m_applicationData;
        /// <summary>
        /// Built once per ApplyToTarget and re-sent on every UpdateGroup, so listeners receive the
        /// same event object each frame.
        /// </summary>
        private EntityEffectGroupUpdatedEvent m_updatedEvent;

        public void SetDurationType(EntityEffectDataEnums.DurationType _eDurationType)
        {
            // Changes how bShouldExpire answers and whether blocked entries are dropped (Instant)
            // or queued in bTryApplyEffect.
            m_eDurationType = _eDurationType;
        }

        public void SetDuration(float _fDuration)
        {
            // Only read when ApplyToTarget computes the calculated duration; a value set afterward
            // does not change the current run.
            m_fDuration = _fDuration;
        }

        public void SetIsContactGroup(bool _bIsContact)
        {
            bIsContact = _bIsContact;
        }

        private IEntityEffectHandler m_IEffectHandler;

        /// <summary>
        /// Call once per use: Dispose is the only place that unsubscribes and clears the handler,
        /// so a reused copy must register again. UpdateGroup calls the handler without a null check
        /// and needs this registration.
        /// </summary>
        internal void RegisterEffectHandler(IEntityEffectHandler _IEffectHandler)
        {
            m_IEffectHandler = _IEffectHandler;
            m_IEffectHandler.OnEffectBlockerAdded += OnEffectBlockerAdded;
            m_IEffectHandler.OnEffectBlockerRemoved += OnEffectBlockerRemoved;
        }

        private void OnEffectBlockerAdded(IEffectBlocker _blocker)
        {
            // Shared by reference across the six calls, so every effect removed for this one
            // blocker gets the same removal data instance.
            EntityEffectRemovalData removalData = null;
            // Mark all effects that are supposed to be prevented to be removed

            BlockerTryRemoveEffectsOfType(EntityEffectDataEnums.EffectType.Damage, m_liActiveDamageEffects, _blocker, ref removalData);
            BlockerTryRemoveEffectsOfType(EntityEffectDataEnums.EffectType.Hitpoint, m_liActiveHitpointEffects, _blocker, ref removalData);
            BlockerTryRemoveEffectsOfType(EntityEffectDataEnums.EffectType.Movement, m_liActiveMovementEffects, _blocker, ref removalData);
            BlockerTryRemoveEffectsOfType(EntityEffectDataEnums.EffectType.Special, m_liActiveSpecialEffects, _blocker, ref removalData);
            BlockerTryRemoveEffectsOfType(EntityEffectDataEnums.EffectType.Physics, m_liActivePhysicsEffects, _blocker, ref removalData);
            BlockerTryRemoveEffectsOfType(EntityEffectDataEnums.EffectType.Keyword, m_liActiveKeywordEffects, _blocker, ref removalData);
        }

        /// <summary>
        /// Only acts when the handler now reports the type as blocked. It removes continuous
        /// implementations only, moves their entries into the blocked list for a later retry, and
        /// leaves instant ones running. If at least one was removed, it notifies the blocker that
        /// the handler reported.
        /// </summary>
        private void BlockerTryRemoveEffectsOfType<TEffectImplementation>(EntityEffectDataEnums.EffectType _eEffectType, 
            List<TEffectImplementation> _liEffects, IEffectBlocker _blocker, ref EntityEffectRemovalData r_removalData) where TEffectImplementation : EntityEffectImplementationBase
        {
            bool bIsBlocked = false;
            if (!bIsEffectOfTypeAllowed(_eEffectType, out IEffectBlocker _IBlockedBy))
            {
                // Do not create new instance if we don't find any matching effect that needs to be removed
                if (r_removalData == null)
                {
                    r_removalData = new EntityEffectRemovalData(_blocker);
                }

                // Loop backwards because we remove items from the list
                for (int i = _liEffects.Count - 1; i >= 0; i--)
                {
                    var effectImplementation = _liEffects[i];
                    // Don't remove the effect if it is part of the blocker
                    if (_blocker.bIsPartOfEffectImplementation(effectImplementation))
                    {
                        continue;
                    }
                    // Readd to check later if blocker is removed again
                    if (effectImplementation.eTiming == EntityEffectDataEnums.EffectTiming.Continuous)
                    {
                        bIsBlocked = true;
                        m_liBlockedContinuousEffects.Add(effectImplementation.IEffectGroupEntry);
                        // The implementation leaves the active list before RemoveFromTarget runs,
                        // so later iterations and updates no longer see it.
                        _liEffects.RemoveAt(i);
                        effectImplementation.RemoveFromTarget(r_removalData);
                    }
                }

                if (bIsBlocked && _IBlockedBy != null)
                {
                    _IBlockedBy.OnPreventedEffect(m_IEffectHandler);
                }
            }
        }

        /// <summary>
        /// Retries every blocked entry against the current blockers, whichever blocker was removed.
        /// If the retry succeeds, the entry is dropped. If it is still blocked, bTryApplyEffect
        /// appends it again, the count grows and the old slot is dropped, so the entry is not
        /// duplicated. For example, with [A, B] and B still blocked at i = 1, the list becomes [A,
        /// B, B], the count 3 is greater than 2, and index 1 is removed, leaving [A, B].
        /// </summary>
        private void OnEffectBlockerRemoved(IEffectBlocker _blocker)
        {
            // Let effects that are continuous reapply themselves if the blocking effect is removed
            for (int i = m_liBlockedContinuousEffects.Count - 1; i >= 0; i--)
            {
                int iBlockedCount = m_liBlockedContinuousEffects.Count;
                if (bTryApplyEffect(m_liBlockedContinuousEffects[i], EntityEffectDataEnums.EffectTiming.Continuous)
                    || m_liBlockedContinuousEffects.Count > iBlockedCount)
                {
                    m_liBlockedContinuousEffects.RemoveAt(i);
                }
            }
        }

        public void ApplyToTarget(EntityEffectGroupApplicationData _applicationData)
        {
            // Resets timers and the disposed flag first, which a pooled copy needs before it runs
            // again.
            ResetValues();
            if (m_audioObjectPool == null)
            {
                GameConstants.GameConstants gc = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance;
                m_audioObjectPool = UnityObjectPooler.GetPool(gc.AbilityAudioConstants.AutoRecycleAudioSourcePrefab);
            }
            m_applicationData = _applicationData;

            // Links this group to the ability's usage data when one exists, so the usage data can
            // track its live groups; Dispose removes the link.
            AbilityUsageData = m_applicationData.AbilityArea?.AbilityUsageData;
            if (AbilityUsageData != null)
            {
                AbilityUsageData.AddDependency(this);
            }

            // For ordinary abilities the base duration is scaled, for example 5 × 1.5 = 7.5; in
            // every other case it stays at 5. When AbilityArea is set, its AbilityUsageData is
            // dereferenced without a null check and must exist.
            m_fCalculatedDuration = fBaseDuration;
            if (_applicationData.AbilityArea != null)
            {
                if (_applicationData.AbilityArea.AbilityUsageData.Ability.bTypeIsOrdinary)
                {
                    m_fCalculatedDuration = fBaseDuration * m_applicationData.AbilityPotency.fEffectGroupDurationModifier;
                }
            }
            m_updatedEvent = new EntityEffectGroupUpdatedEvent(this);

            // The applied event and the start sound fire before any entry is applied, so listeners
            // see the group before its effects exist.
            MonoBehaviourSingleton<UnityEventManager<EntityEffectGroupEvent>>.Instance.TriggerEvent(
                new EntityEffectGroupAppliedEvent(this)
            );

            PlayOneShotAudio(m_sfxOnStart);
            TryPlayWhileActiveSfx();
            
            // Entries are applied per type in this order, Keyword first and Damage last; within a
            // type they follow the list order of m_liEffects.
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Keyword, m_arStartContinuousTimings);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Hitpoint, m_arStartContinuousTimings);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Movement, m_arStartContinuousTimings);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Special, m_arStartContinuousTimings);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Physics, m_arStartContinuousTimings);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Damage, m_arStartContinuousTimings);
        }

        /// <summary>
        /// Only timers and the disposed flag are reset here; the active and blocked lists are
        /// emptied by Dispose.
        /// </summary>
        private void ResetValues()
        {
            bDisposed = false;
            m_fTimeSinceApplied = 0f;
            m_fTimeSinceLastTick = 0f;
        }

        /// <summary>
        /// Apply all effects with main timing
        /// Timing flags: All that are in the list _arTimings
        /// </summary>
        /// <param name="_effectType"></param>
        /// <param name="_arTimings"></param>
        private void ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType _effectType,
            EntityEffectDataEnums.EffectTiming[] _arTimings)
        {
            // Each matching entry is applied at most once per call, using the first timing it has
            // from the array; entries with none of the timings are skipped.
            for (int i = 0; i < m_liEffects.Count; i++)
            {
                if (m_liEffects[i].eEffectType == _effectType)
                {
                    for (int j = 0; j < _arTimings.Length; j++)
                    {
                        if (m_liEffects[i].eTiming.HasFlag(_arTimings[j]))
                        {
                            bTryApplyEffect(m_liEffects[i], _arTimings[j]);
                            if (bDisposed)
                            {
                                // effect group may have been disposed because no more valid targets
                                // if its disposed we need to stop the loop
                                return;
                            }

                            // Stops after the first matching timing so an entry with several
                            // timing flags does not create several instances.
                            break;
                        }
                    }
                }
            }
        }

        private bool bCanPlaySFX()
        {
            // Sound plays when there is no handler or when the handler is an entity handler.
            return m_IEffectHandler == null
                || m_IEffectHandler.eEffectHandlerType == IEntityEffectHandler.EntityEffectHandlerType.Entity;
        }

        /// <summary>
        /// Returns true only when an implementation was created. The checks run in order: the
        /// no-target restriction, then the handler's supported types, then blocking. When blocked,
        /// the blocker is notified each time; an Instant group drops the entry, while any other
        /// group queues continuous entries and drops non-continuous ones.
        /// </summary>
        private bool bTryApplyEffect(IEntityEffectGroupEntry _effect, EntityEffectDataEnums.EffectTiming _eTimingMatch)
        {
            // Return if we want to only apply certain types without a target - for example only apply the special effects
            if (m_bApplyWithoutTarget && _effect.eEffectType != EntityEffectDataEnums.EffectType.Special)
            {
                return false;
            }

            // Try to apply all the timed entries - for example all the ON_START entries of type KEYWORD only
            if (m_IEffectHandler != null && !m_IEffectHandler.bHandlesEffectType(_effect.eEffectType))
            {
                return false;
            }
            
            bool bIsAllowed = bIsEffectOfTypeAllowed(_effect.eEffectType, out IEffectBlocker _IBlockedBy);
            
            // Skip any instant effects that are not allowed, but continue applying continuous effects at a later date
            if (!bIsAllowed)
            {
                _IBlockedBy?.OnPreventedEffect(m_IEffectHandler);

                // Dont do anything if its an instant effect group
                if (m_eDurationType == EntityEffectDataEnums.DurationType.Instant)
                {
                    return false;
                }
            }

            bool bContinuous = _effect.eTiming.HasFlag(EntityEffectDataEnums.EffectTiming.Continuous);

            if (bIsAllowed)
            {
                // The owner is set before OnBeforeApply and ApplyToTarget, so the implementation
                // can reach this group during both calls, for example to register itself.
                EntityEffectImplementationBase entityEffect = _effect.CreateEffectInstance(m_applicationData);
                entityEffect.SetEffectGroupOwner(this);
                entityEffect.OnBeforeApply();
			
                entityEffect.ApplyToTarget(_eTimingMatch);	
            }
            else if (bContinuous)
            {
                // Only create the instance of the continuous effect after the effect handler cleared the effect blocking
                m_liBlockedContinuousEffects.Add(_effect);
            }

            return bIsAllowed;
        }

        private bool bIsEffectOfTypeAllowed(EntityEffectDataEnums.EffectType _eEffect, out IEffectBlocker _IBlockedBy)
        {
            _IBlockedBy = null;
            
            // Without a handler nothing can block, so every type is allowed and _IBlockedBy stays
            // null.
            if (m_IEffectHandler == null || m_bIgnoreBlocker)
            {
                return true;
            }

            return !m_IEffectHandler.bBlocksEffect(_eEffect, m_eEffectGroupSubType, out _IBlockedBy);
        }

        /// <summary>
        /// The overload is picked by the argument's static type; each overload appends to the
        /// matching active list, which UpdateGroup, ticks and removal then walk.
        /// </summary>
        public void RegisterEffectImplementation(
            EntityKeywordEffectImplementation _effectImplementation)
        {
            m_liActiveKeywordEffects.Add(_effectImplementation);
        }

        public void RegisterEffectImplementation(
            EntityPhysicsEffectImplementation _effectImplementation)
        {
            m_liActivePhysicsEffects.Add(_effectImplementation);
        }

        public void RegisterEffectImplementation(
            EntitySpecialEffectImplementation _effectImplementation)
        {
            m_liActiveSpecialEffects.Add(_effectImplementation);
        }

        public void RegisterEffectImplementation(
            EntityMovementEffectImplementation _effectImplementation)
        {
            m_liActiveMovementEffects.Add(_effectImplementation);
        }

        public void RegisterEffectImplementation(
            EntityHitpointEffectImplementation _effectImplementation)
        {
            m_liActiveHitpointEffects.Add(_effectImplementation);
        }
        public void RegisterEffectImplementation(
            EntityDamageEffectImplementation _effectImplementation)
        {
            m_liActiveDamageEffects.Add(_effectImplementation);
        }

        /// <summary>
        /// Order per frame: advance time if the handler allows it, update the implementations, then
        /// tick. The updated event is skipped if any of that disposed the group.
        /// </summary>
        public void UpdateGroup(float _fDeltaTime, float _fTickRate)
        {
            if (m_IEffectHandler.bAllowUpdateTimeSinceApplied(this))
            {
                m_fTimeSinceApplied += _fDeltaTime;
            }

            // Implementations receive m_fTimeSinceApplied, so a handler that pauses the clock also
            // freezes the time they see.
            UpdateEffects(_fDeltaTime);

            HandleTicks(_fDeltaTime, _fTickRate);

            if (bDisposed == false)
            {
                MonoBehaviourSingleton<UnityEventManager<EntityEffectGroupEvent>>.Instance.TriggerEvent(m_updatedEvent);
            }
        }

        /// <summary>
        /// Lists are updated in the same fixed order every frame, Keyword first and Damage last.
        /// </summary>
        private void UpdateEffects(float _fDeltaTime)
        {
            UpdateEffectList(m_liActiveKeywordEffects, _fDeltaTime);
            UpdateEffectList(m_liActivePhysicsEffects, _fDeltaTime);
            UpdateEffectList(m_liActiveSpecialEffects, _fDeltaTime);
            UpdateEffectList(m_liActiveMovementEffects, _fDeltaTime);
            UpdateEffectList(m_liActiveHitpointEffects, _fDeltaTime);
            UpdateEffectList(m_liActiveDamageEffects, _fDeltaTime);
        }

        /// <summary>
        /// Same order as UpdateEffects; no ticking or events happen here.
        /// </summary>
        public void FixedUpdateGroup(float _fFixedDeltaTime)
        {
            FixedUpdateEffectList(m_liActiveKeywordEffects, _fFixedDeltaTime);
            FixedUpdateEffectList(m_liActivePhysicsEffects, _fFixedDeltaTime);
            FixedUpdateEffectList(m_liActiveSpecialEffects, _fFixedDeltaTime);
            FixedUpdateEffectList(m_liActiveMovementEffects, _fFixedDeltaTime);
            FixedUpdateEffectList(m_liActiveHitpointEffects, _fFixedDeltaTime);
            FixedUpdateEffectList(m_liActiveDamageEffects, _fFixedDeltaTime);
        }

        /// <summary>
        /// Disposed implementations are skipped but stay in the list. Instant ones go through the
        /// two-visit removal, and only continuous ones get Update with the group's elapsed time.
        /// </summary>
        private void UpdateEffectList<TEffectImplementation>(List<TEffectImplementation> _liEffectImplementations,
            float _fDeltaTime) where TEffectImplementation : EntityEffectImplementationBase
        {
            for (int i = 0; i < _liEffectImplementations.Count; i++)
            {
                TEffectImplementation effectImplementation = _liEffectImplementations[i];
                if (effectImplementation.bDisposed)
                {
                    continue;
                }

                // Without the decrement, the element that moved into index i would be skipped.
                if (bTryRemoveInstantEffectFromList(_liEffectImplementations, effectImplementation, i))
                {
                    // Removed instant effect - list length is now shorter by 1
                    i--;
                        continue;
                }

                if (effectImplementation.bIsContinuous())
                {
                    effectImplementation.Update(_fDeltaTime, m_fTimeSinceApplied);
                }
            }
        }

        /// <summary>
        /// Shares the instant-removal step with UpdateEffectList, so an instant effect is flagged
        /// and then removed by whichever update path reaches it first.
        /// </summary>
        private void FixedUpdateEffectList<TEffectImplementation>(List<TEffectImplementation> _liEffectImplementations,
            float _fFixedDeltaTime) where TEffectImplementation : EntityEffectImplementationBase
        {
            for (int i = 0; i < _liEffectImplementations.Count; i++)
            {
                TEffectImplementation effectImplementation = _liEffectImplementations[i];
                if (effectImplementation.bDisposed)
                {
                    continue;
                }

                if (bTryRemoveInstantEffectFromList(_liEffectImplementations, effectImplementation, i))
                {
                    // Removed instant effect - list length is now shorter by 1
                    i--;
                    continue;
                }

                if (effectImplementation.bIsContinuous())
                {
                    effectImplementation.FixedUpdate(_fFixedDeltaTime, m_fTimeSinceApplied);
                }
            }
            
        }

        /// <summary>
        /// Remove instant effect after it was ticked
        /// Allow time for the effect to do some checks after being removed
        /// </summary>
        /// <param name="_liEffectImplementations"></param>
        /// <param name="_effectImplementation"></param>
        /// <param name="_iIndex"></param>
        /// <typeparam name="TEffectImplementation"></typeparam>
        private bool bTryRemoveInstantEffectFromList<TEffectImplementation>(
            List<TEffectImplementation> _liEffectImplementations,
            TEffectImplementation _effectImplementation,
            int _iIndex) where TEffectImplementation : EntityEffectImplementationBase
        {
            // Two visits are needed: the first only sets bReadyToDispose, and the second disposes
            // the effect and removes it. For example, an instant effect applied this frame is
            // flagged by the next Update and removed by the following FixedUpdate or Update.
            if (_effectImplementation.bIsContinuous())
            {
                return false;
            }

            if (!_effectImplementation.bReadyToDispose)
            {
                _effectImplementation.bReadyToDispose = true;
                return false;
            }
 
            _effectImplementation.Dispose();
            _liEffectImplementations.RemoveAt(_iIndex);
            return true;
        }

        /// <summary>
        /// Only one tick pass runs per call, and the remainder carries over. With a 0.5 tick rate,
        /// deltas of 0.3 and 0.3 tick on the second call and leave 0.1. A single 1.2 delta ticks
        /// once, leaves 0.7, and the next call ticks again.
        /// </summary>
        private void HandleTicks(float _fDeltaTime, float _fTickRate)
        {
            m_fTimeSinceLastTick += _fDeltaTime;

            if (m_fTimeSinceLastTick >= _fTickRate)
            {
                // Reset before the pass, so the count reflects only this tick.
                m_iValidTicks = 0;
                m_fTimeSinceLastTick -= _fTickRate;

                m_iValidTicks += iTryEffectTicks(m_liActiveKeywordEffects, _fTickRate, EntityEffectDataEnums.EffectType.Keyword);
                m_iValidTicks += iTryEffectTicks(m_liActivePhysicsEffects, _fTickRate, EntityEffectDataEnums.EffectType.Physics);
                m_iValidTicks += iTryEffectTicks(m_liActiveSpecialEffects, _fTickRate, EntityEffectDataEnums.EffectType.Special);
                m_iValidTicks += iTryEffectTicks(m_liActiveMovementEffects, _fTickRate, EntityEffectDataEnums.EffectType.Movement);
                m_iValidTicks += iTryEffectTicks(m_liActiveHitpointEffects, _fTickRate, EntityEffectDataEnums.EffectType.Hitpoint);
                m_iValidTicks += iTryEffectTicks(m_liActiveDamageEffects, _fTickRate, EntityEffectDataEnums.EffectType.Damage);
            }
        }

        /// <summary>
        /// Returns 1 when the list is non-empty and the type is allowed, however many
        /// implementations ticked. A blocked type skips ticking entirely for this pass.
        /// </summary>
        private int iTryEffectTicks<TEffectImplementation>(List<TEffectImplementation> _liEffectImplementations,
            float _fTickRate, EntityEffectDataEnums.EffectType _eEffectType)
            where TEffectImplementation : EntityEffectImplementationBase
        {
            if (_liEffectImplementations.Count == 0)
            {
                return 0;
            }

            if (!bIsEffectOfTypeAllowed(_eEffectType, out IEffectBlocker _IBlockedBy))
            {
                return 0;
            }

            for (int i = 0; i < _liEffectImplementations.Count; i++)
            {
                TEffectImplementation effectImplementation = _liEffectImplementations[i];
                if (!effectImplementation.bDisposed)
                {
                    effectImplementation.EffectTick(_fTickRate);
                }
            }

            return 1;
        }

        // DO NOT USE THIS FROM OUTSIDE OF EFFECT GROUP
        public void Refresh(float _fNewDuration)
        {
            // Extends only when the new duration exceeds the remaining time, then restarts the
            // clock. For example, with a duration of 10 and 7 elapsed, 3 remains: a new duration
            // of 5 sets it to 5 with 0 elapsed, while 2 changes nothing.
            if (_fNewDuration > fCalculatedDuration - m_fTimeSinceApplied)
            {
                m_fCalculatedDuration = _fNewDuration;
                m_fTimeSinceApplied = 0;
            }
        }

        /// <summary>
        /// Only Temporary groups expire on their own. Instant and Persistent groups never report expiry
        /// here, and any other value reports expiry at once.
        /// </summary>
        public bool bShouldExpire()
        {
            // For example, a Temporary group with a calculated duration of 7.5 expires once time
            // since applied reaches 7.5; that time advances only in UpdateGroup and only when the
            // handler allows it.
            switch (m_eDurationType)
            {
                case EntityEffectDataEnums.DurationType.Temporary:
                {
                    return m_fTimeSinceApplied >= fCalculatedDuration;
                }
                case EntityEffectDataEnums.DurationType.Instant:
                case EntityEffectDataEnums.DurationType.Persistent:
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ends the live implementations, then applies OnFinish or OnCancel entries. Because
        /// &amp;&amp; binds tighter than ||, the end counts as successful when the reason is
        /// Expired, or when it is ContinuousAbilityStopped with a mode other than
        /// InterruptedOutOfResource. An out-of-resource stop therefore applies OnCancel entries.
        /// This method does not dispose the group or empty its lists.
        /// </summary>
        public void RemoveFromTarget(EntityEffectRemovalData _removalData)
        {
            // Let subtypes of EntityEffectGroup handle their own registered effects here
            PlayOneShotAudio(m_sfxOnEnd);
            
            // Removal runs Damage first and Keyword last, the reverse of the order used when
            // applying.
            RemoveEffectListFromTarget(m_liActiveDamageEffects, _removalData);
            RemoveEffectListFromTarget(m_liActiveHitpointEffects, _removalData);
            RemoveEffectListFromTarget(m_liActiveMovementEffects, _removalData);
            RemoveEffectListFromTarget(m_liActiveSpecialEffects, _removalData);
            RemoveEffectListFromTarget(m_liActivePhysicsEffects, _removalData);
            RemoveEffectListFromTarget(m_liActiveKeywordEffects, _removalData);
            
            // Dispose is being handled from each instance that was created for this group

            bool bSuccessfulEnd = _removalData.m_eRemovalReason == EntityEffectRemovalData.RemovalReason.Expired
                                  || _removalData.m_eRemovalReason ==
                                  EntityEffectRemovalData.RemovalReason.ContinuousAbilityStopped
                                  && _removalData.m_eFinishedContinuousAbilityMode !=
                                  EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource;

            // Apply effects on finish or cancel
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Keyword, bSuccessfulEnd ? m_arOnFinishTiming : m_arOnCancelTiming);
            // Finish and cancel entries pass through the same gates as start entries, so blocked
            // ones are notified and may be dropped.
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Physics, bSuccessfulEnd ? m_arOnFinishTiming : m_arOnCancelTiming);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Special, bSuccessfulEnd ? m_arOnFinishTiming : m_arOnCancelTiming);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Movement, bSuccessfulEnd ? m_arOnFinishTiming : m_arOnCancelTiming);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Hitpoint, bSuccessfulEnd ? m_arOnFinishTiming : m_arOnCancelTiming);
            ApplyEffectsOfTimings(EntityEffectDataEnums.EffectType.Damage, bSuccessfulEnd ? m_arOnFinishTiming : m_arOnCancelTiming);

            // The removed event fires after the finish or cancel entries are applied.
            MonoBehaviourSingleton<UnityEventManager<EntityEffectGroupEvent>>.Instance.TriggerEvent(
                new EntityEffectGroupRemovedEvent(this)
            );
        }

        private void RemoveEffectListFromTarget<TEffectImplementation>(List<TEffectImplementation> _liEffectImplementations,
            EntityEffectRemovalData _removalData) where TEffectImplementation : EntityEffectImplementationBase
        {
            // Only calls RemoveFromTarget; entries stay in the list until Dispose clears it.
            for (int i = 0; i < _liEffectImplementations.Count; i++)
            {
                _liEffectImplementations[i].RemoveFromTarget(_removalData);
            }
        }

        public void Dispose()
        {
            // Set first so loops still on the call stack stop using the group.
            bDisposed = true;
            if (m_continuousSfxAudioSource != null)
            {
                m_continuousSfxAudioSource.StopPlaying();
                m_continuousSfxAudioSource = null;
            }
            if (AbilityUsageData != null)
            {
                AbilityUsageData.RemoveDependency(this);
                AbilityUsageData = null;
            }
            
            // The lists are emptied here; disposing each implementation is left to the
            // implementation itself.
            m_liActiveKeywordEffects.Clear();
            m_liActivePhysicsEffects.Clear();
            m_liActiveSpecialEffects.Clear();
            m_liActiveMovementEffects.Clear();
            m_liActiveHitpointEffects.Clear();
            m_liActiveDamageEffects.Clear();

            m_liBlockedContinuousEffects.Clear();

            if (m_IEffectHandler != null)
            {
                m_IEffectHandler.OnEffectBlockerAdded -= OnEffectBlockerAdded;
                m_IEffectHandler.OnEffectBlockerRemoved -= OnEffectBlockerRemoved;
                m_IEffectHandler = null;
            }
            // After this, EntityOwner, EntityTarget, bIsInnate and liChildEffectGroups can no
            // longer be read until the next ApplyToTarget.
            m_applicationData.Dispose();
            m_applicationData = null;
            
            // The queue exists because InstantiateEffectGroup created it for the same
            // m_effectGroupSO key; enqueuing here lets the next call for that asset reuse this
            // copy.
            s_dictEffectGroupPool[m_effectGroupSO].Enqueue(this);
        }

        /// <summary>
        /// Checks the configured entries, not live implementations; bIsEffectTypeActive answers the
        /// live question.
        /// </summary>
        public bool bAppliesEffectType(EntityEffectDataEnums.EffectType _eEffectType)
        {
            for (int i = 0; i < m_liEffects.Count; i++)
            {
                if (m_liEffects[i].eEffectType == _eEffectType)
                {
                    return true;
                }
            }
            return m_liEffects.Exists(e => e.eEffectType == _eEffectType);
        }

        /// <summary>
        /// Counts list entries, so instants flagged but not yet removed and disposed
        /// implementations still listed make a type report as active.
        /// </summary>
        public bool bIsEffectTypeActive(EntityEffectDataEnums.EffectType _eEffectType)
        {
            switch (_eEffectType)
            {
                case EntityEffectDataEnums.EffectType.Keyword:
                    return m_liActiveKeywordEffects.Count > 0;
                case EntityEffectDataEnums.EffectType.Damage:
                    return m_liActiveDamageEffects.Count > 0;
                case EntityEffectDataEnums.EffectType.Hitpoint:
                    return m_liActiveHitpointEffects.Count > 0;
                case EntityEffectDataEnums.EffectType.Physics:
                    return m_liActivePhysicsEffects.Count > 0;
                case EntityEffectDataEnums.EffectType.Movement:
                    return m_liActiveMovementEffects.Count > 0;
                case EntityEffectDataEnums.EffectType.Special:
                    return m_liActiveSpecialEffects.Count > 0;
                default:
                    return false;
            }
        }

        public bool bActiveDamageEffectsApplyDamageType(DamageType _eDamageType)
        {
            // Asks each live damage implementation for its current type, which may differ from
            // what the entries configure.
            return m_liActiveDamageEffects.Any(x => x.eGetCurrentDamageType() == _eDamageType);
        }

        public bool bAppliesDamageOfType(DamageType _eDamageType)
        {
            // Only entries of type DamageEffectGroupEntry are considered; other entry types never
            // match.
            for(int i = 0; i < m_liEffects.Count; i++)
            {
                if (m_liEffects[i] is DamageEffectGroupEntry effectEntry
                    && effectEntry.Effect.bAppliesDamageType(_eDamageType))
                {
                    return true;
                }
            }
            return false;
        }

        public bool bAppliesAnyDamage()
        {
            for (int i = 0; i < m_liEffects.Count; i++)
            {
                if (m_liEffects[i] is DamageEffectGroupEntry effectEntry
                    && effectEntry.Effect.bAppliesAnyDamage())
                {
                    return true;
                }
            }

            return false;
        }

        public bool bAppliesKeyword<T>() where T : KeywordBase
        {
            // Checks only live keyword implementations, so this returns false before ApplyToTarget
            // or for keyword entries that were never applied.
            return m_liActiveKeywordEffects.Any(x => x.EffectData.bAppliesKeyword<T>());
        }

        public bool bAppliesKeyword(KeywordBase _keyword)
        {
            return m_liActiveKeywordEffects.Any(x => x.EffectData.bAppliesKeyword(_keyword));
        }

        public bool bAppliesAnyKeyword(List<KeywordBase> _liKeywords)
        {
            // An empty keyword list returns false.
            for (int i = 0; i < _liKeywords.Count; i++)
            {
                if (m_liActiveKeywordEffects.Any(x => x.EffectData.bAppliesKeyword(_liKeywords[i])))
                {
                    return true;
                }
            }
            return false;
        }

        private void PlayOneShotAudio(AudioClipData _audioClipData)
        {
            // Handlers other than entity handlers get no sound, as explained in
            // TryPlayWhileActiveSfx.
            if (!bCanPlaySFX())
            {
                return;
            }
            Transform t = tGetSfxTarget();
            if (t != null)
            {
                // With a target transform, the sound plays at its position and rotation with 3D
                // settings; without one, it plays at the world origin with no 3D settings.
                MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(_audioClipData, t.position, t.rotation, m_audio3DSettings, m_effectGroupSO);
            }
            else
            {
                MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(_audioClipData, Vector3.zero, Quaternion.identity, null, m_effectGroupSO);
            }
        }

        private void TryPlayWhileActiveSfx()
        {
            // Entity creates a separate instance of the group for each target
            // So we can play the sfx without any extra checking or overhead
            // Other handlers may just apply the group to all applicable targets
            // This avoids feedback sounds (e.g. getting hit by each tile of a the same area)
            if (!bCanPlaySFX())
            {
                return;
            }

            // No loop starts without a target transform, so Dispose has no source to stop.
            Transform t = tGetSfxTarget();
            if (t == null)
            {
                return;
            }
            m_continuousSfxAudioSource = MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayLoop(
                m_sfxWhileActive, t.position, t.rotation, t, m_audio3DSettings, m_effectGroupSO);
        }

        private Transform tGetSfxTarget()
        {
            // Without a handler, the sound follows the ability area's transform; this is null when
            // no ability area was given.
            if (m_IEffectHandler == null)
            {
                return m_applicationData.AbilityArea?.transform;
            }
            return m_IEffectHandler.tGetEffectGroupSfxTarget();
        }
    }
}
