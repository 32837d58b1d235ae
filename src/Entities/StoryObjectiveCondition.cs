/*
 * A condition on whether a story objective is currently running, checked again each time any
 * objective starts or finishes.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.World.Story;

namespace ELLEDEX.Entities
{
	public class StoryObjectiveCondition : EntityDataConditionBase<IsComparer, StoryObjective_SO>
	{
		protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
		{
			// Is needs the objective to be running, any other value needs it not to be.
			return StoryStateHandler.bIsStoryObjectiveActive(m_eTCompareValue) == (m_eTComparer == IsComparer.Is);
		}

		protected override void StartEventListener()
		{
			// Any objective start or finish triggers a new check, not only changes to
			// m_eTCompareValue.
			StoryStateHandler.OnStoryObjectiveStarted += OnStoryObjectiveStarted;
			StoryStateHandler.OnStoryObjectiveFinished += OnStoryObjectiveFinished;
		}

		void OnStoryObjectiveStarted(StoryObjective_SO _storyObjectiveSO)
		{
			UpdateEventBasedConditionMetState();
		}

		void OnStoryObjectiveFinished(StoryObjective_SO _storyObjectiveSO)
		{
			UpdateEventBasedConditionMetState();
		}

		protected override void StopEventListener()
		{
			// Removes the same handlers added in StartEventListener; without this call the
			// condition would stay subscribed to the static events.
			StoryStateHandler.OnStoryObjectiveStarted -= OnStoryObjectiveStarted;
			StoryStateHandler.OnStoryObjectiveFinished -= OnStoryObjectiveFinished;
		}

		/// <summary>
		/// Returns an empty message data object, so no specific block text is supplied.
		/// </summary>
		public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) =>
			new EffectBlockMessageData();
	}
}
