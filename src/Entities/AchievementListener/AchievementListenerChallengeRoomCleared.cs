/*
 * Unlocks its milestone the first time a combat encounter of the Challenge subtype completes in
 * the Dungeon state. It does not start at all if the milestone is already unlocked, and it
 * unsubscribes right after unlocking.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Encounter;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
	public class AchievementListenerChallengeRoomCleared : AchievementListenerBase
	{
		[SerializeField] private ProgressionMilestoneBase_SO m_challengeRoomClearedMilestone;
		
		protected override bool bCanStartListener()
		{
			return !PlayerProgression.ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_challengeRoomClearedMilestone);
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
			UnityEventManager<EncounterEvent>.Instance?.AddListener<EncounterCompletedEvent>(OnEncounterCompletedEvent);

		}

		protected override void RemoveListener()
		{
			UnityEventManager<EncounterEvent>.Instance?.RemoveListener<EncounterCompletedEvent>(OnEncounterCompletedEvent);
		}

		private void OnEncounterCompletedEvent(EncounterCompletedEvent _event)
		{
			if (GameState.GameStateManager.eGameState != GameState.GameStateManager.GameState.Dungeon)
				return;

			// Only combat encounters of the Challenge subtype count; other completions leave the
			// listener waiting.
			if (_event.m_encounter.eEncounterType == Encounter.Encounter.EncounterType.Combat && _event.m_encounter.eCombatEncounterSubType == Encounter.Encounter.CombatEncounterSubType.Challenge)
			{
				PlayerProgression.ProgressionSaveData.bUnlockProgressionMilestone(m_challengeRoomClearedMilestone);
				// Unsubscribes at once, so later completions do nothing.
				StopListener();
			}
		}
	}
}
