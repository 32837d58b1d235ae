/*
 * Gives derived entity tasks serialized completion and failure condition lists, built with false
 * and true respectively, which they evaluate and dispose.
 */
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.TaskSystem;
using UnityEngine;

namespace ELLEDEX.Entities.Tasks
{
	public abstract class EntityTaskBase_SO : TaskBase_SO
	{
		#region Fields
		[SerializeField]
		protected EntityDataConditionList m_completionCondition = new(false);
		[SerializeField]
		protected EntityDataConditionList m_failureCondition = new(true);
		#endregion Fields
	}
}
