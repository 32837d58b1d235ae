/*
 * A keyword asset whose implementation changes no entity state on apply or removal. Any effect
 * comes from other code checking whether an entity has this keyword, the way Airborne checks for
 * Winged.
 */
using UnityEngine;
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "ConductiveKeyword", menuName = "Entities/Keywords/Conductive")]
	public class ConductiveKeyword : KeywordBase
	{
		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new ConductiveKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class ConductiveKeywordImplementation : KeywordImplementation<ConductiveKeyword>
	{
		#region CONSTRUCTORS
		public ConductiveKeywordImplementation(ConductiveKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region METHODS
		/// <summary>
		/// Both overrides are empty, so adding or removing this keyword touches nothing on the
		/// entity.
		/// </summary>
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
		}
		#endregion
	}
}
