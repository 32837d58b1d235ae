/*
 * An entity data condition that checks whether a story sequence is active, evaluated again
 * whenever the active sequence changes.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.World.Story;

namespace ELLEDEX.Entities
{
	public class HasActiveStorySequenceCondition : EntityDataConditionBase<HasComparer, VoidComparer>
	{
		protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
		{
			// True when an active sequence exists and the comparer is Has, or when none exists and
			// the comparer is anything else.
			return (StoryStateHandler.ActiveStorySequence != null) == (m_eTComparer == HasComparer.Has);
		}

		protected override void StartEventListener()
		{
			// Subscribes to a static event, which keeps this condition reachable until
			// StopEventListener unsubscribes it.
			StoryStateHandler.OnActiveStorySequenceChanged += OnActiveStorySequenceChanged;
		}

		void OnActiveStorySequenceChanged(StorySequence_SO _activeStorySequenceSO)
		{
			UpdateEventBasedConditionMetState();
		}

		protected override void StopEventListener()
		{
			StoryStateHandler.OnActiveStorySequenceChanged -= OnActiveStorySequenceChanged;
		}

		public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) =>
			new EffectBlockMessageData();
	}
}
