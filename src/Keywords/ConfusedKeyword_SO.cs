/*
 * A keyword that stops an AI agent from targeting and clears its current target. Removal allows
 * targeting again but does not restore the cleared target. Entities without an AI agent are left
 * untouched.
 */
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "ConfusedKeyword", menuName = "Entities/Keywords/Confused")]
	public class ConfusedKeyword : KeywordBase
	{
		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new ConfusedKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class ConfusedKeywordImplementation : KeywordImplementation<ConfusedKeyword>
	{
		#region CONSTRUCTORS
		public ConfusedKeywordImplementation(ConfusedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region METHODS
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			// Entities without an AI agent return here on both apply and removal.
			if (_entityTarget.bTryGetSubComponent(out EntityAIAgent agent) == false)
			{
				return;
			}

			// Targeting is disabled before the target is cleared.
			agent.bTargetingAllowed = false;
			agent.SetEntityTarget(null);
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			if (_entityTarget.bTryGetSubComponent(out EntityAIAgent agent) == false)
			{
				return;
			}

			// Only re-allows targeting; the target cleared at apply stays cleared.
			agent.bTargetingAllowed = true;
		}
		#endregion
	}
}
