/*
 * Progression and damage conditions are defined here, each answering whether something has
 * happened and re-evaluating when a related event fires. The progression conditions read saved or
 * live player state (unlocked stat mods, collected artifacts and entities, artifacts held by
 * either player controller). They subscribe in StartEventListener and unsubscribe in
 * StopEventListener, and each handler calls UpdateEventBasedConditionMetState to push the new
 * result. The damage conditions hook an entity's EntityHealth.OnBeforeTakeDamage and keep
 * short-lived per-hit state that coroutines or OnUpdate clear later. When m_bEventBased is false,
 * InitializeInternal binds them to the check source and DisposeInternal unhooks them.
 */
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.DataConditions;
using ELLEDEX.Database;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.PlayerProgression;
using ELLEDEX.PlayerProgression.Conditions;
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using Sirenix.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.Artifacts;
using ELLEDEX.Entities.PossessionSystem;
using GenericDataConditionComparers = ELLEDEX.DataConditions.GenericDataConditionComparers;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Met when the player's active stat modifications contain the configured stat mod, or when
    /// they don't if the comparer is not Has; re-evaluated whenever that specific stat mod is
    /// unlocked.
    /// </summary>
    public class StatModUnlockedCondition : ProgressionMilestoneDataConditionBase<GenericDataConditionComparers.HasComparer, ScriptableObjectDatabaseEntryReference<EntityStatMod_SO>>
    {
        #region Protected Methods
        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            bool bHasUnlockedStatMod = EntityProgressionInitializer.PlayerStatMods.liActiveStatModifications.Contains(m_eTCompareValue);
            // The comparer flips the lookup: with Has, an unlocked mod gives true; with any other
            // HasComparer value, an unlocked mod gives false and a missing one gives true.
            return bHasUnlockedStatMod == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            // The AddListener call sits inside the callback given to AddInstanceCreatedListener,
            // so it runs when that callback is invoked rather than at this point; inside it,
            // Instance is dereferenced without a null check.
            UnityEventManager<PlayerEntityEvent>.AddInstanceCreatedListener(() =>
            {
                UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerUnlockedStatModEvent>(OnPlayerUnlockedStatMod);
            });
        }
        #endregion
        #region Private Methods
        void OnPlayerUnlockedStatMod(PlayerUnlockedStatModEvent _event)
        {
            // Unlocks of other stat mods cannot change this result, so they are ignored without
            // re-evaluating.
            if (!m_eTCompareValue.Equals(_event.m_statMod))
            {
                return;
            }
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            // The null-conditional lets cleanup run without throwing when the PlayerEntityEvent
            // manager instance no longer exists.
            UnityEventManager<PlayerEntityEvent>.Instance?.RemoveListener<PlayerUnlockedStatModEvent>(OnPlayerUnlockedStatMod);
        }
        #endregion
    }

    /// <summary>
    /// Per-element version of the stat mod check, used by a collection base class that applies
    /// bCheckCollectionElement to each referenced stat mod.
    /// </summary>
    public class StatModCollectionUnlockedCondition : ProgressionCollectionConditionBase<GenericDataConditionComparers.HasComparer, ScriptableObjectDatabaseEntryReference<EntityStatMod_SO>>
    {
        /// <summary>
        /// The state comes from the global PlayerStatMods list, so no entity needs to be set as the
        /// listener target.
        /// </summary>
        protected override bool bNeedsEventListenerTarget => false;

        #region Protected Methods
        protected override bool bCheckCollectionElement(ScriptableObjectDatabaseEntryReference<EntityStatMod_SO> _checkValue)
        {
            // An empty slot in the collection counts as satisfied, so an unset entry never blocks
            // the condition whichever comparer is chosen.
            if (_checkValue == null)
            {
                return true;
            }
            bool bHasUnlockedStatMod = EntityProgressionInitializer.PlayerStatMods.liActiveStatModifications.Contains(_checkValue);
            return bHasUnlockedStatMod == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            UnityEventManager<PlayerEntityEvent>.AddInstanceCreatedListener(() =>
            {
                UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerUnlockedStatModEvent>(OnPlayerUnlockedStatMod);
            });
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Any unlock may affect any element of the collection, so every event triggers a
        /// re-evaluation, with no filtering by stat mod.
        /// </summary>
        void OnPlayerUnlockedStatMod(PlayerUnlockedStatModEvent _event)
        {
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            UnityEventManager<PlayerEntityEvent>.Instance?.RemoveListener<PlayerUnlockedStatModEvent>(OnPlayerUnlockedStatMod);
        }
        #endregion
    }

    public class ArtifactCollectedCondition : ProgressionMilestoneDataConditionBase<GenericDataConditionComparers.HasComparer, GenericDataConditionComparers.VoidComparer>
    {
        /// <summary>
        /// Two alternative artifact targets; when both hold a GUID, only the normal artifact is
        /// checked, and the chain artifact is used otherwise.
        /// </summary>
        [SerializeField]
        private ScriptableObjectDatabaseEntryReference<ArtifactData> m_artifact;
        [SerializeField]
        private ScriptableObjectDatabaseEntryReference<AbilityChainArtifactData> m_chainArtifact;
        /// <summary>
        /// A null reference or one with an empty GUID counts as unset, because the null-conditional
        /// yields null and IsNullOrEmpty accepts it.
        /// </summary>
        bool bUseNormalArtifact => !string.IsNullOrEmpty(m_artifact?.strGUID);
        bool bUseChainArtifact => !string.IsNullOrEmpty(m_chainArtifact?.strGUID);

        #region Protected Methods
        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            // The reference is converted to a string for the save-data lookup. If the normal
            // artifact is unset, the chain artifact is used even when it is unset too.
            bool bHasCollectedArtifact = ProgressionSaveData.bHasCollectedArtifact(bUseNormalArtifact ? (string)m_artifact : (string)m_chainArtifact);
            return bHasCollectedArtifact == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            ProgressionSaveData.OnArtifactCollected += OnArtifactCollected;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// The collected GUID is ignored; every artifact collection re-evaluates, and
        /// bGetConditionMetStateInternal then decides whether the right artifact is involved.
        /// </summary>
        void OnArtifactCollected(string _strGuid)
        {
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            ProgressionSaveData.OnArtifactCollected -= OnArtifactCollected;
        }
        #endregion
    }

    /// <summary>
    /// Met when save data records the configured boss entity as collected, keyed by the sheet
    /// reference's GUID; the comparer inverts the result as in the other Has conditions.
    /// </summary>
    public class BossCollectedCondition : ProgressionMilestoneDataConditionBase<GenericDataConditionComparers.HasComparer, ScriptableObjectDatabaseEntryReference<EntityDataSheet>>
    {
        #region Protected Methods
        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            bool bHasCollectedBoss = ProgressionSaveData.bHasCollectedBossEntity(m_eTCompareValue.strGUID);
            return bHasCollectedBoss == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            ProgressionSaveData.OnBossEntityCollected += OnBossEntityCollected;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Every boss collection re-evaluates regardless of which entity was collected; the GUID
        /// argument is not used.
        /// </summary>
        private void OnBossEntityCollected(string obj)
        {
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            ProgressionSaveData.OnBossEntityCollected -= OnBossEntityCollected;
        }
        #endregion
    }

    /// <summary>
    /// Same pattern as the boss condition, but checks the prop-entity collection in save data.
    /// </summary>
    public class PropCollectedCondition : ProgressionMilestoneDataConditionBase<GenericDataConditionComparers.HasComparer, ScriptableObjectDatabaseEntryReference<EntityDataSheet>>
    {
        #region Protected Methods
        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            bool bHasCollectedProp = ProgressionSaveData.bHasCollectedPropEntity(m_eTCompareValue.strGUID);
            return bHasCollectedProp == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            ProgressionSaveData.OnPropEntityCollected += OnPropEntityCollected;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Any prop collection triggers a re-evaluation; the specific GUID is checked only inside
        /// bGetConditionMetStateInternal.
        /// </summary>
        private void OnPropEntityCollected(string obj)
        {
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            ProgressionSaveData.OnPropEntityCollected -= OnPropEntityCollected;
        }
        #endregion
    }

    /// <summary>
    /// Same pattern again, checked against the companion-entity collection in save data.
    /// </summary>
    public class CreatureCollectedCondition : ProgressionMilestoneDataConditionBase<GenericDataConditionComparers.HasComparer, ScriptableObjectDatabaseEntryReference<EntityDataSheet>>
    {
        #region Protected Methods
        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            bool bHasCollectedCompanion = ProgressionSaveData.bHasCollectedCompanionEntity(m_eTCompareValue.strGUID);
            return bHasCollectedCompanion == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            ProgressionSaveData.OnCompanionEntityCollected += OnCompanionEntityCollected;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Re-evaluates on every companion collection, ignoring which entity it was.
        /// </summary>
        private void OnCompanionEntityCollected(string obj)
        {
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            ProgressionSaveData.OnCompanionEntityCollected -= OnCompanionEntityCollected;
        }
        #endregion
    }

    /// <summary>
    /// Met when either of the two player controllers currently holds the configured artifact, as
    /// reported by its PlayerArtifactData. Because this is live state rather than save data, it
    /// re-evaluates on PlayerArtifactsChangedEvent.
    /// </summary>
    public class HasArtifactCondition : ProgressionMilestoneDataConditionBase<GenericDataConditionComparers.HasComparer, GenericDataConditionComparers.VoidComparer>
    {
        /// <summary>
        /// The field is typed as an interface, which Unity's own serializer cannot store, so Odin's
        /// serializer is used to keep it in data.
        /// </summary>
        [OdinSerialize]
        private IAbilityArtifact m_artifact;

        #region Protected Methods
        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            bool bHasArtifact = false;

            // Player controller 0 is checked first; a null controller (that slot not present) is
            // skipped instead of throwing.
            PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0);
            if (playerController != null && playerController.PlayerArtifactData.bHasArtifact(m_artifact))
            {
                bHasArtifact = true;
            }

            // Player controller 1 is queried only when the first did not have the artifact.
            // Example: player 0 lacks it and player 1 has it, so bHasArtifact is true, and with
            // the Has comparer the condition is met.
            if (!bHasArtifact)
            {
                playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(1);
                if (playerController != null && playerController.PlayerArtifactData.bHasArtifact(m_artifact))
                {
                    bHasArtifact = true;
                }
            }

            return bHasArtifact == (m_eTComparer == GenericDataConditionComparers.HasComparer.Has);
        }
        protected override void StartEventListener()
        {
            // Unlike the stat mod conditions, this listener is added immediately through the
            // singleton, with no deferral until the instance exists.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.AddListener<PlayerArtifactsChangedEvent>(OnPlayerArtifactsChanged);
        }
        #endregion
        #region Private Methods
        private void OnPlayerArtifactsChanged(PlayerArtifactsChangedEvent _event)
        {
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            // The null-conditional keeps cleanup from throwing if the event manager singleton is
            // already gone.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance?.RemoveListener<PlayerArtifactsChangedEvent>(OnPlayerArtifactsChanged);
        }
        #endregion
    }

    /// <summary>
    /// Met when the most recent hit on the entity dealt more than m_eTCompareValue damage. The
    /// value lasts only until the end of that frame, so the condition reports a single-frame spike
    /// rather than accumulated damage.
    /// </summary>
    public class TakeDamageCondition : EntityDataConditionBase<GenericDataConditionComparers.VoidComparer, float>
    {
        /// <summary>
        /// All selects total damage across health types; any other value reads only that type's
        /// damage from the event.
        /// </summary>
        [SerializeField]
        private EntityHealth.HealthType m_eHealthType = EntityHealth.HealthType.All;
        [SerializeField]
        private bool m_bOnlyPlayerEntities;

        /// <summary>
        /// Holds the damage of the latest qualifying hit, not a running total, and is reset to zero
        /// by coroResetDamageTaken.
        /// </summary>
        private float m_fDamageTaken;

        #region Protected Methods
        /// <summary>
        /// When the condition is not event-based, it attaches to the entity it is initialized with
        /// and subscribes itself right away.
        /// </summary>
        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }
        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
           // These damage conditions show no scrolling error text, so an empty default message is
           // returned.
           return new();
        }
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_bOnlyPlayerEntities)
            {
                // Example: compare value 10 and a hit of 15 yields true only if the target is a
                // player entity; with m_bOnlyPlayerEntities false, any target yields true. Equal
                // damage (10) does not pass, because the comparison is strict.
                return _checkTarget.bIsPlayerEntity && m_fDamageTaken > m_eTCompareValue;
            }
            return m_fDamageTaken > m_eTCompareValue;
        }
        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage += OnBeforeTakeDamage;
        }
        #endregion
        #region Private Methods
        private void OnBeforeTakeDamage(EntityTakeDamageEvent _takeDamageEvent)
        {
            // The new hit overwrites the previous value, so two hits in one frame are not added
            // together; only the last one counts.
            m_fDamageTaken = fGetDamage(_takeDamageEvent);
            // A hit that deals no damage to the selected health type stores zero and returns
            // without re-evaluating or scheduling a reset.
            if (m_fDamageTaken == 0)
            {
                return;
            }
            UpdateEventBasedConditionMetState();
            
            // If there is no eventlistener target, we can assume that the owner was disposed because it dies as a result of the damage
            if (m_eventListenerTarget == null)
            {
                return;
            }
            // The coroutine runs on the entity, so the reset happens only while that entity is
            // alive and enabled.
            m_eventListenerTarget.StartCoroutine(coroResetDamageTaken());
        }
        /// <summary>
        /// Chooses between summing every health type and reading a single one, depending on
        /// m_eHealthType.
        /// </summary>
        private float fGetDamage(EntityTakeDamageEvent _takeDamageEvent)
        {
            if (m_eHealthType == EntityHealth.HealthType.All)
            {
                return _takeDamageEvent.fGetTotalDamageToAllHealthTypes();
            }
            return _takeDamageEvent.fGetDamageToHealthType(m_eHealthType);
        }
        private IEnumerator coroResetDamageTaken()
        {
            // Waiting for the end of the frame keeps the damage value readable by everything else
            // that evaluates during the same frame.
            yield return new WaitForEndOfFrame();
            m_fDamageTaken = 0;
            // Re-evaluating after the reset turns the condition back off once the hit's frame is
            // over.
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            // The target can be null when the owning entity was destroyed by the damage, so
            // unsubscribing is skipped in that case.
            if (m_eventListenerTarget != null)
            {
                m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage -= OnBeforeTakeDamage;
                m_eventListenerTarget.StopCoroutine(coroResetDamageTaken());
            }
        }
        protected override void DisposeInternal()
        {
            // Only self-initialized conditions unsubscribe here, mirroring InitializeInternal,
            // which only subscribes them when m_bEventBased is false.
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
        #endregion
    }

    /// <summary>
    /// Met while the entity is being hit by the configured damage type, filtered by health type.
    /// The flag is set by the damage event and cleared a frame later, either by OnUpdate's two-step
    /// reset or, for event-based use, by a coroutine.
    /// </summary>
    public class TakeDamageOfTypeCondition : EntityDataConditionBase<GenericDataConditionComparers.VoidComparer, SubComponents.Damage.DamageType>
    {
        [SerializeField]
        private EntityHealth.HealthType m_eHealthType;

        /// <summary>
        /// Set on a matching hit and read directly as the condition result.
        /// </summary>
        private bool m_bTakingDamageOfType;
        /// <summary>
        /// Arms OnUpdate to clear m_bTakingDamageOfType on its next call, giving the flag one full
        /// update of visibility.
        /// </summary>
        private bool m_bDisableNextFrame;
        /// <summary>
        /// Handle to the pending one-frame reset, kept so that a newer hit can cancel it before
        /// scheduling its own.
        /// </summary>
        private Coroutine m_coroDisableEventBasedBool;

        #region Protected Methods
        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new();
        }
        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                if (m_eventListenerTarget == null)
                {
                    // A null target is only logged here; execution still continues into
                    // StartEventListener.
                    Debug.Log("Eventlistener Target is null in an event based condition");
                }
                StartEventListener();
            }
        }
        /// <summary>
        /// Two-step clearing: the first update after a hit only arms m_bDisableNextFrame, and the
        /// next update clears both flags. Example: a hit before update N leaves the flag true
        /// through update N, and update N+1 turns it off.
        /// </summary>
        public override void OnUpdate(float _fDeltaTime, Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_bDisableNextFrame)
            {
                m_bTakingDamageOfType = false;
                m_bDisableNextFrame = false;
                return;
            }
            if (m_bTakingDamageOfType)
            {
                m_bDisableNextFrame = true;
            }
        }
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            return m_bTakingDamageOfType;
        }
        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage += OnBeforeTakeDamage;
        }
        #endregion
        #region Private Methods
        private void OnBeforeTakeDamage(EntityTakeDamageEvent _takeDamageEvent)
        {
            // Damage type must equal the configured one exactly; other types are ignored.
            if (m_eTCompareValue != _takeDamageEvent.m_eDamageType)
            {
                return;
            }
            if (!bHasHealthTypeFlags(_takeDamageEvent))
            {
                return;
            }
            m_bTakingDamageOfType = true;
            UpdateEventBasedConditionMetState();

            // If there is no eventlistener target, we can assume that the owner was disposed because it dies as a result of the damage
            if (m_eventListenerTarget == null)
            {
                return;
            }
            // For event-based use, each hit restarts the one-frame reset, so the flag clears one
            // frame after the latest matching hit rather than an earlier one.
            if (m_bEventBased)
            {
                if (m_coroDisableEventBasedBool != null)
                {
                    m_eventListenerTarget.StopCoroutine(m_coroDisableEventBasedBool);
                }
                m_coroDisableEventBasedBool = m_eventListenerTarget.StartCoroutine(coroDisableEventBasedBool());
            }
        }
        /// <summary>
        /// The All flag accepts any hit, even one with zero damage. The Health or Shield flags
        /// require positive damage to that type. Example: Shield only, with a hit dealing 5 health
        /// and 0 shield damage, gives false.
        /// </summary>
        private bool bHasHealthTypeFlags(EntityTakeDamageEvent _takeDamageEvent)
        {
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.All))
            {
                return true;
            }
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.Health) && _takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Health) > 0)
            {
                return true;
            }
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.Shield) && _takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Shield) > 0)
            {
                return true;
            }
            return false;
        }
        IEnumerator coroDisableEventBasedBool()
        {
            // Yielding null resumes on the next frame, after which the flag is cleared and the
            // change is pushed.
            yield return null;
            m_bTakingDamageOfType = false;
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            if (m_eventListenerTarget != null)
            {
                // Unhooks the damage event only while the entity still exists; a destroyed entity
                // has no EntityHealth left to unhook.
                m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage -= OnBeforeTakeDamage;
                m_eventListenerTarget.StopCoroutine(coroDisableEventBasedBool());
            }
        }
        protected override void DisposeInternal()
        {
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
        #endregion
    }

    /// <summary>
    /// Met when the damage taken within the last m_fTimeInSeconds seconds reaches m_fDamageAmount.
    /// Hits are queued with timestamps, and a per-frame coroutine removes expired ones from the
    /// running sum. Example: amount 20 and window 2, with hits of 8 at t=0 and 15 at t=1.5, give a
    /// sum of 23, so the condition is met; at t=2.0 the first hit expires, the sum drops to 15, and
    /// it is no longer met.
    /// </summary>
    public class TakeDamageAmountWithinTimeCondition : EntityDataConditionBase<GenericDataConditionComparers.VoidComparer, GenericDataConditionComparers.VoidComparer>
    {
        [SerializeField, Min(0)]
        private float m_fDamageAmount;
        [SerializeField, Min(0)]
        private float m_fTimeInSeconds;
        [SerializeField]
        private EntityHealth.HealthType m_eHealthType;

        /// <summary>
        /// Each entry is the damage and its Time.time. Entries are added in time order, so the
        /// oldest one is always at the front.
        /// </summary>
        private Queue<(float, float)> m_queueDamage;
        /// <summary>
        /// Running total of the damage in the queue, kept in step with every enqueue and dequeue so
        /// it never has to be re-summed.
        /// </summary>
        private float m_fDamageSum;
        private Coroutine m_coroUpdateDamageSum;

        #region Protected Methods
        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }
        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new();
        }
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // Inclusive threshold: a sum exactly equal to m_fDamageAmount counts as met.
            return m_fDamageSum >= m_fDamageAmount;
        }
        protected override void StartEventListener()
        {
            // Starting the listener again begins with an empty queue, so earlier hits no longer
            // count. The sum is reset with it.
            m_queueDamage = new Queue<(float, float)>();
            m_fDamageSum = 0;
            m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage += OnBeforeTakeDamage;
            m_coroUpdateDamageSum = m_eventListenerTarget.StartCoroutine(coroUpdateDamageSum());
        }
        #endregion
        #region Private Methods
        private void OnBeforeTakeDamage(EntityTakeDamageEvent _takeDamageEvent)
        {
            if (!bHasHealthTypeFlags(_takeDamageEvent))
            {
                return;
            }
            // The queued amount is read for m_eHealthType directly, after the flag filter has
            // accepted the hit.
            float fDamage = _takeDamageEvent.fGetDamageToHealthType(m_eHealthType);
            m_queueDamage.Enqueue((fDamage, Time.time));
            m_fDamageSum += fDamage;
            UpdateEventBasedConditionMetState();
        }
        private bool bHasHealthTypeFlags(EntityTakeDamageEvent _takeDamageEvent)
        {
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.All))
            {
                return true;
            }
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.Health) && _takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Health) > 0)
            {
                return true;
            }
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.Shield) && _takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Shield) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs every frame for as long as the listener is active, removing expired entries from
        /// the front of the queue.
        /// </summary>
        IEnumerator coroUpdateDamageSum()
        {
            while (true)
            {
                float fCurrentTime = Time.time;
                if (m_queueDamage.Count > 0)
                {
                    bool bOutdated;
                    bool bChanged = false;
                    do
                    {
                        var (fDamage, fTimestamp) = m_queueDamage.Peek();
                        // An entry expires once its age reaches the window length; with a window
                        // of 0, every entry is dropped on the next pass.
                        bOutdated = fCurrentTime - fTimestamp >= m_fTimeInSeconds;

                        if (bOutdated)
                        {
                            m_fDamageSum -= fDamage;
                            m_queueDamage.Dequeue();
                            bChanged = true;
                        }
                    } while (bOutdated && m_queueDamage.Count > 0);
                    // Re-evaluates only when something was removed, avoiding a state push every
                    // frame.
                    if (bChanged)
                    {
                        UpdateEventBasedConditionMetState();
                    }
                }
                yield return null;
            }
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            if (m_eventListenerTarget != null)
            {
                // The coroutine handle is set in StartEventListener; this guard avoids stopping a
                // coroutine that was never started.
                if (m_coroUpdateDamageSum != null)
                {
                    m_eventListenerTarget.StopCoroutine(m_coroUpdateDamageSum);
                }
                m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage -= OnBeforeTakeDamage;
            }
        }
        protected override void DisposeInternal()
        {
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
        #endregion
    }

    /// <summary>
    /// Met when the entity has not taken qualifying damage in the last m_eTCompareValue seconds.
    /// Each hit sets m_bHasTakenDamage and restarts a timer coroutine, which clears the flag once
    /// the timer runs past the compare value.
    /// </summary>
    public class TakeNoDamageWithinTimeCondition : EntityDataConditionBase<GenericDataConditionComparers.VoidComparer, float>
    {
        [SerializeField]
        private EntityHealth.HealthType m_eHealthType;

        /// <summary>
        /// Starts false, so the condition counts as met until the first qualifying hit.
        /// </summary>
        private bool m_bHasTakenDamage;
        /// <summary>
        /// Seconds accumulated since the last qualifying hit; only the coroutine advances it, and
        /// each hit resets it to zero.
        /// </summary>
        private float m_fTimer;
        private Coroutine m_coroUpdateLastDamageTakenTime;

        #region Protected Methods
        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }
        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new();
        }
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            return !m_bHasTakenDamage;
        }
        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage += OnBeforeTakeDamage;
            // The timer coroutine also starts on subscribe, running until the timer passes the
            // compare value and then pushing a cleared state.
            m_coroUpdateLastDamageTakenTime = m_eventListenerTarget.StartCoroutine(coroUpdateLastDamageTakenTime());
        }
        #endregion
        #region Cleanup
        protected override void StopEventListener()
        {
            if (m_eventListenerTarget != null)
            {
                m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage -= OnBeforeTakeDamage;
                if (m_coroUpdateLastDamageTakenTime != null)
                {
                    // Stops the running timer so that it cannot clear the flag after the listener
                    // has been removed.
                    m_eventListenerTarget.StopCoroutine(m_coroUpdateLastDamageTakenTime);
                }
            }
        }
        #endregion
        #region Private Methods
        private void OnBeforeTakeDamage(EntityTakeDamageEvent _takeDamageEvent)
        {
            if (!bHasHealthTypeFlags(_takeDamageEvent))
            {
                return;
            }
            // A hit resets the timer and replaces any running coroutine, so the quiet period is
            // always measured from the latest qualifying hit.
            m_fTimer = 0;
            m_bHasTakenDamage = true;
            if (m_coroUpdateLastDamageTakenTime != null)
            {
                m_eventListenerTarget.StopCoroutine(m_coroUpdateLastDamageTakenTime);
            }
            m_coroUpdateLastDamageTakenTime = m_eventListenerTarget.StartCoroutine(coroUpdateLastDamageTakenTime());
            UpdateEventBasedConditionMetState();
        }
        private bool bHasHealthTypeFlags(EntityTakeDamageEvent _takeDamageEvent)
        {
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.All))
            {
                return true;
            }
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.Health) && _takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Health) > 0)
            {
                return true;
            }
            if (m_eHealthType.bHasFlag(EntityHealth.HealthType.Shield) && _takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Shield) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds Time.deltaTime per iteration and waits that long in real time, looping while the
        /// timer is at or below the compare value. Example: compare value 3 at 0.1 s frames takes
        /// about 31 iterations before the timer exceeds 3.
        /// </summary>
        IEnumerator coroUpdateLastDamageTakenTime()
        {
            do
            {
                m_fTimer += Time.deltaTime;
                yield return new WaitForSecondsRealtime(Time.deltaTime);
            } while (m_fTimer <= m_eTCompareValue);
            // Reached only after a full quiet period; the flag clears and the condition becomes
            // met again.
            m_bHasTakenDamage = false;
            UpdateEventBasedConditionMetState();
        }
        #endregion
        #region Cleanup
        protected override void DisposeInternal()
        {
            // Matches InitializeInternal: only conditions that subscribed themselves remove their
            // own listener and timer.
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
        #endregion
    }
}
