/*
 * Special effect data that carries a contact effect group, created empty by default. Its
 * implementation adds that group to the target on activation and removes the same object on
 * removal.
 */
using UnityEngine;

using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class AddContactEffectData : EntitySpecialEffectData
	{
		[SerializeField]
		private ContactEffectGroupData m_contactEffectGroupData = new ContactEffectGroupData();

		public ContactEffectGroupData ContactEffectGroupData => m_contactEffectGroupData;


		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new AddContactEffectEffectImplementation(this, _effectImplementationData);
		}
	}
}
