/*
 * Unlocks a milestone when the player completes two secret encounters within a single level in the
 * Dungeon state. Two handlers share a per-level counter: game-state changes reset it when a level
 * is entered, and completed-encounter events increment it for secret encounters. The listener may
 * start only while the milestone is locked, and it calls StopListener after the unlock.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Encounter;
using ELLEDEX.GameState;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
    public class AchievementListenerSecretsSolved : AchievementListenerBase
    {
        [SerializeField] private ProgressionMilestoneBase_SO m_secretsSolvedMilestone = null;
        
        /// <summary>
        /// Number of secrets completed in the current level. Only OnGameStateChanged resets it.
        /// </summary>
        private int m_iSolvedSecrets = 0;
        
        
        
        protected override bool bCanStartListener()
        {
            return !ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_secretsSolvedMilestone);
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
            GameStateManager.OnGameStateChanged += OnGameStateChanged;
            
            MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance?.AddListener<EncounterCompletedEvent>(OnEncounterCompletedEvent);
        }
        
        private void OnGameStateChanged(GameStateManager.GameState _eGameState)
        {
            // The counter is reset on both TransitionToLevel and StartLevel, so secrets from an
            // earlier level never count toward the current one.
            if(_eGameState == GameStateManager.GameState.TransitionToLevel || _eGameState == GameStateManager.GameState.StartLevel)
            {
                m_iSolvedSecrets = 0;
            }
        }

        protected override void RemoveListener()
        {
            GameStateManager.OnGameStateChanged -= OnGameStateChanged;
            
            MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance?.RemoveListener<EncounterCompletedEvent>(OnEncounterCompletedEvent);
        }

        private void OnEncounterCompletedEvent(EncounterCompletedEvent _event)
        {
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
                return;
            
            if (_event.m_encounter.eEncounterType != Encounter.Encounter.EncounterType.Secret)
                return;

            m_iSolvedSecrets++;

            // The first secret completion in a level makes the count 1 and does nothing; the
            // second makes it 2 and unlocks the milestone.
            if (m_iSolvedSecrets > 1)
            {
                ProgressionSaveData.bUnlockProgressionMilestone(m_secretsSolvedMilestone);

                StopListener();
            }
        }
    }
}
