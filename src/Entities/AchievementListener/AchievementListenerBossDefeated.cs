/*
 * Unlocks the milestone mapped to a defeated entity's data sheet. It watches the configured boss
 * encounter, and when that encounter becomes Active it subscribes to entity-defeated events. Each
 * defeat while the game is in the Dungeon state is matched by data sheet against the lookup list.
 * The listener stays registered after an unlock, until it is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using WelroRix.Unity.EventManager;
using ELLEDEX.Encounter;
using ELLEDEX.PlayerProgression;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;

namespace ELLEDEX.Entities.AchievementListener
{
	public class AchievementListenerBossDefeated : AchievementListenerBase
	{
		[SerializeField] private Encounter.Encounter m_bossEncounter;
		/// <summary>
		/// Maps each data sheet to the milestone it unlocks; entities not in the list are ignored.
		/// </summary>
		[SerializeField] List<BossDefeatedAchievementListenerData> m_liBossDefeatedLookUp;

		[System.Serializable]
		public class BossDefeatedAchievementListenerData
		{
			public EntityDataSheet DataSheet => m_dataSheet;
			public ProgressionMilestoneBase_SO Milestone => m_milestone;

			[SerializeField] public EntityDataSheet m_dataSheet;
			[SerializeField] public ProgressionMilestoneBase_SO m_milestone;
		}
		
		/// <summary>
		/// Always starts, even when every mapped milestone is already unlocked.
		/// </summary>
		protected override bool bCanStartListener()
		{
			return true;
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
			if (m_bossEncounter != null)
				m_bossEncounter.OnEncounterStateChanged += OnEncounterStateChanged;
		}
		
		private void OnEncounterStateChanged(Encounter.Encounter _encounter)
		{
			if (_encounter.eEncounterState == Encounter.Encounter.EncounterState.Active) //Listen for boss defeat only if encounter is started
			{
				UnityEventManager<EntityEvent>.Instance?.AddListener<EntityDefeatedEvent>(OnEntityDefeated);
			}
		}

		protected override void RemoveListener()
		{
			if (m_bossEncounter != null)
				m_bossEncounter.OnEncounterStateChanged -= OnEncounterStateChanged;

			// Removed unconditionally, since the encounter may have become Active and added this
			// handler.
			UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityDefeatedEvent>(OnEntityDefeated);
		}

		private void OnEntityDefeated(EntityDefeatedEvent _event)
		{
			if (GameState.GameStateManager.eGameState != GameState.GameStateManager.GameState.Dungeon)
				return;
			
			//Find matching entity
			BossDefeatedAchievementListenerData achievementData = m_liBossDefeatedLookUp.FirstOrDefault(x =>
				x.m_dataSheet == _event.m_entitySender.DataSheet);

			if (achievementData == null)
				return;

			PlayerProgression.ProgressionSaveData.bUnlockProgressionMilestone(achievementData.Milestone);
		}
	}
}
