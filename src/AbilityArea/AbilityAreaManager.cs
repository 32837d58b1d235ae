/*
 * Singleton that groups ability areas by the pair of owner ability handler and ability getter,
 * ticks every active group each LateUpdate, and recycles emptied groups through a stack pool.
 * Areas register through OnAbilityAreaCreated, which returns their group, and deregister through
 * OnAbilityAreaStopped; a group is retired once its last area stops.
 */
using System.Collections.Generic;

namespace ELLEDEX.AbilityArea
{
	public class AbilityAreaManager : WelroRix.Singletons.MonoBehaviourSingleton<AbilityAreaManager>
	{
		/// <summary>
		/// Maps a group to the ability source and ability that created the AbilityAreaObject.
		/// </summary>
		Dictionary<(AbilityStateMachine.IAbilityHandler, EntityAbilities.IAbilityGetter), AbilityAreaGroup> m_dictActiveAbilityAreaGroups = new();
		List<AbilityAreaGroup> m_liActiveAbilityAreaGroups = new();
		/// <summary>
		/// Holds disposed groups; a popped group is reinitialized through InitializeData before it
		/// is stored.
		/// </summary>
		Stack<AbilityAreaGroup> m_stackGroupPool = new();

		#region Monobehaviour Functions
		private void LateUpdate()
		{
			// Update from back to front to prevent iterating from data copying when groups stop applying effects.
			for (int iGroup = m_liActiveAbilityAreaGroups.Count - 1; iGroup >= 0; iGroup--)
			{
				m_liActiveAbilityAreaGroups[iGroup].OnLateUpdate(UnityEngine.Time.deltaTime);
			}
		}
		#endregion

		/// <summary>
		/// The first area for a key takes a pooled or new group and registers it in both the
		/// dictionary and the update list; later areas with the same key join that group.
		/// </summary>
		internal AbilityAreaGroup OnAbilityAreaCreated(AbilityAreaObject _abilityArea)
		{
			if (!m_dictActiveAbilityAreaGroups.TryGetValue((_abilityArea.OwnerAbilityHandler, _abilityArea.AbilityUsageData.IAbilityGetter), out AbilityAreaGroup group))
			{
				group = m_stackGroupPool.Count > 0 ? m_stackGroupPool.Pop() : new AbilityAreaGroup();
				group.InitializeData(_abilityArea);

				m_dictActiveAbilityAreaGroups.Add((_abilityArea.OwnerAbilityHandler, _abilityArea.AbilityUsageData.IAbilityGetter), group);
				m_liActiveAbilityAreaGroups.Add(group);
			}
			else
			{
				group.AddAbilityAreaToGroup(_abilityArea);
			}
			return group;
		}

		public void OnAbilityAreaStopped(AbilityAreaObject _abilityArea)
		{
			if (!m_dictActiveAbilityAreaGroups.TryGetValue((_abilityArea.OwnerAbilityHandler, _abilityArea.AbilityUsageData.IAbilityGetter), out AbilityAreaGroup group))
			{
				UnityEngine.Debug.LogError($"Could not find AbilityAreaGroup for stopped AbilityArea {_abilityArea}!", this);
				return;
			}

			group.OnAbilityAreaStopped(_abilityArea);
			// An emptied group leaves both collections and is disposed before being pushed, so
			// pooled groups carry no stale references.
			if (!group.bHasAbilityAreas)
			{
				m_dictActiveAbilityAreaGroups.Remove((_abilityArea.OwnerAbilityHandler, _abilityArea.AbilityUsageData.IAbilityGetter));
				m_liActiveAbilityAreaGroups.Remove(group);
				group.Dispose();
				m_stackGroupPool.Push(group);
			}
		}

		/// <summary>
		/// Walks groups from the back so the list stays indexable if stopping areas retires a
		/// group.
		/// </summary>
		public void StopAbilityAreasOfOwner(ELLEDEX.Entities.Entity _owner)
		{
			for (int i = m_liActiveAbilityAreaGroups.Count - 1; i >= 0; i--)
			{
				m_liActiveAbilityAreaGroups[i].StopAbilityAreasOfOwner(_owner);
			}
		}
	}
}
