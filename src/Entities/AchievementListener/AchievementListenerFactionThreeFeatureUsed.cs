/*
 * Unlocks its milestone the first time an entity-keywords-changed event carries the configured
 * companion keyword, then stops listening. It does not start if the milestone is already unlocked.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Keywords;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{

	public class AchievementListenerFactionThreeFeatureUsed : AchievementListenerBase
	{
		[SerializeField] private ProgressionMilestoneBase_SO m_factioThreeFeatureUsedMilestone;
		[SerializeField] private CompanionKeyword m_companionKeyword;

		protected override bool bCanStartListener()
		{
			return !PlayerProgression.ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_factioThreeFeatureUsedMilestone);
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
			UnityEventManager<EntityEvent>.Instance.AddListener<EntityKeywordsChangedEvent>(OnEntityKeywordsChanged);
		}

		private void OnEntityKeywordsChanged(EntityKeywordsChangedEvent _event)
		{
			// Events without application data or a keyword cannot match and are skipped.
			if (_event.m_applicationData == null || _event.m_applicationData.m_keyword == null)
				return;

			// Matches by reference to the configured keyword asset.
			if (_event.m_applicationData.m_keyword == m_companionKeyword)
			{
				OnCompanionKeywordApplied();
			}
		}

		protected override void RemoveListener()
		{
			UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityKeywordsChangedEvent>(OnEntityKeywordsChanged);

		}

		private void OnCompanionKeywordApplied()
		{
			PlayerProgression.ProgressionSaveData.bUnlockProgressionMilestone(m_factioThreeFeatureUsedMilestone);
			StopListener();
		}
	}
}
