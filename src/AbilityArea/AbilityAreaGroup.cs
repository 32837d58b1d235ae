/*
 * Groups the ability areas that one ability handler spawned for one ability, counts how many of
 * those areas each effect handler stands in, and applies the ability's delayed effect groups once
 * a handler has stayed long enough. The manager calls InitializeData first, then
 * AddAbilityAreaToGroup and OnAbilityAreaStopped as areas come and go. Area code reports entries
 * and exits through bOnEffectHandlerEnteredAreaOfGroup and bOnEffectHandlerExitedAreaOfGroup.
 * Continuous instances created in OnLateUpdate are cached per handler so
 * TryRemoveContinuousEffectGroupsFromTarget can remove them.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.EntityAbilities;
using System.Collections.Generic;

namespace ELLEDEX.AbilityArea
{
	/// <summary>
	/// Data container for AbilityAreas coming from the same ability and ability source.
	/// </summary>
	internal class AbilityAreaGroup : System.IDisposable
	{
		internal ELLEDEX.AbilityStateMachine.IAbilityHandler m_ownerAbilityHandler;
		internal AbilityBase m_ability;
		private List<AbilityAreaObject> m_liAbilityAreaObjects;
		/// <summary>
		/// Parallel to m_liEffectHandlerInAreaDatas: index i in both lists is the same handler, so
		/// entries are always added and removed together.
		/// </summary>
		private List<IEntityEffectHandler> m_liEffectHandlersInAreas;
		private List<EffectHandlerInAreaData> m_liEffectHandlerInAreaDatas;
		/// <summary>
		/// Holds only effect groups with a positive application delay; its indices match the flags
		/// in each EffectHandlerInAreaData.m_arEffectGroupApplied.
		/// </summary>
		private List<AbilityEffectGroupData> m_liDelayedEffectGroups;

		// <Effect Handler, All EffectGroups on the effect handler from AbilityEffectGroupDatas with continuous duration type>
		private Dictionary<IEntityEffectHandler, List<EntityEffectGroup>> m_dictContinuousEffectGroupsOnEntities = new();

		internal bool bHasAbilityAreas => m_liAbilityAreaObjects.Count > 0;

		internal AbilityAreaGroup()
		{
			m_liAbilityAreaObjects = new List<AbilityAreaObject>(capacity: 8);
			m_liEffectHandlersInAreas = new List<IEntityEffectHandler>();
			m_liEffectHandlerInAreaDatas = new List<EffectHandlerInAreaData>();
			m_liDelayedEffectGroups = new List<AbilityEffectGroupData>();
		}

		/// <summary>
		/// Sets owner and ability from the first area and is the only place delayed groups are
		/// collected, so areas added later do not change that list.
		/// </summary>
		internal void InitializeData(AbilityAreaObject _abilityAreaSource)
		{
			m_ownerAbilityHandler = _abilityAreaSource.OwnerAbilityHandler;
			m_ability = _abilityAreaSource.AbilityUsageData.Ability;

			m_liAbilityAreaObjects.Add(_abilityAreaSource);

			CacheDelayedEffectGroups(_abilityAreaSource.AbilityUsageData.liGetEffectGroupDataByPowerlevel());
		}

		private void CacheDelayedEffectGroups(List<AbilityEffectGroupData> _liSourceList)
		{
			if (_liSourceList == null || _liSourceList.Count == 0)
				return;

			for (int i = 0; i < _liSourceList.Count; i++)
			{
				AbilityEffectGroupData data = _liSourceList[i];
				if (data.fApplicationDelay > 0)
					m_liDelayedEffectGroups.Add(data);
			}
		}

		internal void AddAbilityAreaToGroup(AbilityAreaObject _abilityArea)
		{
			m_liAbilityAreaObjects.Add(_abilityArea);
		}

		internal void OnAbilityAreaStopped(AbilityAreaObject _abilityArea)
		{
			m_liAbilityAreaObjects.Remove(_abilityArea);
		}

		/// <summary>
		/// Example: a handler entering two overlapping areas returns true for the first (count 1)
		/// and false for the second (count 2). A first entry records Time.time and a fresh flag
		/// array sized to the delayed group count.
		/// </summary>
		internal bool bOnEffectHandlerEnteredAreaOfGroup(IEntityEffectHandler _IEffectHandler)
		{
			int iIndex = m_liEffectHandlersInAreas.IndexOf(_IEffectHandler);
			EffectHandlerInAreaData data;
			if (iIndex < 0)
			{
				iIndex = m_liEffectHandlersInAreas.Count;
				m_liEffectHandlersInAreas.Add(_IEffectHandler);
				data = new EffectHandlerInAreaData(UnityEngine.Time.time, m_liDelayedEffectGroups.Count);
				m_liEffectHandlerInAreaDatas.Add(data);
			}
			else
			{
				data = m_liEffectHandlerInAreaDatas[iIndex];
			}

			// EffectHandlerInAreaData is a struct, so the changed copy must be written back or the
			// count is lost.
			data.m_iInAreas++;
			m_liEffectHandlerInAreaDatas[iIndex] = data;

			// If inAreas count reached 1 this is the first time the EffectHandler is in, return true to notify caller.
			return data.m_iInAreas == 1;
		}

		/// <summary>
		/// Continuing the example, leaving one area drops the count to 1 and returns false; leaving
		/// the other reaches 0, removes the handler from both lists and returns true. An untracked
		/// handler also yields true. Re-entering afterwards restarts the delay with fresh flags.
		/// </summary>
		internal bool bOnEffectHandlerExitedAreaOfGroup(IEntityEffectHandler _IEntityEffectHandler)
		{
			int iEntityIndex = m_liEffectHandlersInAreas.IndexOf(_IEntityEffectHandler);
			if (iEntityIndex >= 0)
			{
				EffectHandlerInAreaData data = m_liEffectHandlerInAreaDatas[iEntityIndex];
				data.m_iInAreas--;
				m_liEffectHandlerInAreaDatas[iEntityIndex] = data;

				bool bNotRelevantFromGroupPerspective = data.m_iInAreas == 0;
				if (bNotRelevantFromGroupPerspective)
				{
					// We no longer need to keep track of this EntityHandler in the group
					m_liEffectHandlerInAreaDatas.RemoveAt(iEntityIndex);
					m_liEffectHandlersInAreas.RemoveAt(iEntityIndex);
				}
				return bNotRelevantFromGroupPerspective;
			}

			return true;
		}

		/// <summary>
		/// Example: delay 0.5, entered at 10.0: nothing at 10.4, applied at 10.5. Groups whose
		/// activation timing is not Continuous apply once per stay, guarded by the flag; Continuous
		/// ones apply again on every LateUpdate after the delay. A handler is skipped while no area
		/// accepts delayed groups for it, and the first area that does is passed as the source.
		/// </summary>
		internal void OnLateUpdate(float _fDeltaTime)
		{
			for (int iArea = m_liAbilityAreaObjects.Count - 1; iArea >= 0; iArea--)
			{
				m_liAbilityAreaObjects[iArea].OnLateUpdate(_fDeltaTime);
			}

			if (m_liEffectHandlersInAreas.Count > 0 && m_liDelayedEffectGroups.Count > 0)
			{
				for (int iEffectGroupData = 0; iEffectGroupData < m_liDelayedEffectGroups.Count; iEffectGroupData++)
				{
					for (int iEffectHandler = 0; iEffectHandler < m_liEffectHandlersInAreas.Count; iEffectHandler++)
					{
						IEntityEffectHandler IEffectHandler = m_liEffectHandlersInAreas[iEffectHandler];
						AbilityAreaObject containingArea = GetAreaThatCanApplyDelayedEffectGroups(IEffectHandler);
						if (containingArea == null)
						{
							// No area in group that can apply delayed effects
							continue;
						}

						AbilityEffectGroupData abilityEffectGroupData = m_liDelayedEffectGroups[iEffectGroupData];
						float fTimeSinceEnteredGroup = UnityEngine.Time.time - m_liEffectHandlerInAreaDatas[iEffectHandler].m_fEnteredGroupTime;
						if (fTimeSinceEnteredGroup >= abilityEffectGroupData.fApplicationDelay)
						{
							bool bContinuousDurationEffectGroup = abilityEffectGroupData.eActivationTiming == AbilityEffectGroupData.ActivationTiming.Continuous;
							bool bEffectGroupApplied = m_liEffectHandlerInAreaDatas[iEffectHandler].m_arEffectGroupApplied[iEffectGroupData];
							if (bContinuousDurationEffectGroup || !bEffectGroupApplied)
							{
								// The flag array is a reference held inside the struct, so this
								// write reaches the stored data without a write-back.
								m_liEffectHandlerInAreaDatas[iEffectHandler].m_arEffectGroupApplied[iEffectGroupData] = true;

								// The duration argument is the override only when
								// bOverrideDuration is set, otherwise 0.
								EntityEffectGroup effectGroupInstance = IEffectHandler.TryApplyEffectGroup(
									abilityEffectGroupData.EffectGroup,
									m_ownerAbilityHandler?.GetOwnerEntity(),
									m_ownerAbilityHandler?.GetOwnerEntity(),
									containingArea,
									false,
									false,
									abilityEffectGroupData.bOverrideDuration ? abilityEffectGroupData.fDurationOverride: 0f,
									abilityEffectGroupData.liChildEffectGroups,
									abilityEffectGroupData.bOverrideDurationType,
									abilityEffectGroupData.eDurationTypeOverride);

								TryCacheContinuousEffectGroupInstance(IEffectHandler, effectGroupInstance);
							}
						}
					}
				}
			}
		}

		private AbilityAreaObject GetAreaThatCanApplyDelayedEffectGroups(IEntityEffectHandler _IEffectHandler)
		{
			if (m_liAbilityAreaObjects.Count == 0)
				return null;

			for (int iArea = 0; iArea < m_liAbilityAreaObjects.Count; iArea++)
			{
				AbilityAreaObject candidate = m_liAbilityAreaObjects[iArea];
				if (candidate.bCanApplyDelayedEffectGroupsToTarget(_IEffectHandler))
					return candidate;
			}

			return null;
		}

		/// <summary>
		/// Compares squared distances to skip square roots; on ties the earlier area wins.
		/// </summary>
		private AbilityAreaObject GetClosestAreaObject(IEntityEffectHandler _IEffectHandler)
		{
			if (m_liAbilityAreaObjects.Count == 0)
				return null;

			int iClosestIndex = -1;
			float closestDistance = float.PositiveInfinity;

			for (int i = 0; i < m_liAbilityAreaObjects.Count; i++)
			{
				float distance = (_IEffectHandler.tGetTransform().transform.position - m_liAbilityAreaObjects[i].transform.position).sqrMagnitude;
				if (distance < closestDistance)
				{
					closestDistance = distance;
					iClosestIndex = i;
				}
			}

			return m_liAbilityAreaObjects[iClosestIndex];
		}

		/// <summary>
		/// Only instances with a Continuous duration type are kept, and each call appends, so
		/// repeated applications accumulate until removal clears the handler's list.
		/// </summary>
		internal void TryCacheContinuousEffectGroupInstance(IEntityEffectHandler _IEffectHandler, EntityEffectGroup _effectGroupInstance)
		{
			if (_IEffectHandler == null || _effectGroupInstance == null || _effectGroupInstance.eDurationType != EntityEffectDataEnums.DurationType.Continuous)
				return;

			if (!m_dictContinuousEffectGroupsOnEntities.TryGetValue(_IEffectHandler, out var cachedEffectGroups))
			{
				cachedEffectGroups = new List<EntityEffectGroup>();
				m_dictContinuousEffectGroupsOnEntities.Add(_IEffectHandler, cachedEffectGroups);
			}

			cachedEffectGroups.Add(_effectGroupInstance);
		}

		/// <summary>
		/// If this is called it is assumed that source stops area.
		/// </summary>
		internal void TryRemoveContinuousEffectGroupsFromTarget(IEntityEffectHandler _IEffectHandler, AbilityAreaStopData _stopData)
		{
			// Removes every cached instance, tagging each removal with the owner entity and stop
			// data, then forgets the handler; nothing happens if none are cached.
			if (!m_dictContinuousEffectGroupsOnEntities.TryGetValue(_IEffectHandler, out var cachedEffectGroups))
				return;

			for (int i = 0; i < cachedEffectGroups.Count; i++)
			{
				_IEffectHandler.RemoveEffectGroupInstance(cachedEffectGroups[i], new EntityEffectRemovalData(m_ownerAbilityHandler?.GetOwnerEntity(), _stopData));
			}

			cachedEffectGroups.Clear();
			m_dictContinuousEffectGroupsOnEntities.Remove(_IEffectHandler);
		}

		internal bool bIsAbilityEffectGroupDataCached(IEntityEffectHandler _IEffectHandler, EntityEffectGroup _effectGroup)
		{
			if (!m_dictContinuousEffectGroupsOnEntities.TryGetValue(_IEffectHandler, out var cachedEffectGroups))
				return false;

			for (int i = 0; i < cachedEffectGroups.Count; i++)
			{
				if (cachedEffectGroups[i].m_effectGroupSO == _effectGroup)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Iterating backward keeps indices valid if stopping an area removes it from this list.
		/// </summary>
		public void StopAbilityAreasOfOwner(Entity _owner)
		{
			for (int i = m_liAbilityAreaObjects.Count - 1; i >= 0; i--)
			{
				if (m_liAbilityAreaObjects[i].OwnerEntity == _owner)
				{
					m_liAbilityAreaObjects[i].StopArea(new AbilityAreaStopData(AbilityAreaStopReason.LifeTimeExpired));
				}
			}
		}

		/// <summary>
		/// A pooled group keeps no references from its last use; InitializeData must run again
		/// before reuse.
		/// </summary>
		public void Dispose()
		{
			m_ownerAbilityHandler = null;
			m_ability = null;
			m_liEffectHandlersInAreas.Clear();
			m_liEffectHandlerInAreaDatas.Clear();
			m_liAbilityAreaObjects.Clear();
			m_liDelayedEffectGroups.Clear();
			m_dictContinuousEffectGroupsOnEntities.Clear();
		}

		private struct EffectHandlerInAreaData
		{
			public int m_iInAreas;
			public readonly float m_fEnteredGroupTime;
			public readonly bool[] m_arEffectGroupApplied;

			public EffectHandlerInAreaData(float _fEnteredGroupTime, int _iDelayedEffectGroups)
			{
				// Assigning default first leaves m_iInAreas at 0, so the caller's increment makes
				// it 1.
				this = default;
				m_fEnteredGroupTime = _fEnteredGroupTime;
				m_arEffectGroupApplied = new bool[_iDelayedEffectGroups];
			}
		}
	}
}
