/*
 * Unlocks its milestone when every collection item is unlocked. If that is already true at start,
 * it unlocks at once; otherwise it waits for the save data's all-items event.
 */
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
	public class AchievementListenerCollectionCompleted : AchievementListenerBase
	{
		[SerializeField] private ProgressionMilestoneBase_SO m_collectionCompleted;
		
		protected override bool bCanStartListener()
		{
			return !PlayerProgression.ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_collectionCompleted);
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
			// In the already-complete case, no handler is added; the later RemoveListener call
			// only removes a delegate that was never added.
			if (PlayerProgression.ProgressionSaveData.bCheckAllCollectionItemsUnlocked())
			{
				PlayerProgression.ProgressionSaveData.bUnlockProgressionMilestone(m_collectionCompleted);
			}
			else
			{
				PlayerProgression.ProgressionSaveData.OnAllCollectionItemsUnlocked += OnAllCollectionItemsUnlocked;
			}
		}
		
		private void OnAllCollectionItemsUnlocked()
		{
			PlayerProgression.ProgressionSaveData.bUnlockProgressionMilestone(m_collectionCompleted);
			StopListener(); //Stop lsitener after achievement unlock
		}

		protected override void RemoveListener()
		{
			PlayerProgression.ProgressionSaveData.OnAllCollectionItemsUnlocked -= OnAllCollectionItemsUnlocked;
		}
	}
}
