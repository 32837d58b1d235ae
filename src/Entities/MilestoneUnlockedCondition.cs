/*
 * A condition on whether a progression milestone is unlocked in the save data, refreshed whenever
 * any milestone is unlocked or removed.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.PlayerProgression;
using System;

namespace ELLEDEX.Entities
{
	public class MilestoneUnlockedCondition : EntityDataConditionBase<IsComparer, ProgressionMilestoneBase_SO>
	{
		/// <summary>
		/// Overridden to false; the check reads global save data and never uses the target or
		/// source entity.
		/// </summary>
		protected override bool bNeedsEventListenerTarget => false;

		protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
		{
			// With no milestone assigned, the condition always counts as met, whatever the
			// comparer.
			if (m_eTCompareValue == null)
				return true;

			bool bIsTrue;
			switch (m_eTComparer) {
				case IsComparer.Is:
					bIsTrue = ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_eTCompareValue);
					break;
				case IsComparer.IsNot:
					bIsTrue = !ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_eTCompareValue);
					break;
				// Only Is and IsNot are handled; any other comparer value throws.
				default: throw new ArgumentOutOfRangeException(nameof(m_eTComparer));
			}

			return bIsTrue;
		}

		protected override void StartEventListener()
		{
			ProgressionSaveData.OnProgressionMilestoneUnlocked += OnProgressionMilestoneStateChanged;
			// Both unlock and removal run the check again, since either can flip the result;
			// StopEventListener removes the same two handlers.
			ProgressionSaveData.s_onProgressionMilestoneRemoved += OnProgressionMilestoneStateChanged;
		}

		void OnProgressionMilestoneStateChanged(ProgressionMilestoneBase_SO _progressionMilestone)
		{
			UpdateEventBasedConditionMetState();
		}

		protected override void StopEventListener()
		{
			ProgressionSaveData.OnProgressionMilestoneUnlocked -= OnProgressionMilestoneStateChanged;
			ProgressionSaveData.s_onProgressionMilestoneRemoved -= OnProgressionMilestoneStateChanged;
		}

		public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) =>
			new EffectBlockMessageData();
	}
}
