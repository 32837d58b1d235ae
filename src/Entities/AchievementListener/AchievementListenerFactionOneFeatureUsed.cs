/*
 * Unlocks its milestone on the first pickup of a Consumable drop, then stops listening. It does
 * not start if the milestone is already unlocked.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DropFramework;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
	public class AchievementListenerFactionOneFeatureUsed : AchievementListenerBase
	{
		[SerializeField] private ProgressionMilestoneBase_SO m_factionOneFeatureUsedMilestone;

		protected override bool bCanStartListener()
		{
			return !PlayerProgression.ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_factionOneFeatureUsedMilestone);
		}

		protected override void StartListener()
		{
			base.StartListener();
		}

		protected override void StopListener()
		{
			base.StopListener();
		}

		protected override void AddListener()
		{
			UnityEventManager<DropEvent>.Instance?.AddListener<DropPickUpEvent>(OnDropPickedUp);

		}

		protected override void RemoveListener()
		{
			UnityEventManager<DropEvent>.Instance?.RemoveListener<DropPickUpEvent>(OnDropPickedUp);
		}
		
		private void OnDropPickedUp(DropPickUpEvent _event)
		{
			// Other drop types are ignored and the listener stays registered.
			if (_event.m_eDropType == DropEntry.DropType.Consumable)
			{
				PlayerProgression.ProgressionSaveData.bUnlockProgressionMilestone(m_factionOneFeatureUsedMilestone);
				StopListener();
			}
		}
	}
}
