/*
 * Owns every effect group instance active on one entity. It applies groups, checking prevention
 * conditions first, refreshing an existing instance instead of creating a new one, and adding
 * child groups. It ticks the instances on update and fixed update, and ends them. Most removals
 * are deferred: requests go into a queue that LateUpdate drains after OnUpdate has ticked the
 * instances and queued the expired ones. As a result, a group that is reapplied in the frame it
 * was queued for removal survives. A static map shared by all handlers counts the active instances
 * of each effect group asset. The handler also runs delayed applications, applies contact groups
 * on collision, and keeps a timeline of recent removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAffiliations;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.Keywords;
using Rewired;
using Sirenix.OdinInspector;
using UnityEngine;
using static ELLEDEX.Entities.SubComponents.EntityAbilityHandler;

namespace ELLEDEX.Entities.SubComponents
{
	public class EntityEffectHandler : EntitySubComponent, IEntityEffectHandler
	{
		public delegate void EffectGroupTrackingUpdateEvent(EntityEffectGroup _effectGroupSO, int _iAmountActive);
		public delegate void InternalEffectsChangedEvent(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied);
		public delegate void DelayFunctionCall();
		private delegate void KeywordHandlerDelegate(EntityEffectsBase _effectHandler);
		private delegate void EffectGroupDelegate(EntityEffectGroup _effectGroup);

		#region Properties
		#region IEntityEffectHandler
		public List<IEffectBlocker> liEffectBlocker => m_liEffectBlockers;
		#endregion
		#region Local
		public List<EntityEffectGroup> liActiveEffectGroupInstances => m_liActiveEffectGroupInstances;

		public List<EffectGroupRemovalTimelineEntry> liEffectGroupRemovalTimeline => m_liEffectGroupRemovalTimeline;

		/// <summary>
		/// Blockers are checked in list order by bBlocksEffect, and the first one that refuses is
		/// reported.
		/// </summary>
		[WatchAttribute]
		private List<IEffectBlocker> m_liEffectBlockers = new List<IEffectBlocker>();

		/// <summary>
		/// Holds assets, not instances, so bHasEffectGroup(asset) is a constant-time lookup. An
		/// asset stays here while any instance of it remains in m_liActiveEffectGroupInstances.
		/// </summary>
		[WatchAttribute]
		private HashSet<EntityEffectGroup> m_hashActiveEffectGroupSO = new HashSet<EntityEffectGroup>();
		/// <summary>
		/// Several instances can share one asset when bUniqueEffectGroups is off and their owners
		/// differ.
		/// </summary>
		[WatchAttribute]
		private List<EntityEffectGroup> m_liActiveEffectGroupInstances = new List<EntityEffectGroup>();

		/// <summary>
		/// Pending applications with their queue time. OnUpdate processes them; disposal marks them
		/// rather than removing them.
		/// </summary>
		[WatchAttribute]
		private List<DelayedEffectGroupQueueData> m_liDelayedEffectGroups = new List<DelayedEffectGroupQueueData>();
		/// <summary>
		/// For each contact group asset, the Time.time of its last application; used for the
		/// contact cooldown.
		/// </summary>
		private Dictionary<EntityEffectGroup, float> m_dictContactGroupApplicationTimeMap = new Dictionary<EntityEffectGroup, float>();

		/// <summary>
		/// Ordered oldest first: DoRemoveEffectGroup appends, and DequeueExpirationTimeline drops
		/// at most one entry from the front per LateUpdate.
		/// </summary>
		[WatchAttribute]
		private List<EffectGroupRemovalTimelineEntry> m_liEffectGroupRemovalTimeline = new List<EffectGroupRemovalTimelineEntry>();

		/// <summary>
		/// Pairs of instance and removal data waiting for ProcessRemovalQueue. An instance queued
		/// twice is ended once, because DoRemoveEffectGroup skips instances that are no longer
		/// listed.
		/// </summary>
		private List<(EntityEffectGroup, EntityEffectRemovalData)> m_liRemoveEffectGroupQueue = new List<(EntityEffectGroup, EntityEffectRemovalData)>();

		/// <summary>
		/// Shared across every handler: maps each asset to its number of active instances on all
		/// entities. A key is removed when its count reaches 0 instead of being kept at 0.
		/// </summary>
		[WatchAttribute]
		private static Dictionary<EntityEffectGroup, int> s_dictGlobalActiveEffectGroups = new Dictionary<EntityEffectGroup, int>();
		#endregion
		#endregion
		#region Events
		#region IEntityEffectHandler
		public event IEntityEffectHandler.EffectBlockerChangedEvent OnEffectBlockerAdded;
		public event IEntityEffectHandler.EffectBlockerChangedEvent OnEffectBlockerRemoved;
		#endregion
		#region Local
		public event InternalEffectsChangedEvent OnActiveEffectGroupsChanged;

		public static event EffectGroupTrackingUpdateEvent OnGlobalEffectGroupActiveAmountChanged;
		#endregion
		#endregion

		#region Fields
		#region Serialized
		#region IEntityEffectHandler
		[SerializeField]
		private EffectConstants m_effectConstants;
		#endregion
		#endregion
		#endregion

		/// <summary>
		/// Resets only the shared static count and its listeners; each handler's own lists are left
		/// as they are.
		/// </summary>
		internal static void ClearStatics()
		{
			s_dictGlobalActiveEffectGroups.Clear();
			OnGlobalEffectGroupActiveAmountChanged = null;
		}

		internal override void OnBeforeRecycle()
		{
			// Pending removals are drained first, so the instances they name are ended and
			// disposed before the other per-entity lists are cleared.
			ProcessRemovalQueue();

			m_liDelayedEffectGroups.Clear();
			m_liEffectGroupRemovalTimeline.Clear();
			m_dictContactGroupApplicationTimeMap.Clear();
		}

		internal override bool bValidateRecyclingState()
		{
			// Recycling is allowed only with no blockers and an empty removal queue.
			// OnBeforeRecycle empties the queue, but blockers leave only through
			// RemoveEffectBlocker.
			return m_liEffectBlockers.Count == 0 && m_liRemoveEffectGroupQueue.Count == 0;
		}

		#region Initialization
		public override void InitializeSubComponent()
		{
			base.InitializeSubComponent();

			// Collisions reported by the collision handler become contact group applications onto
			// the other entity.
			m_entity.SubComponent<EntityCollisionHandler>().OnEntityCollisionEnter += TryApplyContactEffectGroup;
		}

		public override void OnEntityInitialized()
		{
			for (int i = 0; i < m_entity.DataSheetInstance.liContactEffectGroupData.Count; i++)
			{
				// Dictionary.Add throws on a duplicate key, so the data sheet must not list the
				// same asset twice. A seed of 0 blocks the first contact until Time.time reaches
				// the group's cooldown.
				m_dictContactGroupApplicationTimeMap.Add(m_entity.DataSheetInstance.liContactEffectGroupData[i].EffectGroupData.EffectGroup, 0f);
			}
		}

		public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance,
														     bool _bRevertToOriginal)
		{
			// A data sheet change queues only the innate groups for removal, tagged with the new
			// sheet.
			RemoveInnateEffectGroups(new EntityEffectRemovalData(_newDataSheet));
		}
		#endregion

		#region Entity lifecycle
		public override void OnEntityDefeated(EntityDestroyData _entityDestroyData)
		{
			// Remove transform keyword effect groups
			RemoveEffectGroupsThatAppliesKeywordInstant<TransformKeyword>(new EntityEffectRemovalData(EntityEffectRemovalData.RemovalReason.EntityDestroyed));

			// Entities that destroy themselves skip this and leave full removal to
			// OnBeforeDestroyEntity. Others end every group at once before the on-defeat groups
			// are applied, so the new groups are not swept up in that removal.
			if (!m_entity.DataSheetInstance.bDestroySelf)
			{
				RemoveAllEfectGroupsOnDefeatOrDestroy(_entityDestroyData);

				TryApplyOnDefeatEffectGroups();
			}
		}

		public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
		{
			// First dispose of delayed effect groups so they won't be applied anymore.
			DisposeDelayedEffectGroup();

			RemoveAllEfectGroupsOnDefeatOrDestroy(_entityDestroyData);
		}

		private void OnDestroy()
		{
			OnActiveEffectGroupsChanged = null;
		}
		#endregion

		#region Updates
		internal override void OnUpdate(float _fDeltaTime)
		{
			// Order matters here. Delayed applications fire first, then every instance ticks, and
			// only then are expired instances queued. LateUpdate performs the removals, so an
			// expiring group still gets this frame's tick.
			ProcessDelayedEffectQueue();

			UpdateEffects(_fDeltaTime);

			EnqueueExpiredEffectGroups();
		}

		private void LateUpdate()
		{
			ProcessRemovalQueue();

			DequeueExpirationTimeline();
		}

		private void DequeueExpirationTimeline()
		{
			if (m_liEffectGroupRemovalTimeline.Count == 0)
			{
				return;
			}

			EffectGroupRemovalTimelineEntry timelineEntry = m_liEffectGroupRemovalTimeline[0];
			// Only the front entry is tested, so at most one entry leaves per frame. For example,
			// with a dequeue time of 2 and removals at 10 and 10.5, the first leaves at 12 or
			// later and the second no earlier than the following frame.
			if (Time.time - timelineEntry.fRemovalTime >= GameConstants.GameConstants.Instance.EffectConstants.fEffectGroupDeQueueTime)
			{
				m_liEffectGroupRemovalTimeline.RemoveAt(0);
			}
		}

		public bool bHasEffectGroupInTimeline(EntityEffectGroup _effectGroupSO)
		{
			return m_liEffectGroupRemovalTimeline.Any(e => e.EffectGroupSO == _effectGroupSO);
		}

		public bool bHasEffectGroupInTimelineWithTimeRestriction(EntityEffectGroup _effectGroupSO, float _fMaxTime)
		{
			// Counts only removals within the last _fMaxTime seconds: with a maximum of 0.5 at
			// Time.time 10, a removal at 9.5 or later matches.
			return m_liEffectGroupRemovalTimeline.Any(e => e.EffectGroupSO == _effectGroupSO && Time.time - e.fRemovalTime <= _fMaxTime);
		}

		public bool bHasEffectGroupOfTypeInTimeline(EntityEffectDataEnums.EffectType _eEffectType)
		{
			return m_liEffectGroupRemovalTimeline.Any(e => e.EffectGroupSO.bAppliesEffectType(_eEffectType));
		}

		public bool bHasEffectGroupOfTypeInTimelineWithTimeRestriction(EntityEffectDataEnums.EffectType _eEffectType, float _fMaxTime)
		{
			return m_liEffectGroupRemovalTimeline.Any(e => e.EffectGroupSO.bAppliesEffectType(_eEffectType) && Time.time - e.fRemovalTime <= _fMaxTime);
		}

		public bool bHasSpecificAbilityInTimeline(IAbilityGetter _ability)
		{
			// Entries for groups that had no ability usage data hold a null ability, so they never
			// match a non-null ability.
			return m_liEffectGroupRemovalTimeline.Any(e => e.OriginatedAbility == _ability);
		}

		internal override void OnFixedUpdate(float _fFixedDeltaTime)
		{
			FixedUpdateEffects(_fFixedDeltaTime);
		}
		#endregion

		#region EffectGroups
		#region ContactEffectGroup
		public void AddContactEffectGroup(ContactEffectGroupData _contactEffectGroupData)
		{
			// Edits the runtime data sheet list that TryApplyContactEffectGroup reads on each
			// collision; a duplicate entry is refused.
			if (!m_entity.DataSheetInstance.liContactEffectGroupData.Contains(_contactEffectGroupData))
			{
				m_entity.DataSheetInstance.liContactEffectGroupData.Add(_contactEffectGroupData);
			}
		}

		public void RemoveContactEffectGroup(ContactEffectGroupData _contactEffectGroupData)
		{
			m_entity.DataSheetInstance.liContactEffectGroupData.Remove(_contactEffectGroupData);
		}

		private void TryApplyContactEffectGroup(Entity _entity, Collision _collision)
		{
			// Nothing is applied to an entity whose controller has this entity as a companion.
			if (_entity.EntityController != null && _entity.EntityController.bHasEntityAsCompanion(m_entity))
			{
				return;
			}
			for (int i = 0; i < m_entity.DataSheetInstance.liContactEffectGroupData.Count; i++)
			{
				ContactEffectGroupData contactEffectGroupData = m_entity.DataSheetInstance.liContactEffectGroupData[i];
				EffectGroupData effectGroupData = contactEffectGroupData.EffectGroupData;
				if (effectGroupData.EffectGroup == null)
				{
					continue;
				}
				// A group added after initialization has no entry yet, so TryGetValue yields 0 and
				// it behaves like the seeded groups.
				m_dictContactGroupApplicationTimeMap.TryGetValue(effectGroupData.EffectGroup, out float fLastApplicationTime);
				// Each group has its own cooldown: with a cooldown of 1 and a last application at
				// 4.2, contacts before 5.2 are skipped.
				if (Time.time - fLastApplicationTime < contactEffectGroupData.fContactEffectCooldown)
				{
					continue;
				}

				// The disposition between the two entities' affiliations must be one of the flags
				// in the group's contact preset.
				if (!EntityDispositionHelper.bDispositionPresetHasFlag(contactEffectGroupData.eContactDispositionPreset, EntityManager.Instance.eGetEntityDisposition(m_entity.DataSheetInstance.eAffiliation, _entity.DataSheetInstance.eAffiliation)))
				{
					continue;
				}

				// The timestamp is set before branching, so the cooldown runs from the contact,
				// not from the moment a delayed group lands.
				m_dictContactGroupApplicationTimeMap[effectGroupData.EffectGroup] = Time.time;
				// The group is applied by the other entity's handler, with this entity as both the
				// original owner and the owner.
				EntityEffectHandler effectHandler = _entity.SubComponent<EntityEffectHandler>();

				if (effectGroupData.fApplicationDelay > 0f)
				{
					// This handler is the queue source, so a Continuous group already queued from
					// here with the same data is not queued again.
					effectHandler.QueueDelayedEffectGroup(this,
														  effectGroupData,
														  () =>
														  {
															  effectHandler.TryApplyEffectGroup(effectGroupData.EffectGroup, m_entity, m_entity, _bIsContact: true,
																							    _fDurationOverride: effectGroupData.bOverrideDuration ? effectGroupData.fDurationOverride : 0,
																							    _liChildEffectGroups: effectGroupData.liChildEffectGroups,
																							    _bOverrideDurationType: effectGroupData.bOverrideDurationType,
																							    _eDurationTypeOverride: effectGroupData.eDurationTypeOverride);
														  });
				}
				else
				{
					// An override of 0 is passed when bOverrideDuration is off, and
					// TryApplyEffectGroup reads 0 as "use the asset's base duration".
					effectHandler.TryApplyEffectGroup(effectGroupData.EffectGroup, m_entity, m_entity, _bIsContact: true,
													  _fDurationOverride: effectGroupData.bOverrideDuration ? effectGroupData.fDurationOverride : 0,
													  _liChildEffectGroups: effectGroupData.liChildEffectGroups,
													  _bOverrideDurationType: effectGroupData.bOverrideDurationType,
													  _eDurationTypeOverride: effectGroupData.eDurationTypeOverride);
				}
			}
		}
		#endregion

		#region EffectGroupSO
		private void OnActiveEffectGroupsChangedInternal(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied)
		{
			// The global count is updated before instance listeners run, so they already see the
			// new iGetAffectedEntitiesOfEffectGroup value.
			TrackGlobalEffectGroupChange(_effectGroupSO, _bApplied);

			OnActiveEffectGroupsChanged?.Invoke(_effectGroupSO, _effectGroupInstance, _bApplied);
		}

		private static void TrackGlobalEffectGroupChange(EntityEffectGroup _effectGroupSO, bool _bApplied)
		{
			// A missing key reads as 0. Applying to two entities gives 2; removing one stores 1;
			// removing the last deletes the key.
			s_dictGlobalActiveEffectGroups.TryGetValue(_effectGroupSO, out int iCurrentActiveAmount);

			if (_bApplied)
			{
				iCurrentActiveAmount++;
			}
			else
			{
				iCurrentActiveAmount--;
			}

			if (iCurrentActiveAmount > 0)
			{
				s_dictGlobalActiveEffectGroups[_effectGroupSO] = iCurrentActiveAmount;
			}
			else
			{
				s_dictGlobalActiveEffectGroups.Remove(_effectGroupSO);
			}

			// Listeners receive the new count, which is 0 after the last instance is removed.
			OnGlobalEffectGroupActiveAmountChanged?.Invoke(_effectGroupSO, iCurrentActiveAmount);
		}

		public static int iGetAffectedEntitiesOfEffectGroup(EntityEffectGroup _effectGroupSO)
		{
			if (_effectGroupSO == null) return 0;
			s_dictGlobalActiveEffectGroups.TryGetValue(_effectGroupSO, out int iCurrentActiveAmount);
			return iCurrentActiveAmount;
		}
		#endregion

		#region Application
		private void RemoveAllEfectGroupsOnDefeatOrDestroy(EntityDestroyData _entityDestroyData)
		{
			// Instant removal with no ignored group and without skipping innate groups, so every
			// group, innate ones included, ends at once.
			RemoveAllEffectGroups(new EntityEffectRemovalData(_entityDestroyData), null, true, false);
		}

		private void TryApplyOnDefeatEffectGroups()
		{
			// Skipped while returning to the menu. Delayed entries go into this entity's own
			// queue, which OnBeforeDestroyEntity disposes.
			if (!GameStateManager.bBackToMenuState && m_entity.DataSheetInstance.liOnDefeatEffectGroupData.Count > 0)
			{
				for (int i = 0; i < m_entity.DataSheetInstance.liOnDefeatEffectGroupData.Count; i++)
				{
					EffectGroupData effectGroupData = m_entity.DataSheetInstance.liOnDefeatEffectGroupData[i];
					if (effectGroupData.fApplicationDelay > 0f)
					{
						QueueDelayedEffectGroup(this,
												effectGroupData,
												() =>
												{
													TryApplyEffectGroup(effectGroupData.EffectGroup, m_entity, m_entity,
																		_fDurationOverride: effectGroupData.bOverrideDuration ? effectGroupData.fDurationOverride : 0,
																		_liChildEffectGroups: effectGroupData.liChildEffectGroups,
																		_bOverrideDurationType: effectGroupData.bOverrideDurationType,
																		_eDurationTypeOverride: effectGroupData.eDurationTypeOverride);
												});
					}
					else
					{
						TryApplyEffectGroup(effectGroupData.EffectGroup, m_entity, m_entity, 
											_fDurationOverride: effectGroupData.bOverrideDuration ? effectGroupData.fDurationOverride : 0,
											_liChildEffectGroups: effectGroupData.liChildEffectGroups,
											_bOverrideDurationType: effectGroupData.bOverrideDurationType,
											_eDurationTypeOverride: effectGroupData.eDurationTypeOverride);
					}
				}
			}
		}

		private void UpdateEffects(float _fDeltaTime)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				// Every instance ticks with the continuous tick rate from EffectConstants.
				m_liActiveEffectGroupInstances[i].UpdateGroup(_fDeltaTime, m_effectConstants.fContinuousEffectTickRate);
			}
		}

		private void FixedUpdateEffects(float _fFixedDeltaTime)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				m_liActiveEffectGroupInstances[i].FixedUpdateGroup(_fFixedDeltaTime);
			}
		}
		#endregion

		#region EffectBlocker
		public void AddEffectBlocker(IEffectBlocker _effectBlocker)
		{
			// A duplicate blocker is ignored and raises no event. Likewise, the removed event
			// fires only when a blocker was actually in the list.
			if (!m_liEffectBlockers.Contains(_effectBlocker))
			{
				m_liEffectBlockers.Add(_effectBlocker);

				OnEffectBlockerAdded?.Invoke(_effectBlocker);
			}
		}

		public void RemoveEffectBlocker(IEffectBlocker _effectBlocker)
		{
			if (m_liEffectBlockers.Contains(_effectBlocker))
			{
				m_liEffectBlockers.Remove(_effectBlocker);

				OnEffectBlockerRemoved?.Invoke(_effectBlocker);
			}
		}

		public bool bHandlesEffectType(EntityEffectDataEnums.EffectType _eEffectType)
		{
			// This handler claims every effect type.
			return true;
		}

		public bool bBlocksEffect(EntityEffectDataEnums.EffectType _eEffectType, EntityEffectGroup.EffectGroupSubType _eEffectGroupSubType, out IEffectBlocker o_IBlockedBy)
		{
			for (int i = 0; i < m_liEffectBlockers.Count; i++)
			{
				// A blocker blocks if it refuses either the effect type or the group subtype. The
				// first such blocker is reported through o_IBlockedBy.
				if (!m_liEffectBlockers[i].bCanApplyEffect(_eEffectType) || 
                    !m_liEffectBlockers[i].bCanApplyEffectGroupSubType(_eEffectGroupSubType))
				{
					o_IBlockedBy = m_liEffectBlockers[i];
					return true;
				}
			}

			o_IBlockedBy = null;
			return false;
		}
		#endregion

		#region EffectGroup
		public bool bAllowUpdateTimeSinceApplied(EntityEffectGroup _effectGroup)
		{
			// Time since applied stops counting only for Fire-subtype groups on an entity with
			// FlammableKeyword; every other combination returns true.
			return !_effectGroup.eEffectGroupSubType.HasFlag(EntityEffectGroup.EffectGroupSubType.Fire) || !m_entity.bHasKeyword<FlammableKeyword>();
		}
		#endregion
		#region EffectGroup VFX
		public Transform tGetEffectGroupSfxTarget()
		{
			return m_entity.transform;
		}
		#endregion
		#endregion

		#region Entity Anchors
		public Transform tGetTransform()
		{
			return base.transform;
		}

		public Transform tGetUseAbilityVfxAnchor()
		{
			return m_entity.tUseAbilityVfxAnchor;
		}

		public Transform tGetVisualCenterAnchor()
		{
			return m_entity.tVisualCenterAnchor;
		}
		#endregion

		#region IEntityEffectHandler
		public IEntityEffectHandler.EntityEffectHandlerType eEffectHandlerType => IEntityEffectHandler.EntityEffectHandlerType.Entity;
		#endregion

		#region Utility
		private bool bHasSameEffectGroupWithSameOwner(EntityEffectGroup _effectGroupSO, Entity _entityOwner, out int o_iIndex)
		{
			o_iIndex = -1;
			// A null owner never matches. With non-unique groups, an ownerless application
			// therefore always creates a new instance.
			if (_entityOwner == null)
			{
				return false;
			}
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				EntityEffectGroup effectGroupInstance = m_liActiveEffectGroupInstances[i];
				if (effectGroupInstance.m_effectGroupSO == _effectGroupSO && effectGroupInstance.EntityOwner == _entityOwner)
				{
					o_iIndex = i;
					return true;
				}
			}
			return false;
		}

		public bool bIsAnyEffectOfTypeActive(EntityEffectDataEnums.EffectType _eEffectType, bool _bIgnoreExploitEffects)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				EntityEffectGroup effectGroup = m_liActiveEffectGroupInstances[i];
				// With _bIgnoreExploitEffects set, exploit groups are skipped even if they carry
				// the type.
				if (_bIgnoreExploitEffects && effectGroup.bIsExploit)
				{
					continue;
				}
				if (effectGroup.bIsEffectTypeActive(_eEffectType))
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
				if (m_liActiveEffectGroupInstances[i].eEffectGroupSubType.HasFlag(_effectGroupSubType))
				{
					return true;
				}
			}
			return false;
		}

		public bool bHasEffectOfTypeWithEffectGroupSubType(EntityEffectDataEnums.EffectType _effectType, EntityEffectGroup.EffectGroupSubType _effectGroupSubType)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				if (m_liActiveEffectGroupInstances[i].bAppliesEffectType(_effectType) && m_liActiveEffectGroupInstances[i].eEffectGroupSubType.HasFlag(_effectGroupSubType))
				{
					return true;
				}
			}
			return false;
		}

		public bool bHasEffectGroup(EntityEffectGroup _effectGroupSO)
		{
			// A hash lookup on the asset, unlike the overload below, which scans the instances so
			// it can also return an index.
			return m_hashActiveEffectGroupSO.Contains(_effectGroupSO);
		}

		public bool bHasEffectGroupOfOtherPlayer(EntityEffectGroup _effectGroupSO, int _iPlayerID)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				if (m_liActiveEffectGroupInstances[i].m_effectGroupSO == _effectGroupSO)
				{
					// Only the first instance of the asset decides: it returns true if that
					// instance has an owner with a different player id, whatever later instances
					// hold.
					return m_liActiveEffectGroupInstances[i].EntityOwner != null && !(m_liActiveEffectGroupInstances[i].EntityOwner.iPlayerId == _iPlayerID);
				}
			}
			return false;
		}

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
		#endregion

		#region DelayedEffectGroup
		private void ProcessDelayedEffectQueue()
		{
			// The backward loop keeps unvisited indices valid across RemoveAt. Disposed entries
			// are skipped but stay listed until they are removed or the list is cleared.
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
			{
				// An entry fires once its delay has passed since it was queued: queued at 3 with a
				// delay of 0.5, it fires on the first update at 3.5 or later.
				if (!m_liDelayedEffectGroups[i].m_bDisposed && 
                    Time.time - m_liDelayedEffectGroups[i].m_fApplicationTime >= m_liDelayedEffectGroups[i].m_effectGroupData.fApplicationDelay)
				{
					// The callback runs before RemoveAt. Any entries it queues are appended after
					// index i, so removing at i still removes this entry.
					m_liDelayedEffectGroups[i].m_delayFunctionCall?.Invoke();
					m_liDelayedEffectGroups.RemoveAt(i);
				}
			}
		}
		public void QueueDelayedEffectGroup(object _source, EffectGroupData _effectGroupData, DelayFunctionCall _callback)
		{
			// Only Continuous groups are deduplicated by source and data; other duration types can
			// be queued any number of times.
			if (_effectGroupData.EffectGroup.eDurationType == EntityEffectDataEnums.DurationType.Continuous && bContainsQueuedDelayedEffectGroup(_source, _effectGroupData))
			{
				return;
			}
			DelayedEffectGroupQueueData delayedEffectGroupQueueData = new DelayedEffectGroupQueueData(_source, _effectGroupData, Time.time, _callback);
			m_liDelayedEffectGroups.Add(delayedEffectGroupQueueData);
		}

		private bool bContainsQueuedDelayedEffectGroup(object _source, EffectGroupData _effectGroupData)
		{
			for (int i = 0; i < m_liDelayedEffectGroups.Count; i++)
			{
				if (m_liDelayedEffectGroups[i].m_source == _source && m_liDelayedEffectGroups[i].m_effectGroupData == _effectGroupData)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes every entry from the source, disposed or not, so none of their callbacks can
		/// fire.
		/// </summary>
		public void RemoveAllQueuedDelayedEffectGroupsOfSource(object _source)
		{
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
			{
				if (m_liDelayedEffectGroups[i].m_source == _source)
				{
					m_liDelayedEffectGroups.RemoveAt(i);
				}
			}
		}

		public void RemoveQueuedDelayedEffectGroup(object _source, EffectGroupData _effectGroupData)
		{
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
			{
				if (m_liDelayedEffectGroups[i].m_effectGroupData == _effectGroupData && m_liDelayedEffectGroups[i].m_source == _source)
				{
					m_liDelayedEffectGroups.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Entries are marked disposed rather than removed, so ProcessDelayedEffectQueue skips
		/// their callbacks.
		/// </summary>
		public void DisposeDelayedEffectGroup()
		{
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
			{
				m_liDelayedEffectGroups[i].Dispose();
			}
		}
		#endregion

		#region Apply
		public EntityEffectGroup TryApplyEffectGroup(
			EntityEffectGroup _effectGroupSO, 
			Entity _orginalGroupOwner,
			Entity _groupOwner, 
			AbilityAreaObject _abilityAreaOwner = null,
			bool _bIsInnate = false,
			bool _bIsContact = false,
			float _fDurationOverride = 0f,
			List<EntityEffectGroup> _liChildEffectGroups = null,
			bool _bOverrideDurationType = false,
			EntityEffectDataEnums.DurationType _eDurationTypeOverride = EntityEffectDataEnums.DurationType.Temporary)
		{
			// Prevention is checked before anything else. A prevented group with
			// bInterruptOnPrevention also interrupts the owner's current ability, and null is
			// returned.
			if (bShouldPreventEffectGroupApplication(_effectGroupSO, _groupOwner))
			{
				// Interrupt ability if one was being used.
				if (_effectGroupSO.bInterruptOnPrevention && _groupOwner != null)
				{
					if (_groupOwner.bTryGetSubComponent(out EntityAbilityHandler abilityHandler))
					{
						abilityHandler.IInterruptAbility(FinishUsingAbilityMode.InterruptedTargetLoss);
					}
				}
                
				return null;
			}
            
			// Returns null once the entity is destroyed, or when the group must not affect its
			// owner and this entity is that owner.
			if (bCanApplyEffectGroup(_effectGroupSO, _groupOwner))
			{
				// A group re-applied in the same frame it was queued for removal survives: every
				// pending removal entry for this same effect group asset is dropped from the
				// queue, so ProcessRemovalQueue never sees it and the refresh below keeps
				// the existing instance alive.
				for (int i = m_liRemoveEffectGroupQueue.Count - 1; i >= 0; i--)
				{
					if (m_liRemoveEffectGroupQueue[i].Item1.m_effectGroupSO == _effectGroupSO)
					{
						m_liRemoveEffectGroupQueue.RemoveAt(i);
					}
				}

				EntityEffectGroup effectGroupInstance;
				if (bTryRefreshEffectGroup(_effectGroupSO, _groupOwner, out int iGroupIndex))
				{
					effectGroupInstance = m_liActiveEffectGroupInstances[iGroupIndex];
					// The override is used if it is non-zero and is then scaled by potency: a base
					// duration of 4 with a modifier of 1.5 refreshes to 6. The instance keeps its
					// duration type and its contact flag.
					float fDuration = _fDurationOverride == 0f ? _effectGroupSO.fBaseDuration : _fDurationOverride;
					effectGroupInstance.Refresh(fDuration * fGetDurationPotencyModified(_abilityAreaOwner, m_entity));

					// On a refresh, children get the caller's raw override and no duration type
					// override.
					TryApplyChildEffectGroups(_orginalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, _fDurationOverride, _liChildEffectGroups);
				}
				else
				{
					effectGroupInstance = EntityEffectGroup.InstantiateEffectGroup(_effectGroupSO);
					// A new instance's duration is not scaled by the potency modifier; only the
					// refresh path applies it.
					effectGroupInstance.SetDurationType(_bOverrideDurationType ? _eDurationTypeOverride : _effectGroupSO.eDurationType);
					effectGroupInstance.SetDuration(_fDurationOverride == 0f ? _effectGroupSO.fBaseDuration : _fDurationOverride);
					effectGroupInstance.SetIsContactGroup(_bIsContact);
					// The asset set, the instance list and the handler registration are all
					// updated before ApplyToTarget, so the group already counts as active while
					// its effects apply.
					m_hashActiveEffectGroupSO.Add(_effectGroupSO);
					m_liActiveEffectGroupInstances.Add(effectGroupInstance);
					effectGroupInstance.RegisterEffectHandler(this);
					effectGroupInstance.ApplyToTarget(new EntityEffectGroupApplicationData(_orginalGroupOwner, _groupOwner, m_entity, _abilityAreaOwner, _bIsInnate, _bIsContact, _liChildEffectGroups));

					OnActiveEffectGroupsChangedInternal(_effectGroupSO, effectGroupInstance, true);
                    
					// Children of a new instance take its fBaseDuration as their override, along
					// with the duration type override. They are applied without child lists of
					// their own, so nesting stops after one level.
					TryApplyChildEffectGroups(_orginalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, effectGroupInstance.fBaseDuration, _liChildEffectGroups, _bOverrideDurationType, _eDurationTypeOverride);
				}

				return effectGroupInstance;
			}
			return null;
		}

		private void TryApplyChildEffectGroups(Entity _orginalGroupOwner, Entity _groupOwner, AbilityAreaObject _abilityAreaOwner = null, bool _bIsInnate = false, bool _bIsContact = false,
											   float _fDurationOverride = 0f, List<EntityEffectGroup> _liChildEffectGroups = null,
											   bool _bOverrideDurationType = false, EntityEffectDataEnums.DurationType _eDurationType = EntityEffectDataEnums.DurationType.Temporary)
		{
			if (_liChildEffectGroups == null)
			{
				return;
			}

			for (int i = 0; i < _liChildEffectGroups.Count; i++)
			{
				TryApplyEffectGroup(_liChildEffectGroups[i], _orginalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, _fDurationOverride,
									_bOverrideDurationType: _bOverrideDurationType, _eDurationTypeOverride: _eDurationType);
			}
		}

		private bool bTryRefreshEffectGroup(EntityEffectGroup _effectGroupSO, Entity _entityOwner, out int o_iGroupIndex)
		{
			// With unique groups, any instance of the asset is refreshed whoever owns it;
			// otherwise only an instance with the same owner is.
			if (m_effectConstants.bUniqueEffectGroups)
			{
				return bHasEffectGroup(_effectGroupSO, out o_iGroupIndex);
			}
			else
			{
				return bHasSameEffectGroupWithSameOwner(_effectGroupSO, _entityOwner, out o_iGroupIndex);
			}
		}

		private float fGetDurationPotencyModified(AbilityAreaObject _abilityArea, Entity _entityTarget)
		{
			// Potency compares the ability tier with the target's entity tier only for ordinary
			// abilities; every other case uses the tier 0 against tier 0 entry.
			if (_abilityArea != null && _abilityArea.AbilityUsageData.Ability.bTypeIsOrdinary && _entityTarget != null)
			{
				return GameConstants.GameConstants.Instance.AbilityConstants.GetAbilityPotency(_abilityArea.AbilityUsageData.Ability.iAbilityTier, _entityTarget.DataSheetInstance.iEntityTier).fEffectGroupDurationModifier;
			}
			else
			{
				return GameConstants.GameConstants.Instance.AbilityConstants.GetAbilityPotency(0, 0).fEffectGroupDurationModifier;
			}
		}

		private bool bShouldPreventEffectGroupApplication(EntityEffectGroup _effectGroup, Entity _groupOwner)
		{
			// An exception while evaluating the conditions is logged and counts as no prevention,
			// so application continues.
			try
			{
				if (_effectGroup.PreventApplicationCondition.bHasConditions)
				{
					_effectGroup.PreventApplicationCondition.InitializeConditions(_groupOwner);
					if (_effectGroup.PreventApplicationCondition.bUpdateConditionStates(m_entity, _groupOwner))
					{
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return false;
		}
        
		private bool bCanApplyEffectGroup(EntityEffectGroup _effectGroup, Entity _groupOwner)
		{
			// The net effect: application is allowed unless the entity is destroyed, or unless
			// bDontAffectOwner is set and this entity is the owner.
			return !m_entity.bDestroyed && (!_effectGroup.bDontAffectOwner || _effectGroup.bDontAffectOwner && m_entity != _groupOwner);
		}
		#endregion

		#region Remove
		public void RemoveEffectGroup(EntityEffectGroup _effectGroupSO, EntityEffectRemovalData _removalData)
		{
			// A forward loop works here because RemoveEffectGroupInstance only queues. Every
			// instance of the asset is queued, whoever owns it.
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				if (m_liActiveEffectGroupInstances[i].m_effectGroupSO == _effectGroupSO)
				{
					RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], _removalData);
				}
			}
		}

		public void RemoveEffectGroupInstance(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
		{
			// Children are queued before the parent, and they are removed by asset, which also
			// ends instances of those assets that came from elsewhere.
			TryRemoveChildEffectGroups(_effectGroupInstance, _removalData);
			
			m_liRemoveEffectGroupQueue.Add((_effectGroupInstance, _removalData));
		}

		private void TryRemoveChildEffectGroups(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
		{
			// A disposed instance has already ended, so its children are not removed again through
			// it.
			if (_effectGroupInstance.bDisposed || _effectGroupInstance.liChildEffectGroups == null)
			{
				return;
			}

			for (int i = _effectGroupInstance.liChildEffectGroups.Count - 1; i >= 0; i--)
			{
				RemoveEffectGroup(_effectGroupInstance.liChildEffectGroups[i], _removalData);
			}
		}

		private void ProcessRemovalQueue()
		{
			// The queue drains front first, in request order. Entries added while it drains are
			// handled in the same loop.
			while(m_liRemoveEffectGroupQueue.Count > 0)
			{
				(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData) = m_liRemoveEffectGroupQueue[0];
				m_liRemoveEffectGroupQueue.RemoveAt(0);

				// Removal data flagged as ignored is dropped without ending the instance.
				if(_removalData.m_bIgnoreRemoval)
				{
					continue;
				}
				
				DoRemoveEffectGroup(_effectGroupInstance, _removalData);
			}
		}

		private void DoRemoveEffectGroup(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
		{
			int iGroupIndex = m_liActiveEffectGroupInstances.IndexOf(_effectGroupInstance);
			// An instance that is no longer listed, for example one queued twice, is skipped so it
			// is never ended or disposed twice.
			if (iGroupIndex < 0)
			{
				return;
			}

			var _effectGroupSO = _effectGroupInstance.m_effectGroupSO;

			// Groups without ability usage data record no owner or ability, so only the asset and
			// type lookups can find them in the timeline.
			if (_effectGroupInstance.AbilityUsageData == null)
			{
				m_liEffectGroupRemovalTimeline.Add(new EffectGroupRemovalTimelineEntry(_effectGroupSO, null, null, Time.time));
			}
			else
			{
				m_liEffectGroupRemovalTimeline.Add(new EffectGroupRemovalTimelineEntry(_effectGroupSO, _effectGroupInstance?.EntityOwner, _effectGroupInstance?.AbilityUsageData.IOriginalAbility, Time.time));
			}

			// Taken out of the list before it ends: ending it can defeat the entity, which removes
			// every group still listed.
			m_liActiveEffectGroupInstances.RemoveAt(iGroupIndex);
			// The asset leaves the hash set only when no other instance of it remains, which
			// matters when non-unique groups have several owners.
			if (!bHasEffectGroup(_effectGroupSO, out _))
			{
				m_hashActiveEffectGroupSO.Remove(_effectGroupSO);
			}
			_effectGroupInstance.RemoveFromTarget(_removalData);

			// The change notification and the global count come after RemoveFromTarget and before
			// Dispose.
			OnActiveEffectGroupsChangedInternal(_effectGroupSO, _effectGroupInstance, false);
			_effectGroupInstance.Dispose();
		}

		private void EnqueueExpiredEffectGroups()
		{
			// Expired groups are only queued here; they stay active and listed until LateUpdate
			// drains the queue.
			for (var i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				if (m_liActiveEffectGroupInstances[i].bShouldExpire())
				{
					RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], new EntityEffectRemovalData(Time.time));
				}
			}
		}

		public void RemoveEffectGroupsWithEffectType(EntityEffectDataEnums.EffectType _eEffectType, EntityEffectRemovalData _effectGroupRemovalData)
		{
			RemoveMatchingEffectGroups(group => group.bIsEffectTypeActive(_eEffectType), _effectGroupRemovalData);
		}

		public void RemoveEffectGroupsWithDamageType(Damage.DamageType _eDamageType, EntityEffectRemovalData _effectGroupRemovalData)
		{
			RemoveMatchingEffectGroups(group => group.bActiveDamageEffectsApplyDamageType(_eDamageType), _effectGroupRemovalData);
		}

		public void RemoveEffectGroupsWithKeyword<T>(EntityEffectRemovalData _effectGroupRemovalData) where T: KeywordBase
		{
			RemoveMatchingEffectGroups(group => group.bAppliesKeyword<T>(), _effectGroupRemovalData);
		}

		public void RemoveEffectGroupsWithKeyword(KeywordBase _keyword, EntityEffectRemovalData _effectGroupRemovalData)
		{
			RemoveMatchingEffectGroups(group => group.bAppliesKeyword(_keyword), _effectGroupRemovalData);
		}

		public void RemoveEffectGroupsThatAppliesKeyword<T>(EntityEffectRemovalData _effectGroupRemovalData) where T: KeywordBase
		{
			RemoveMatchingEffectGroups(group => group.bAppliesKeyword<T>(), _effectGroupRemovalData);
		}
		
		public void RemoveEffectGroupsThatAppliesKeywordInstant<T>(EntityEffectRemovalData _effectGroupRemovalData) where T: KeywordBase
		{
			// Unlike the queued variants, matching groups end immediately. OnEntityDefeated uses
			// this so transform groups are gone before its other removals.
			RemoveMatchingEffectGroupsInstant(group => group.bAppliesKeyword<T>(), _effectGroupRemovalData);
		}

		public void RemoveEffectGroupsWithKeywords(List<KeywordBase> _liKeywords, EntityEffectRemovalData _effectGroupRemovalData)
		{
			RemoveMatchingEffectGroups(group => group.bAppliesAnyKeyword(_liKeywords), _effectGroupRemovalData);
		}

		private void RemoveMatchingEffectGroups(Func<EntityEffectGroup, bool> _predicate, EntityEffectRemovalData _effectGroupRemovalData)
		{
			// The backward loops let instant removals shrink the list without skipping entries;
			// queued removals leave the list unchanged.
			for (var i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				if (_predicate(m_liActiveEffectGroupInstances[i]))
				{
					RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], _effectGroupRemovalData);
				}
			}
		}
		
		private void RemoveMatchingEffectGroupsInstant(Func<EntityEffectGroup, bool> _predicate, EntityEffectRemovalData _effectGroupRemovalData)
		{
			for (var i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				if (_predicate(m_liActiveEffectGroupInstances[i]))
				{
					DoRemoveEffectGroup(m_liActiveEffectGroupInstances[i], _effectGroupRemovalData);
				}
			}
		}

		public void RemoveInnateEffectGroups(EntityEffectRemovalData _effectGroupRemovalData)
		{
			for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				if (m_liActiveEffectGroupInstances[i].bIsInnate)
				{
					RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], _effectGroupRemovalData);
				}
			}
		}
		
		public void RemoveAllEffectGroups(EntityEffectRemovalData _effectGroupRemovalData, EntityEffectGroup _ignoreEffectGroup = null, bool _bInstant = false, bool _bSkipInnate = false)
		{
			for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				EntityEffectGroup _effectGroupInstance = m_liActiveEffectGroupInstances[i];
				if (_bSkipInnate && _effectGroupInstance.bIsInnate)
				{
					continue;
				}
				// The comparison is on the instance, not the asset, so other instances of the same
				// asset are still removed.
				if (_ignoreEffectGroup != null && _effectGroupInstance == _ignoreEffectGroup)
				{
					continue;
				}
				// Instant removal does not remove child groups separately, while the queued path
				// also queues the children by asset.
				if (_bInstant)
				{
					DoRemoveEffectGroup(_effectGroupInstance, _effectGroupRemovalData);
				}
				else
				{
					RemoveEffectGroupInstance(_effectGroupInstance, _effectGroupRemovalData);
				}
			}
		}

		internal void RemoveAllEffectGroupsOfOwner(EntityEffectRemovalData _effectGroupRemovalData, Entity _owner)
		{
			for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				EntityEffectGroup _effectGroupInstance = m_liActiveEffectGroupInstances[i];
				// Owners are compared with the != operator, so ownerless instances are removed
				// only when _owner is null.
				if (_effectGroupInstance.EntityOwner != _owner)
				{
					continue;
				}
				RemoveEffectGroupInstance(_effectGroupInstance, _effectGroupRemovalData);
			}
		}
		#endregion
	}
}
