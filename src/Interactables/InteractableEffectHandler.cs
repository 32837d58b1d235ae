/*
 * Lets an interactable receive the effect groups, collisions and physics calls that entities do,
 * and turns condition changes into interactions. TryApplyEffectGroup either refreshes a matching
 * active group or creates, registers and applies a new one. It also records the group owner that a
 * later condition-driven StartInteraction hands to the interactable. Each frame the owner calls
 * OnUpdate to run due delayed callbacks, tick groups and queue expired ones, OnFixedUpdate for
 * fixed ticks, and OnLateUpdate to carry out queued removals, so groups leave the active list only
 * through m_removeEffectGroupQueue. InitializeEffectHandler has to run before conditions fire or
 * the getters that read m_interactable are used.
 */
namespace ELLEDEX.Interactables
{
    using ELLEDEX.DataConditions;
    using Entities;
    using Entities.Effects;
    using Entities.Effects.EffectGroup;
    using GameConstants;
    using WelroRix.Singletons;
    using ELLEDEX.Audio;
    using static EntityCollisionManager;
    using ELLEDEX.Interactables.DataConditions;
    using ELLEDEX.Encounter.DataConditions;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Entities.SubComponents;
    using WelroRix.Unity.OdinInspector;
    using AbilityEffects;
    using static Entities.SubComponents.Damage;
    using AbilityArea;

    public class InteractableEffectHandler : MonoBehaviour, IEntityEffectHandler, IPhysicsEffectReceiver, ICollisionReceiver
    {
        [SerializeField]
        private InteractableDataConditionList m_interactionConditions;
        /// <summary>
        /// When false, the deactivation list is neither initialized nor disposed, and only
        /// m_interactionConditions can start interactions.
        /// </summary>
        [SerializeField, Tooltip("If true, m_interactionConditions will only be used when the interactable is inactivate." +
            " m_deactivationInteractionConditions will only be used when the interactable is active.")]
        private bool m_bUseDeactivationInteractionConditions;
        [SerializeField]
        private InteractableDataConditionList m_deactivationInteractionConditions;

        [DebugWatch]
        private Interactable m_interactable;
        /// <summary>
        /// Reused for every expiry; EnqueueExpiredEffectGroups stamps its expired time with the
        /// current Time.time before each use.
        /// </summary>
        private EntityEffectRemovalData m_effectGroupExpireRemovalData;

        [DebugWatch]
        private List<EntityEffectGroup> m_liActiveEffectGroupInstances = new List<EntityEffectGroup>();
        /// <summary>
        /// Removals wait here until OnLateUpdate or OnDestroy, so groups are not taken out of
        /// m_liActiveEffectGroupInstances in the middle of the update loops.
        /// </summary>
        private Queue<(EntityEffectGroup, EntityEffectRemovalData)> m_removeEffectGroupQueue = new Queue<(EntityEffectGroup, EntityEffectRemovalData)>();
        [Watch]
        private List<DelayedEffectGroupQueueData> m_liDelayedEffectGroups = new List<DelayedEffectGroupQueueData>();

        public event IEntityEffectHandler.EffectBlockerChangedEvent OnEffectBlockerAdded;
        public event IEntityEffectHandler.EffectBlockerChangedEvent OnEffectBlockerRemoved;

        #region EffectData
        public Transform tPhysicsTargetTransform { get => transform; }
        public Transform tCollisionHandler { get => transform; }
        public Transform tGetUseAbilityVfxAnchor() => transform;
        public Transform tGetVisualCenterAnchor() => transform;
        public IEntityEffectHandler.EntityEffectHandlerType eEffectHandlerType => IEntityEffectHandler.EntityEffectHandlerType.Interactable;

        public AudioClipData SfxSelfOnCollision => null;

        public int iLayer => gameObject.layer;

        public float fTimeScale => 1;

        /// <summary>
        /// Raised from OnDestroy with this handler, before its effect groups are removed.
        /// </summary>
        public static event Action<InteractableEffectHandler> s_onInteractableEffectHandlerDisabled;
        /// <summary>
        /// Raised with the effect group asset, not the instance, and only when a new instance is
        /// created; refreshes and removals don't raise it.
        /// </summary>
        internal event Action<EntityEffectGroup> m_onActiveEffectGroupsChangedEvent;
        #endregion

        public Transform tGetEffectGroupSfxTarget() => m_interactable.transform;

        public Transform tGetTransform() => m_interactable.transform;

        /// <summary>
        /// Stamps the shared expiry data with the current time, keeps the interactable, and
        /// subscribes the condition lists to their change callbacks. The deactivation list is wired
        /// only when m_bUseDeactivationInteractionConditions is set, matching DisposeEffectHandler.
        /// </summary>
        internal void InitializeEffectHandler (Interactable _interactable)
        {
            m_effectGroupExpireRemovalData = new EntityEffectRemovalData(Time.time);
            m_interactable = _interactable;
            m_interactionConditions.bInitializeConditionsEventBased(m_interactable, OnInteractableConditionsChanged);
            if(m_bUseDeactivationInteractionConditions)
            {
                m_deactivationInteractionConditions.bInitializeConditionsEventBased(m_interactable, OnDeactivationInteractableConditionsChanged);
            }
        }

        internal void DisposeEffectHandler()
        {
            m_interactionConditions.Dispose();
            if(m_bUseDeactivationInteractionConditions)
            {
                m_deactivationInteractionConditions.Dispose();
            }
        }

        private void OnInteractableConditionsChanged(GenericDataConditionList<IEncounterDataCondition, Interactable> _conditionList, bool _bConditionsMet)
        {
            // In split mode, an interactable that is already active ignores this list and leaves
            // it to the deactivation list. Otherwise only a change to met starts an interaction; a
            // change to unmet does nothing.
            if (m_bUseDeactivationInteractionConditions && m_interactable.bInteractableActive)
            {
                return;
            }
            
            if (_bConditionsMet)
            {
                StartInteraction();
            }
        }

        private void OnDeactivationInteractableConditionsChanged(GenericDataConditionList<IEncounterDataCondition, Interactable> _conditionList, bool _bConditionsMet)
        {
            // Acts only when the conditions become met while the interactable is active.
            if(_bConditionsMet && m_interactable.bInteractableActive)
            {
                StartInteraction();
            }
        }

        private void StartInteraction()
        {
            // activeSelf checks only the object's own flag, so an object under an inactive parent
            // still passes.
            if(!m_interactable.gameObject.activeSelf)
            {
                return;
            }

            // Passes the group owner from the most recent TryApplyEffectGroup call, which is null
            // if no group has been applied yet.
            m_interactable.StartInteraction(m_lastEffectGroupOwner);

            if (m_interactable.bSingleInteraction)
            {
                //dispose will only be called when the first interaction is made. We don't want to dispose still in the case of an interactable that can be interacted with for a second time, such as an unlockable door.
                DisposeEffectHandler();
            }
        }

        void OnDestroy()
        {
            // The removal queue is drained here at once rather than left for OnLateUpdate, so
            // every group is taken off its target during destruction.
            s_onInteractableEffectHandlerDisabled?.Invoke(this);
            RemoveAllEffectGroups(new EntityEffectRemovalData(Time.time));
            ProcessRemovalQueue();
        }

        internal void OnUpdate(float _fDeltaTime)
        {
            // The order matters. Due delayed callbacks run first, then all groups tick, then
            // expired groups are queued. Queued groups stay in the active list until OnLateUpdate
            // removes them.
            ProcessDelayedEffectQueue();
            UpdateEffects(_fDeltaTime);
            EnqueueExpiredEffectGroups();
        }

        private void ProcessDelayedEffectQueue()
        {
            // Walks backwards so RemoveAt doesn't shift entries not yet visited. Timing uses
            // Time.time, not the passed delta: an entry queued at 10.0 with a 0.5 delay fires on
            // the first update at or after 10.5. An entry added by a callback goes to the end and
            // is first checked on the next call.
            for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
            {
                if (Time.time - m_liDelayedEffectGroups[i].m_fApplicationTime >= m_liDelayedEffectGroups[i].m_effectGroupData.fApplicationDelay)
                {
                    m_liDelayedEffectGroups[i].m_delayFunctionCall?.Invoke();

                    m_liDelayedEffectGroups.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Continuous groups are queued at most once per source and data pair, compared with ==.
        /// Other duration types can be queued again while one is still waiting.
        /// </summary>
        public void QueueDelayedEffectGroup(object _source, EffectGroupData _effectGroupData, EntityEffectHandler.DelayFunctionCall _callback)
        {
            if (_effectGroupData.EffectGroup.eDurationType == EntityEffectDataEnums.DurationType.Continuous &&
                bContainsQueuedDelayedEffectGroup(_source, _effectGroupData))
            {
                return;
            }

            DelayedEffectGroupQueueData delayedEffectGroupQueueData =
                new DelayedEffectGroupQueueData
                (
                    _source,
                    _effectGroupData,
                    Time.time,
                    _callback
                );
            m_liDelayedEffectGroups.Add(delayedEffectGroupQueueData);
        }

        private bool bContainsQueuedDelayedEffectGroup(object _source, EffectGroupData _effectGroupData)
        {
            for (int i = 0; i < m_liDelayedEffectGroups.Count; i++)
            {
                if (m_liDelayedEffectGroups[i].m_source == _source &&
                    m_liDelayedEffectGroups[i].m_effectGroupData == _effectGroupData)
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdateEffects(float _fDeltaTime)
        {
            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                // Every group ticks with the frame delta and the shared continuous tick rate from
                // GameConstants.
                m_liActiveEffectGroupInstances[i].UpdateGroup(_fDeltaTime, MonoBehaviourSingleton<GameConstants>.Instance.EffectConstants.fContinuousEffectTickRate);
            }
        }

        private void EnqueueExpiredEffectGroups()
        {
            // A group still expired on another OnUpdate before OnLateUpdate is queued again.
            // DoRemoveEffectGroup then finds it already gone and skips the duplicate.
            for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
            {
                if (m_liActiveEffectGroupInstances[i].bShouldExpire())
                {
                    m_effectGroupExpireRemovalData.m_fExpiredTime = Time.time;

                    RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], m_effectGroupExpireRemovalData);
                }
            }
        }

        internal void OnFixedUpdate()
        {
            FixedUpdateEffects(Time.fixedDeltaTime);
        }

        private void FixedUpdateEffects(float _fFixedDeltaTime)
        {
            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                m_liActiveEffectGroupInstances[i].FixedUpdateGroup(_fFixedDeltaTime);
            }
        }

        internal void OnLateUpdate()
        {
            ProcessRemovalQueue();
        }

        /// <summary>
        /// The loop re-checks the count, so entries added while draining are handled in the same
        /// call.
        /// </summary>
        private void ProcessRemovalQueue()
        {
            while (m_removeEffectGroupQueue.Count > 0)
            {
                var (effectGroup, data) = m_removeEffectGroupQueue.Dequeue();

                DoRemoveEffectGroup(effectGroup, data);
            }
        }

        public bool bAllowUpdateTimeSinceApplied(EntityEffectGroup _effectGroup) { return true; }

        /// <summary>
        /// Only queues the removal; the group stays in the active list until the queue is
        /// processed.
        /// </summary>
        public void RemoveEffectGroupInstance(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
        {
            m_removeEffectGroupQueue.Enqueue((_effectGroupInstance, _removalData));
        }

        private Entity m_lastEffectGroupOwner;

        /// <summary>
        /// A matching active group is refreshed instead of duplicated, and bTryRefreshEffectGroup
        /// decides what matches. A duration override of 0 means no override, so both paths then use
        /// the asset's fBaseDuration: override 0 with base 5 gives 5, while override 3 gives 3.
        /// Child groups are applied only when a new instance is created, never on a refresh.
        /// </summary>
        public EntityEffectGroup TryApplyEffectGroup(EntityEffectGroup _effectGroupSO, Entity _originalGroupOwner, Entity _groupOwner, AbilityAreaObject _abilityAreaOwner = null, bool _bIsInnate = false, bool _bIsContact = false, float _fDurationOverride = 0, List<EntityEffectGroup> _liChildEffectGroups = null, bool _bOverrideDurationType = false, EntityEffectDataEnums.DurationType _eDurationType = EntityEffectDataEnums.DurationType.Temporary)
        {
            m_lastEffectGroupOwner = _groupOwner;
            
            EntityEffectGroup entityEffectGroup;
            if (bTryRefreshEffectGroup(_effectGroupSO, _groupOwner, out int iGroupIndex))
            {
                entityEffectGroup = m_liActiveEffectGroupInstances[iGroupIndex];
                entityEffectGroup.Refresh(_fDurationOverride == 0 ? _effectGroupSO.fBaseDuration : _fDurationOverride);
            }
            else
            {
                entityEffectGroup = EntityEffectGroup.InstantiateEffectGroup(_effectGroupSO);
                if (_fDurationOverride != 0)
                {
                    entityEffectGroup.SetDuration(_fDurationOverride);
                }
                // The duration type comes from the arguments only when _bOverrideDurationType is
                // set; otherwise it comes from the asset.
                entityEffectGroup.SetDurationType(_bOverrideDurationType ? _eDurationType : _effectGroupSO.eDurationType);
                entityEffectGroup.SetDuration(_fDurationOverride == 0 ? _effectGroupSO.fBaseDuration : _fDurationOverride);
                entityEffectGroup.SetIsContactGroup(_bIsContact);
                m_liActiveEffectGroupInstances.Add(entityEffectGroup);
                // The group is added to the list and registered before ApplyToTarget, so this
                // handler already tracks it when it is applied.
                entityEffectGroup.RegisterEffectHandler(this);
                entityEffectGroup.ApplyToTarget(new EntityEffectGroupApplicationData(_originalGroupOwner, _groupOwner, this, this, _abilityAreaOwner, _bIsInnate, _bIsContact, _liChildEffectGroups));
                m_onActiveEffectGroupsChangedEvent?.Invoke(_effectGroupSO);
                // Children get the new group's fBaseDuration as their override, and a value of 0
                // lets each child fall back to its own base duration. The duration-type override
                // isn't forwarded, so children use the types from their own assets.
                TryApplyChildEffectGroups(_effectGroupSO, _originalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, entityEffectGroup.fBaseDuration, _liChildEffectGroups);
            }
            
            return entityEffectGroup;
        }
        
        private void TryApplyChildEffectGroups(EntityEffectGroup _effectGroupSO, Entity _orginalGroupOwner, Entity _groupOwner, AbilityAreaObject _abilityAreaOwner = null,
            bool _bIsInnate = false, bool _bIsContact = false, float _fDurationOverride = 0,
            List<EntityEffectGroup> _liChildEffectGroups = null, bool _bOverrideDurationType = false, EntityEffectDataEnums.DurationType _eDurationType = EntityEffectDataEnums.DurationType.Temporary)
        {
            // With no list there is nothing to apply. Each child goes through TryApplyEffectGroup
            // with the same owners and flags, so it may refresh an existing group instead of
            // creating one.
            if (_liChildEffectGroups == null)
            {
                return;
            }
            
            for (int i = 0; i < _liChildEffectGroups.Count; i++)
            {
                //Dont pass in the child effect groups, as that creates an endless loop.
                TryApplyEffectGroup(_liChildEffectGroups[i], _orginalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact,
                    _fDurationOverride: _fDurationOverride, null, _bOverrideDurationType, _eDurationType);
            }
        }
        
        /// <summary>
        /// With bUniqueEffectGroups set in GameConstants, any active instance of the same asset
        /// matches regardless of owner; otherwise the asset and the owner must both match.
        /// </summary>
        private bool bTryRefreshEffectGroup(EntityEffectGroup _effectGroupSO, Entity _entityOwner, out int o_iGroupIndex)
        {
            if (MonoBehaviourSingleton<GameConstants>.Instance.EffectConstants.bUniqueEffectGroups)
            {
                return bHasEffectGroup(_effectGroupSO, out o_iGroupIndex);
            }
            else
            {
                return bHasSameEffectGroupWithSameOwner(_effectGroupSO, _entityOwner, out o_iGroupIndex);
            }
        }

        private bool bHasSameEffectGroupWithSameOwner(EntityEffectGroup _effectGroupSO, Entity _entityOwner, out int o_iIndex)
        {
            o_iIndex = -1;
            // A null owner never matches, so in the non-unique mode a group without an owner
            // always creates a new instance.
            if (_entityOwner == null)
            {
                return false;
            }
            
            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                if (m_liActiveEffectGroupInstances[i].m_effectGroupSO == _effectGroupSO &&
                    m_liActiveEffectGroupInstances[i].EntityOwner == _entityOwner)
                {
                    o_iIndex = i;
                    return true;
                }
            }
            return false;
        }

        private void DoRemoveEffectGroup(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
        {
            // An instance no longer in the list, such as one queued twice, is skipped so it is not
            // removed from its target or disposed again.
            int iIndex = m_liActiveEffectGroupInstances.IndexOf(_effectGroupInstance);
            if (iIndex < 0)
            {
                return;
            }

            // It is removed from its target before leaving the list, and disposed last.
            _effectGroupInstance.RemoveFromTarget(_removalData);
            m_liActiveEffectGroupInstances.RemoveAt(iIndex);
            _effectGroupInstance.Dispose();
        }
        
        /// <summary>
        /// A null ignore group removes every instance. Removal is only queued here, so the list
        /// doesn't change during this loop.
        /// </summary>
        private void RemoveAllEffectGroups(EntityEffectRemovalData _effectGroupRemovalData, EntityEffectGroup _ignoreEffectGroup = null)
        {
            for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
            {
                if(_ignoreEffectGroup == null || m_liActiveEffectGroupInstances[i] != _ignoreEffectGroup)
                {
                    RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], _effectGroupRemovalData);
                }
            }
        }

        /// <summary>
        /// Movement, hitpoint and special effects are declined; every other effect type is
        /// accepted.
        /// </summary>
        public bool bHandlesEffectType(EntityEffectDataEnums.EffectType _eEffectType)
        {
            return _eEffectType != EntityEffectDataEnums.EffectType.Movement &&
                _eEffectType != EntityEffectDataEnums.EffectType.Hitpoint &&
                _eEffectType != EntityEffectDataEnums.EffectType.Special;
        }

        /// <summary>
        /// Interactables never block effects, so the blocker output is always null.
        /// </summary>
        public bool bBlocksEffect(EntityEffectDataEnums.EffectType _eEffectType, EntityEffectGroup.EffectGroupSubType _eEffectGroupSubType, out IEffectBlocker _IBlockedBy)
        {
            _IBlockedBy = null;
            return false;
        }

        /// <summary>
        /// Physics forces and torque have no effect on an interactable.
        /// </summary>
        public void ApplyRbMovementForce(Vector3 _v3LocalForce, ForceMode _eForceMode)
        { }

        public void AddRbTorque(Vector3 _v3Torque, ForceMode _eForceMode) { }

        public bool ResolveCollision(EntityCollisionManager.EntityCollisionData _collisionData)
        {
            // Applies the generic non-entity collision group from the collision settings, using
            // receiver A's entity as both original and group owner. That entity also becomes the
            // owner passed on at the next condition-driven interaction. The collision is always
            // reported as resolved.
            EntityCollisionHandler collisionHandler = _collisionData.m_receiverA as EntityCollisionHandler;
            TryApplyEffectGroup(_collisionData.m_settings.GenericNonEntityCollisionEffectGroupData.EffectGroup,
                collisionHandler.Entity, collisionHandler.Entity);

            return true;
        }

        #region Query
        /// <summary>
        /// Gives the index of the first instance of the asset, or false with -1 when none is
        /// active.
        /// </summary>
        public bool bHasEffectGroup(EntityEffectGroup _effectGroupSO, out int o_iIndex)
        {
            o_iIndex = -1;

            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                if (m_liActiveEffectGroupInstances[i].m_effectGroupSO == _effectGroupSO)
                {
                    o_iIndex = i;
                    return true;
                }
            }

            return false;
        }

        public bool bAppliesDamageType(DamageType _eDamageType)
        {
            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                if (m_liActiveEffectGroupInstances[i].bAppliesDamageOfType(_eDamageType))
                {
                    return true;
                }
            }
            return false;
        }

        public bool bHasEffectGroupWithSubType(EntityEffectGroup.EffectGroupSubType _effectGroupSubType)
        {
            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                // HasFlag is true when the group's subtype contains every bit of the argument, so
                // an argument with no bits set matches any group.
                if (m_liActiveEffectGroupInstances[i].eEffectGroupSubType.HasFlag(_effectGroupSubType))
                {
                    return true;
                }
            }

            return false;
        }

        public bool bIsAnyEffectOfTypeActive(EntityEffectDataEnums.EffectType _eEffectType, bool _bIgnoreExploitEffects)
        {
            for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
            {
                EntityEffectGroup _entityEffectGroup = m_liActiveEffectGroupInstances[i];
                // With _bIgnoreExploitEffects set, groups flagged bIsExploit are skipped;
                // otherwise every group is checked.
                if (!_bIgnoreExploitEffects || !_entityEffectGroup.bIsExploit)
                {
                    if (_entityEffectGroup.bIsEffectTypeActive(_eEffectType))
                    {
                        return true;
                    }
                }               
            }
            return false;
        }
        #endregion
    }

}
