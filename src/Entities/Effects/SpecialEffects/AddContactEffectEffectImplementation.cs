/*
 * Adds the data's contact effect group to the target entity on Activate and removes it on
 * Deactivate. Both steps do nothing when the receiver is not an Entity.
 */
using UnityEngine;

using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class AddContactEffectEffectImplementation : EntitySpecialEffectImplementation
	{
		private AddContactEffectData m_addContactEffectData;

		public AddContactEffectEffectImplementation(AddContactEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_addContactEffectData = _effectData;
			// With ticks off, EffectTick never calls Activate, so ticks cannot add the group
			// again.
			m_bHandleTicks = false;
		}

		protected override void Activate(float _fTickRate = 0)
		{
			if (EntityTarget == null)
			{
				return;
			}

			EntityTarget.AddContactEffectGroup(m_addContactEffectData.ContactEffectGroupData);
		}

		protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
		{
			if (EntityTarget == null)
			{
				return;
			}

			EntityTarget.RemoveContactEffectGroup(m_addContactEffectData.ContactEffectGroupData);
		}
	}
}
