/*
 * A preset asset wraps one special effect data object, and plain EntitySpecialEffectData builds
 * the special implementation whose Activate does nothing. The field is SerializeReference, so the
 * asset can hold a subclass such as AddContactEffectData; it starts as a plain instance.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	#region EntitySpecialEffectPreset
	[CreateAssetMenu(fileName = "SpecialEffectPresets_", menuName = "Effects/Presets/Special", order = 2)]
	public class EntitySpecialEffectPreset : SerializedScriptableObject
	{
		[SerializeReference]
		private EntitySpecialEffectData m_specialEffectData = new EntitySpecialEffectData();

		public EntitySpecialEffectData SpecialEffectData => m_specialEffectData;

		/// <summary>
		/// True when the held data is a subclass rather than the plain type; false when the field
		/// is empty.
		/// </summary>
		private bool bIsInheritedType => m_specialEffectData != null && m_specialEffectData.GetType() != typeof(EntitySpecialEffectData);
	}
	#endregion
}

namespace ELLEDEX.Entities.Effects
{
	[Serializable]
	public class EntitySpecialEffectData : EntityEffectDataBase
	{
		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new EntitySpecialEffectImplementation(this, _effectImplementationData);
		}
	}
}
