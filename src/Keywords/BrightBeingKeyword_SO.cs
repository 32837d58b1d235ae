/*
 * A keyword asset that adds two damage multipliers to its target. fDarkDamageAmplifier is tied to
 * Occult and fBrightDamageReduction to Radiant. Removal calls RemoveDamageMultiplier with the same
 * field values and damage types.
 */
using UnityEngine;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "BrightBeingKeyword", menuName = "Entities/Keywords/BrightBeing")]
	public class BrightBeingKeyword : KeywordBase
	{
		#region FIELDS
		/// <summary>
		/// Min(0) keeps inspector values non-negative; the default is 2.
		/// </summary>
		[SerializeField, Min(0)] private float m_fDarkDamageAmplifier = 2f;

		/// <summary>
		/// Defaults to 0.5, also limited to non-negative values.
		/// </summary>
		[SerializeField, Min(0)] private float m_fBrightDamageReduction = 0.5f;
		#endregion

		#region PROPERTIES
		public float fDarkDamageAmplifier => m_fDarkDamageAmplifier;

		public float fBrightDamageReduction => m_fBrightDamageReduction;
		#endregion

		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new BrightBeingKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class BrightBeingKeywordImplementation : KeywordImplementation<BrightBeingKeyword>
	{
		#region CONSTRUCTORS
		public BrightBeingKeywordImplementation(BrightBeingKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region METHODS
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			// Each multiplier is paired with a damage type; removal repeats these exact pairs.
			_entityTarget.AddDamageMultiplier(Keyword.fDarkDamageAmplifier, DamageType.Occult);
			_entityTarget.AddDamageMultiplier(Keyword.fBrightDamageReduction, DamageType.Radiant);
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			// Re-reads the asset fields, so the values passed match apply's only if the asset is
			// unchanged in between.
			_entityTarget.RemoveDamageMultiplier(Keyword.fDarkDamageAmplifier, DamageType.Occult);
			_entityTarget.RemoveDamageMultiplier(Keyword.fBrightDamageReduction, DamageType.Radiant);
		}
		#endregion
	}
}
