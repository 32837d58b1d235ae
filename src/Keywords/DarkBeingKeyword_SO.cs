/*
 * A keyword asset that mirrors BrightBeing with the damage roles swapped. It adds
 * fDarkDamageReduction for Occult and fBrightDamageAmplifier for Radiant. Removal calls
 * RemoveDamageMultiplier with the same field values and damage types.
 */
using UnityEngine;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "DarkBeingKeyword", menuName = "Entities/Keywords/DarkBeing")]
	public class DarkBeingKeyword : KeywordBase
	{
		#region FIELDS
		/// <summary>
		/// Min(0) keeps inspector values non-negative; the default is 0.5.
		/// </summary>
		[SerializeField, Min(0)] private float m_fDarkDamageReduction = 0.5f;

		/// <summary>
		/// Defaults to 2, also limited to non-negative values.
		/// </summary>
		[SerializeField, Min(0)] private float m_fBrightDamageAmplifier = 2f;
		#endregion

		#region PROPERTIES
		public float fDarkDamageReduction => m_fDarkDamageReduction;

		public float fBrightDamageAmplifier => m_fBrightDamageAmplifier;
		#endregion

		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new DarkBeingKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class DarkBeingKeywordImplementation : KeywordImplementation<DarkBeingKeyword>
	{
		#region CONSTRUCTORS
		public DarkBeingKeywordImplementation(DarkBeingKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region METHODS
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			// Each multiplier is paired with a damage type; removal repeats these exact pairs.
			_entityTarget.AddDamageMultiplier(Keyword.fDarkDamageReduction, DamageType.Occult);
			_entityTarget.AddDamageMultiplier(Keyword.fBrightDamageAmplifier, DamageType.Radiant);
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			// Re-reads the asset fields, so the values passed match apply's only if the asset is
			// unchanged in between.
			_entityTarget.RemoveDamageMultiplier(Keyword.fDarkDamageReduction, DamageType.Occult);
			_entityTarget.RemoveDamageMultiplier(Keyword.fBrightDamageAmplifier, DamageType.Radiant);
		}
		#endregion
	}
}
