/*
 * Removes effect groups from the target entity in the OnBeforeApplyImplementation hook.
 * RemoveEffectGroupEffectData lists what to remove: everything, specific groups, groups by effect
 * type or by damage type, or groups that activate listed keywords. The implementation builds one
 * EntityEffectRemovalData from that data. It then either removes all groups at once or runs the
 * four list filters in turn, each doing nothing when its list is empty.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Keywords;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	[Serializable]
	public class RemoveEffectGroupEffectData : EntitySpecialEffectData
	{
		/// <summary>
		/// When true, the four lists below are ignored.
		/// </summary>
		[SerializeField]
		private bool m_bRemoveAllEffects;
		[Tooltip("Removes all effect group instances of this specific effect group")]
		[SerializeField]
		private List<EntityEffectGroup> m_liRemoveSpecificEffectGroups = new List<EntityEffectGroup>();
		[SerializeField]
		private List<EntityEffectDataEnums.EffectType> m_liRemoveEffectsOfEffectType = new List<EntityEffectDataEnums.EffectType>();
		[SerializeField]
		private List<KeywordBase> m_liRemoveEffectGroupsThatActivateListedKeywords = new List<KeywordBase>();
		[SerializeField]
		private List<DamageType> m_liRemoveEffectGroupsThatApplyDamageOfDamageType = new List<DamageType>();

		public bool bRemoveAllEffects => m_bRemoveAllEffects;
		public List<EntityEffectGroup> liRemoveSpecificEffectGroups => m_liRemoveSpecificEffectGroups;
		public List<EntityEffectDataEnums.EffectType> liRemoveEffectsOfEffectType => m_liRemoveEffectsOfEffectType;
		public List<KeywordBase> liRemoveEffectGroupsThatActivateListedKeywords => m_liRemoveEffectGroupsThatActivateListedKeywords;
		public List<DamageType> liRemoveEffectGroupsThatApplyDamageOfDamageType => m_liRemoveEffectGroupsThatApplyDamageOfDamageType;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new RemoveEffectGroupEffectImplementation(this, _effectImplementationData);
		}
	}

	public class RemoveEffectGroupEffectImplementation : EntitySpecialEffectImplementation
	{
		private RemoveEffectGroupEffectData m_removeEffectData;
		private EntityEffectImplementationData m_entityEffectImplementationData;

		public RemoveEffectGroupEffectImplementation(RemoveEffectGroupEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_removeEffectData = _effectData;
			m_entityEffectImplementationData = _effectImplementationData;
		}

		protected override void OnBeforeApplyImplementation()
		{
			// A null target returns before the base hook runs, so base OnBeforeApplyImplementation
			// does not execute either.
			if (EntityTarget == null)
				return;

			base.OnBeforeApplyImplementation();

			// One removal record, built from this data, is shared by every removal call below.
			EntityEffectRemovalData effectRemovalData = new EntityEffectRemovalData(m_removeEffectData);

			if(m_removeEffectData.bRemoveAllEffects)
			{
				// Returns right after, so the specific, effect type, damage type and keyword lists
				// are not used.
				EntityTarget.RemoveAllEffectGroups(effectRemovalData, EffectGroupOwnerInstance, false, false);
				return;
			}

			// The filters run in this order: specific groups, effect types, damage types, then
			// keywords.
			TryRemoveSpecificEffectGroups(effectRemovalData);
			TryRemoveEffectGroupsByEffectType(effectRemovalData);
			TryRemoveEffectGroupsByDamageType(effectRemovalData);
			TryRemoveEffectGroupsThatApplyKeywords(effectRemovalData);
		}

		private void TryRemoveSpecificEffectGroups(EntityEffectRemovalData effectRemovalData)
		{
			if (m_removeEffectData.liRemoveSpecificEffectGroups.Count >= 1)
			{
				// One RemoveEffectGroup call is made for each listed group.
				for (int i = 0; i < m_removeEffectData.liRemoveSpecificEffectGroups.Count; i++)
				{
					EntityTarget.RemoveEffectGroup(m_removeEffectData.liRemoveSpecificEffectGroups[i], effectRemovalData);
				}
			}
		}

		private void TryRemoveEffectGroupsThatApplyKeywords(EntityEffectRemovalData effectRemovalData)
		{
			// Unlike the other filters, the whole keyword list goes to the target in a single
			// call.
			if (m_removeEffectData.liRemoveEffectGroupsThatActivateListedKeywords.Count >= 1)
				EntityTarget.RemoveEffectGroupsWithKeywords(m_removeEffectData.liRemoveEffectGroupsThatActivateListedKeywords, effectRemovalData);

		}

		private void TryRemoveEffectGroupsByEffectType(EntityEffectRemovalData effectRemovalData)
		{
			if (m_removeEffectData.liRemoveEffectsOfEffectType.Count >= 1)
			{
				// One call is made for each effect type: two listed types mean two
				// RemoveEffectGroupsWithEffectType calls.
				for (int i = 0; i < m_removeEffectData.liRemoveEffectsOfEffectType.Count; i++)
				{
					EntityTarget.RemoveEffectGroupsWithEffectType(m_removeEffectData.liRemoveEffectsOfEffectType[i], effectRemovalData);
				}
			}

		}

		private void TryRemoveEffectGroupsByDamageType(EntityEffectRemovalData _effectGroupRemovalData)
		{
			// This list is also null-checked, so a missing list is treated like an empty one.
			if (m_removeEffectData.liRemoveEffectGroupsThatApplyDamageOfDamageType != null && 
				m_removeEffectData.liRemoveEffectGroupsThatApplyDamageOfDamageType.Count >= 1)
			{
				for (int i = 0; i < m_removeEffectData.liRemoveEffectGroupsThatApplyDamageOfDamageType.Count; i++)
				{
					EntityTarget.RemoveEffectGroupsWithDamageType(m_removeEffectData.liRemoveEffectGroupsThatApplyDamageOfDamageType[i], _effectGroupRemovalData);
				}

			}

			
		}

		protected override void DisposeInternal()
		{
			// Drops both references when the implementation is disposed.
			m_removeEffectData = null;
			m_entityEffectImplementationData = null;
		}
	}
}
