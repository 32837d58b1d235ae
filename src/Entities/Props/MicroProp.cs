/*
 * A physics-only prop that hosts effect groups and passes force, torque and kinematic changes to
 * its Rigidbody. While enabled it is registered with MicroPropManager, which calls OnUpdate,
 * OnFixedUpdate and OnLateUpdate. Each frame, delayed groups whose delay has passed run their
 * callbacks, active groups update, and expired groups are queued. The queue is drained in the late
 * pass, so removals never change the active list while the update loops walk it. In dungeon state
 * the prop also registers as scene dependant: it is disabled on registration and enabled again
 * when its dependant scene loads.
 */
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.SceneManagement;
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Singletons;
using WelroRix.Unity.OdinInspector;

namespace ELLEDEX.Entities.Props
{
	/// <summary>
	/// The Rigidbody is required, but m_rigidbody is a serialized field rather than fetched in
	/// code, so it must be assigned for the IPhysicsEffectReceiver methods at the end of the class
	/// to work.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	[SelectionBase]
	public class MicroProp : MonoBehaviour,
							IEntityEffectHandler,
							IPhysicsEffectReceiver,
							ISceneDependantBehaviour
	{
		[SerializeField] private Rigidbody m_rigidbody = null;

		/// <summary>
		/// Live effect group instances in the order they were added. Indices returned by
		/// bHasEffectGroup and bHasSameEffectGroupWithSameOwner point into this list and are only
		/// valid until the next removal.
		/// </summary>
		[DebugWatch]
		private List<EntityEffectGroup>		m_liActiveEffectGroupInstances	= new List<EntityEffectGroup>();
		/// <summary>
		/// Pending removals paired with their removal data, drained by ProcessRemovalQueue. The
		/// same instance may be queued more than once; DoRemoveEffectGroup ignores entries whose
		/// instance has already left the active list.
		/// </summary>
		private Queue<(EntityEffectGroup,
						EntityEffectRemovalData)>	m_removeEffectGroupQueue = new Queue<(EntityEffectGroup, EntityEffectRemovalData)>();

		/// <summary>
		/// Groups waiting for their application delay. Each entry keeps its source, its data, the
		/// time it was queued and the callback that applies it.
		/// </summary>
		[Watch]
		private	List<DelayedEffectGroupQueueData>	m_liDelayedEffectGroups = new List<DelayedEffectGroupQueueData>();


		/// <summary>
		/// One removal-data object reused for every expiry. EnqueueExpiredEffectGroups overwrites
		/// its expired time, so all expiries queued in the same frame share one object and one
		/// timestamp.
		/// </summary>
		private EntityEffectRemovalData	m_effectGroupExpireRemovalData;

		public Transform	tPhysicsTargetTransform =>	transform;

		public Transform	tGetUseAbilityVfxAnchor() =>	transform;

		public Transform	tGetVisualCenterAnchor() =>	transform;
		
		#region ISceneDependantBehaviour Implementation
		
		private void Awake()
		{
			m_effectGroupExpireRemovalData = new EntityEffectRemovalData(Time.time);
			// Registration only happens in dungeon state (see TryRegisterSceneDepedantBehaviour);
			// in any other state the prop stays active and gets no scene callbacks.
			TryRegisterSceneDepedantBehaviour();
		}

		#region IEntityEffectHandler Implementation

		public IEntityEffectHandler.EntityEffectHandlerType	eEffectHandlerType	=>	IEntityEffectHandler.EntityEffectHandlerType.Microprop;
		
		public event IEntityEffectHandler.EffectBlockerChangedEvent	OnEffectBlockerAdded;
		public event IEntityEffectHandler.EffectBlockerChangedEvent	OnEffectBlockerRemoved;

		#endregion
		
		#region ISceneDependantBehaviour Implementation

		private void TryRegisterSceneDepedantBehaviour()
		{
			if (GameStateManager.eGameState == GameStateManager.GameState.Dungeon)
				ISceneDependantBehaviour.s_registerSceneDependantObjectEvent?.Invoke(this);
		}

		/// <summary>
		/// Registering immediately runs the unload path, so a registered prop starts disabled until
		/// OnDependantSceneLoaded turns it on.
		/// </summary>
		public void	OnSceneDependantBehaviourRegistered()
		{
			OnDependantSceneUnloaded();
		}

		public void	OnDependantSceneLoaded()
		{
			// Uses Unity's overloaded null check, which is true once the object has been
			// destroyed, so late scene callbacks do nothing.
			if (gameObject == null)
				return;
			
			gameObject.SetActive(true);
		}

		public void	OnDependantSceneUnloaded()
		{
			if (gameObject == null)
				return;
			
			// Groups are only queued here. Disabling the object unregisters it from
			// MicroPropManager, so the queue is drained on the first late update after it is
			// enabled again.
			RemoveAllEffectGroups(new EntityEffectRemovalData(EntityEffectRemovalData.RemovalReason.RemovedByEffect), null);
			gameObject.SetActive(false);
		}
		#endregion

		#region Update and Cleanup

		void OnEnable()
		{
			MicroPropManager.RegisterMicroProp(this);
		}

		void OnDisable()
		{
			MicroPropManager.UnregisterMicroProp(this);
		}

		/// <summary>
		/// Delayed groups are applied first so they update in the same frame. Expiry is checked
		/// after the update, so a group that runs out this frame is queued now and removed in
		/// OnLateUpdate.
		/// </summary>
		internal void OnUpdate(float _fDeltaTime)
		{
			ProcessDelayedEffectQueue();
			UpdateEffects(_fDeltaTime);
			EnqueueExpiredEffectGroups();
		}

		internal void OnFixedUpdate()
		{
			FixedUpdateEffects(Time.fixedDeltaTime);
		}

		internal void OnLateUpdate()
		{
			ProcessRemovalQueue();
		}

		/// <summary>
		/// A destroyed prop gets no further late updates from the manager, so every group is queued
		/// and the queue is drained right away instead of waiting for OnLateUpdate.
		/// </summary>
		void OnDestroy()
		{
			if (GameStateManager.eGameState == GameStateManager.GameState.Dungeon)
				ISceneDependantBehaviour.s_unregisterSceneDependantObjectEvent?.Invoke(this);
			RemoveAllEffectGroups(new EntityEffectRemovalData(Time.time), null);
			ProcessRemovalQueue();
		}

		#endregion

		#endregion

		#region Effect Groups

		private void	ProcessDelayedEffectQueue()
		{		
			// Walks backwards so RemoveAt does not skip the next entry. Example: an entry queued
			// at time 10.0 with a 0.5 delay fires on the first frame where Time.time is at least
			// 10.5. Its callback runs before it is removed.
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
			{
				if (Time.time - m_liDelayedEffectGroups[i].m_fApplicationTime >= m_liDelayedEffectGroups[i].m_effectGroupData.fApplicationDelay)
				{
					m_liDelayedEffectGroups[i].m_delayFunctionCall?.Invoke();
					m_liDelayedEffectGroups.RemoveAt(i);
				}
			}
		}

		public void QueueDelayedEffectGroup(object _source,
											EffectGroupData _effectGroupData,
											SubComponents.EntityEffectHandler.DelayFunctionCall _callback)
		{ 
			// Continuous groups are deduplicated by source and data; other duration types can be
			// queued many times and each copy fires separately.
			if (_effectGroupData.EffectGroup.eDurationType == EntityEffectDataEnums.DurationType.Continuous && bContainsQueuedDelayedEffectGroup(_source, _effectGroupData))
				return;
			var groupQueueData = new DelayedEffectGroupQueueData(_source, _effectGroupData, Time.time, _callback);
			m_liDelayedEffectGroups.Add(groupQueueData);
		}

		private bool	bContainsQueuedDelayedEffectGroup(object _source, EffectGroupData _effectGroupData)
		{
			// Both fields are compared with ==, matching how the two removal methods below find
			// entries.
			for (int i = 0; i < m_liDelayedEffectGroups.Count; i++)
				if (m_liDelayedEffectGroups[i].m_source == _source && m_liDelayedEffectGroups[i].m_effectGroupData == _effectGroupData)
					return true;
			return false;
		}

		public void	RemoveAllQueuedDelayedEffectGroupsOfSource(object _source)
		{
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
				if (m_liDelayedEffectGroups[i].m_source == _source)
					m_liDelayedEffectGroups.RemoveAt(i);
		}

		public void RemoveQueuedDelayedEffectGroup(object _source, EffectGroupData _effectGroupData)
		{
			for (int i = m_liDelayedEffectGroups.Count - 1; i >= 0; i--)
				if (m_liDelayedEffectGroups[i].m_effectGroupData == _effectGroupData && m_liDelayedEffectGroups[i].m_source == _source)
					m_liDelayedEffectGroups.RemoveAt(i);
		}

		// Returns a reference to the effect group instance so that custom callbacks can be set (removed, cancel through effects, ...) if required.
		public EntityEffectGroup TryApplyEffectGroup(EntityEffectGroup _effectGroupSO,
													 Entity _orginalGroupOwner,
													 Entity _groupOwner,
													 AbilityAreaObject _abilityAreaOwner = null,
													 bool _bIsInnate = false,
													 bool _bIsContact = false,
													 float _fDurationOverride = 0.0f,
													 List<EntityEffectGroup> _liChildEffectGroups = null,
													 bool _bOverrideDurationType = false,
													 EntityEffectDataEnums.DurationType _eDurationType = EntityEffectDataEnums.DurationType.Temporary)
		{
			// Refresh path: an existing instance only has its duration reset and is returned.
			// Child groups and the duration-type override are not applied again.
			if (bTryRefreshEffectGroup(_effectGroupSO, _groupOwner, out int iGroupIndex))
			{
				EntityEffectGroup effectGroupInstance = m_liActiveEffectGroupInstances[iGroupIndex];
				// A zero override means "use the asset's base duration"; with override 0 and base
				// 5 the group is refreshed to 5.
				effectGroupInstance.Refresh(_fDurationOverride == 0f ? _effectGroupSO.fBaseDuration : _fDurationOverride);
				return effectGroupInstance;
			}

			EntityEffectGroup effectGroup = EntityEffectGroup.InstantiateEffectGroup(_effectGroupSO);
			effectGroup.SetDurationType(_bOverrideDurationType ? _eDurationType : _effectGroupSO.eDurationType);
			effectGroup.SetDuration(_fDurationOverride == 0f ? _effectGroupSO.fBaseDuration : _fDurationOverride);
			effectGroup.SetIsContactGroup(_bIsContact);
			// The instance joins the active list and registers this handler before ApplyToTarget,
			// so the group is already tracked while it applies.
			m_liActiveEffectGroupInstances.Add(effectGroup);
			effectGroup.RegisterEffectHandler(this);
			effectGroup.ApplyToTarget(new EntityEffectGroupApplicationData(_orginalGroupOwner, _groupOwner, this, this, _abilityAreaOwner, _bIsInnate, _bIsContact, _liChildEffectGroups));
			// Children get the new instance's fBaseDuration as their override and the default
			// duration type. They are given no children of their own, so nesting goes exactly one
			// level deep from this call.
			TryApplyChildEffectGroups(_effectGroupSO, _orginalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, effectGroup.fBaseDuration, _liChildEffectGroups);
			return effectGroup;
		}

		private void TryApplyChildEffectGroups(EntityEffectGroup _effectGroupSO, 
												Entity _orginalGroupOwner,
												Entity _groupOwner,
												AbilityAreaObject _abilityAreaOwner = null,
												bool _bIsInnate = false,
												bool _bIsContact = false,
												float _fDurationOverride = 0.0f,
												List<EntityEffectGroup> _liChildEffectGroups = null,
												bool _bOverrideDurationType = false,
												EntityEffectDataEnums.DurationType _eDurationType = EntityEffectDataEnums.DurationType.Temporary)
		{
			if (_liChildEffectGroups == null)
				return;
			for (int i = 0; i < _liChildEffectGroups.Count; i++)
				TryApplyEffectGroup(_liChildEffectGroups[i], _orginalGroupOwner, _groupOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, _fDurationOverride, null, _bOverrideDurationType, _eDurationType);
		}

		private bool	bTryRefreshEffectGroup(EntityEffectGroup _effectGroupSO, Entity _entityOwner, out int o_iGroupIndex)
		{
			// A game-wide constant picks the matching rule: either one instance per effect-group
			// asset, or one per asset and owner.
			if (MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EffectConstants.bUniqueEffectGroups)
				return bHasEffectGroup(_effectGroupSO, out o_iGroupIndex);
			else
				return bHasSameEffectGroupWithSameOwner(_effectGroupSO, _entityOwner, out o_iGroupIndex);
		}
		
		/// <summary>
		/// Returns the first instance created from the given asset; o_iIndex is -1 when there is
		/// none.
		/// </summary>
		public bool	bHasEffectGroup(EntityEffectGroup _effectGroupSO, out int o_iIndex)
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

		private bool	bHasSameEffectGroupWithSameOwner(EntityEffectGroup _effectGroupSO, Entity _entityOwner, out int o_iIndex)
		{
			o_iIndex = -1;
			// A null owner never matches, so in per-owner mode an ownerless application always
			// creates a new instance.
			if (_entityOwner == null)
				return false;

			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
			{
				if (m_liActiveEffectGroupInstances[i].m_effectGroupSO == _effectGroupSO && m_liActiveEffectGroupInstances[i].EntityOwner == _entityOwner)
				{
					o_iIndex = i;
					return true;
				}
			}
			return false;
		}

		private void UpdateEffects(float _fDeltaTime)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
				m_liActiveEffectGroupInstances[i].UpdateGroup(_fDeltaTime, MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EffectConstants.fContinuousEffectTickRate);
		}

		private void FixedUpdateEffects(float _fFixedDeltaTime)
		{
			for (int i = 0; i < m_liActiveEffectGroupInstances.Count; i++)
				m_liActiveEffectGroupInstances[i].FixedUpdateGroup(_fFixedDeltaTime);
		}

		private void EnqueueExpiredEffectGroups()
		{
			// Expired groups are only queued, not removed, so they stay in the list until the late
			// pass.
			for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
			{
				if (m_liActiveEffectGroupInstances[i].bShouldExpire())
				{
					// Stamps the shared removal data with the current time before queuing; see
					// m_effectGroupExpireRemovalData.
					m_effectGroupExpireRemovalData.m_fExpiredTime = Time.time;
					RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], m_effectGroupExpireRemovalData);
				}
			}
		}

		/// <summary>
		/// Removal is deferred so this can be called from inside the update loops, or from effect
		/// callbacks, without changing the list being iterated.
		/// </summary>
		public void RemoveEffectGroupInstance(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
		{
			m_removeEffectGroupQueue.Enqueue((_effectGroupInstance, _removalData));
		}

		private void ProcessRemovalQueue()
		{
			while (m_removeEffectGroupQueue.Count > 0)
			{
				(EntityEffectGroup effectGroupInstance, EntityEffectRemovalData removalData) effectGroupQueueData = m_removeEffectGroupQueue.Dequeue();
				EntityEffectGroup effectGroupInstance = effectGroupQueueData.Item1;
				EntityEffectRemovalData removalData = effectGroupQueueData.Item2;
				DoRemoveEffectGroup(effectGroupInstance, removalData);
			}
		}

		private void DoRemoveEffectGroup(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
		{
			// Skips instances already removed, for example when a group was queued both on expiry
			// and by an explicit removal.
			int iIndex = m_liActiveEffectGroupInstances.IndexOf(_effectGroupInstance);
			if (iIndex < 0)
				return;

			// The group is removed from the target before it leaves the list and is disposed, so
			// its removal logic still sees this handler tracking it.
			_effectGroupInstance.RemoveFromTarget(_removalData);
			m_liActiveEffectGroupInstances.RemoveAt(iIndex);
			_effectGroupInstance.Dispose();
		}

		private void	RemoveAllEffectGroups(EntityEffectRemovalData _effectGroupRemovalData, EntityEffectGroup _ignoreEffectGroup = null)
		{
			// A null _ignoreEffectGroup means every active group is queued.
			for (int i = m_liActiveEffectGroupInstances.Count - 1; i >= 0; i--)
				if (_ignoreEffectGroup == null || m_liActiveEffectGroupInstances[i] != _ignoreEffectGroup)
					RemoveEffectGroupInstance(m_liActiveEffectGroupInstances[i], _effectGroupRemovalData);
		}

		#region IEntityEffectHandler Implementation

		/// <summary>
		/// Physics is the only effect type this handler accepts.
		/// </summary>
		public bool bHandlesEffectType(EntityEffectDataEnums.EffectType _eEffectType)
		{
			return _eEffectType == EntityEffectDataEnums.EffectType.Physics;
		}

		/// <summary>
		/// Never blocks: _IBlockedBy is always null and the result always false.
		/// </summary>
		public bool bBlocksEffect(EntityEffectDataEnums.EffectType _eEffectType, EntityEffectGroup.EffectGroupSubType _eEffectGroupSubType, out IEffectBlocker _IBlockedBy)
		{
			_IBlockedBy = null;
			return false;
		}

		#region IEntityEffectHandler Implementation

		public bool	bAllowUpdateTimeSinceApplied(EntityEffectGroup _effectGroup)
		{
			return true;
		}

		public Transform	tGetEffectGroupSfxTarget()
		{
			return transform;
		}

		#endregion

		public Transform	tGetTransform()
		{
			return transform;
		}

		#endregion

		#region IPhysicsEffectReceiver Implementation

		public void SetKinematicState(bool _bKinematic)
		{
			m_rigidbody.isKinematic = _bKinematic;
		}

		/// <summary>
		/// The vector is passed straight to Rigidbody.AddForce, which applies it in world space.
		/// </summary>
		public void	ApplyRbMovementForce(Vector3 _v3LocalForce, ForceMode _eForceMode)
		{
			m_rigidbody.AddForce(_v3LocalForce, _eForceMode);
		}

		public void	AddRbTorque(Vector3 _v3Torque, ForceMode _eForceMode)
		{
			m_rigidbody.AddTorque(_v3Torque, _eForceMode);
		}

		#endregion

		#endregion
	}
}
