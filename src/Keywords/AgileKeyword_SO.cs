/*
 * A keyword asset that switches the agile state on in the target's ability handler when applied
 * and off when removed. Player entities are skipped when bAffectPlayerEntities is false. The
 * implementation instance passes itself as the source on both calls.
 */
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "AgileKeyword", menuName = "Entities/Keywords/Agile")]
	public class AgileKeyword_SO : KeywordBase
	{
		#region FIELDS
		[SerializeField] private bool m_bAffectPlayerEntities = true;
		#endregion

		#region PROPERTIES
		public bool bAffectPlayerEntities => m_bAffectPlayerEntities;
		#endregion

		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new AgileKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class AgileKeywordImplementation : KeywordImplementation<AgileKeyword_SO>
	{
		#region CONSTRUCTORS
		public AgileKeywordImplementation(AgileKeyword_SO _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region METHODS
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			// The same guard appears in removal, so a skipped player is never switched off either
			// and the calls stay paired.
			if (_entityTarget.bIsPlayerEntity && Keyword.bAffectPlayerEntities == false)
			{
				return;
			}

			// Entities without an ability handler are ignored without error.
			if (_entityTarget.bTryGetSubComponent(out EntityAbilityHandler abilityHandler))
			{
				// Passes this instance, the same reference removal will pass.
				abilityHandler.ModifyAgileState(true, this);
			}
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			if (_entityTarget.bIsPlayerEntity && Keyword.bAffectPlayerEntities == false)
			{
				return;
			}

			if (_entityTarget.bTryGetSubComponent(out EntityAbilityHandler abilityHandler))
			{
				abilityHandler.ModifyAgileState(false, this);
			}
		}
		#endregion
	}
}
