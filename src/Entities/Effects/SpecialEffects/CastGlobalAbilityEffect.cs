/*
 * Registers global abilities with the GlobalAbilityManager for an effect, and unregisters them
 * when the effect is removed. Without conditions, Activate registers once. With conditions,
 * OnBeforeApplyImplementation subscribes to them on the target, registers at once if that setup
 * returns true, and registers again whenever the callback reports them met. Every registration is
 * a fresh copy of the data's template, filled in with originating ability, target, owner and
 * ability area, and kept in a list that Deactivate walks.
 */
using ELLEDEX.DataConditions;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.GlobalAbilities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	/// <summary>
	/// Serialized template for the global ability registration, plus the conditions that gate it.
	/// </summary>
	public class CastGlobalAbilityEffectData : EntitySpecialEffectData
	{
		[SerializeField]
		private GlobalAbilityRegistrationData m_abilityRegistrationData = new GlobalAbilityRegistrationData();
		[SerializeField]
		private EntityDataConditionList m_conditionList = new EntityDataConditionList();

		public GlobalAbilityRegistrationData AbilityRegistrationData => m_abilityRegistrationData;
		public EntityDataConditionList ConditionList => m_conditionList;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new CastGlobalAbilityEffectImplementation(this, _effectImplementationData);
		}
	}

	public class CastGlobalAbilityEffectImplementation : EntitySpecialEffectImplementation
	{
		private CastGlobalAbilityEffectData m_globalAbilityEffectData;
		private bool m_bRegistered;
		/// <summary>
		/// Condition list built from the data's list in the constructor; callbacks are registered
		/// on this object and this object is disposed, not the data's own list.
		/// </summary>
		private EntityDataConditionList m_conditionListCopy;
		/// <summary>
		/// Every registration made by this instance, possibly several when conditions are reported
		/// met more than once; Deactivate uses it to unregister them.
		/// </summary>
		private List<GlobalAbilityRegistrationData> m_liRegistrationDataCopies = new List<GlobalAbilityRegistrationData>();

		public CastGlobalAbilityEffectImplementation(CastGlobalAbilityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_globalAbilityEffectData = _effectData;
			m_conditionListCopy = new EntityDataConditionList(m_globalAbilityEffectData.ConditionList);
		}

		protected override void OnBeforeApplyImplementation()
		{
			if (!m_conditionListCopy.bHasConditions)
				return;

			// Subscribes OnConditionsChanged on the target; a true result means the conditions
			// already hold, so the ability is registered now and m_bRegistered is set.
			if (m_conditionListCopy.bInitializeConditionsEventBased(m_implementationData.m_applicationData.EntityTarget, OnConditionsChanged))
			{
				m_bRegistered = true;
				ActivateGlobalAbility();
			}
		}

		private GlobalAbilityRegistrationData CreateCopyAndAssignData()
		{
			GlobalAbilityRegistrationData newRegistrationData = new GlobalAbilityRegistrationData(m_globalAbilityEffectData.AbilityRegistrationData);
			// Recorded so that Deactivate can unregister it later.
			m_liRegistrationDataCopies.Add(newRegistrationData);
			TryAssignOriginatedAbilityGUID(ref newRegistrationData, m_implementationData);
			AssignImplementationData(ref newRegistrationData, EntityTarget, EntityOwner, AbilityArea);
			return newRegistrationData;
		}

		private void TryAssignOriginatedAbilityGUID(ref GlobalAbilityRegistrationData _globalRegData, EntityEffectImplementationData _effectImplementationData)
		{
			// Without ability usage data, iOriginalAbility is left as the copy has it.
			if (_effectImplementationData.m_applicationData.AbilityUsageData != null)
				_globalRegData.iOriginalAbility = _effectImplementationData.m_applicationData.AbilityUsageData.IOriginalAbility;
		}

		private void AssignImplementationData(ref GlobalAbilityRegistrationData _globalRegData, Entity _entityTarget, Entity _entityOwner, ELLEDEX.AbilityArea.AbilityAreaObject _abilityArea)
		{
			_globalRegData.AssignImplementationDataInfo(_entityTarget, _entityOwner, _abilityArea);
		}

		private void OnConditionsChanged(GenericDataConditionList<IEntityDataCondition, Entity> _conditionList, bool _bConditionsMet)
		{
			if (_bConditionsMet)
				ActivateGlobalAbility();
		}

		/// <summary>
		/// Activates the global ability.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{
			// Conditioned effects register through OnBeforeApplyImplementation and
			// OnConditionsChanged instead; m_bRegistered stops a second registration if Activate
			// runs again.
			if (m_bRegistered || m_conditionListCopy.bHasConditions)
				return;

			m_bRegistered = true;
			ActivateGlobalAbility();
		}

		private void ActivateGlobalAbility()
		{
			GlobalAbilityRegistrationData newRegistrationData = CreateCopyAndAssignData();
			GlobalAbilityManager.Instance.RegisterGlobalAbility(newRegistrationData);
		}

		/// <summary>
		/// If the global ability was canceled / removed before duration, it will be removed here as well.
		/// </summary>
		protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
		{
			for (int i = 0; i < m_liRegistrationDataCopies.Count; i++)
			{
				GlobalAbilityRegistrationData copiedRegistration = m_liRegistrationDataCopies[i];
				// Copies that are no longer valid are skipped; the rest are unregistered with the
				// FinishedAbility mode.
				if (copiedRegistration.bIsValid)
					GlobalAbilityManager.Instance.UnregisterGlobalAbility(copiedRegistration, EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility);
			}
		}

		protected override void DisposeInternal()
		{
			// Any exception during cleanup is logged and rethrown, so callers still see it.
			try
			{
				m_liRegistrationDataCopies.Clear();
				m_conditionListCopy.DisableEventBasedConditionStateChange();
				m_conditionListCopy.Dispose();
				m_conditionListCopy = null;
				m_globalAbilityEffectData = null;
				m_bRegistered = false;
			}
			catch (System.Exception)
			{
				Debug.Log("Exception occured when dispose internal was called on CastGlobalAbilityEffect");
				throw;
			}
		}
	}
}
