/*
 * Spins the arena center transform at a fixed rate while rotation is allowed. With no encounter
 * assigned, it rotates from the start and never stops. With an encounter assigned, it starts on
 * that encounter's started event and stops on its completed event.
 */
using UnityEngine;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Encounter
{
    public class EncounterRotationHelper : MonoBehaviour
    {
        [SerializeField]
        private Transform m_tArenaCenter;

        [SerializeField]
        private ELLEDEX.Encounter.Encounter m_encounter;

        [SerializeField]
        private float m_fDegreePerSeconds = 10f;

        /// <summary>
        /// Time for one full turn; for example, 360 / 10 degrees per second = 36 seconds.
        /// </summary>
        private float m_fFullRotationInSeconds
        {
            get
            {
                return 360f / m_fDegreePerSeconds;
            }
        }

        private bool m_bAllowRotation;

        void Awake()
        {
            if (m_encounter != null)
            {
                // If the event manager is absent at this point, no listeners are added and
                // rotation never starts.
                UnityEventManager<EncounterEvent>.Instance?.AddListener<EncounterStartedEvent>(OnEncounterStarted);
                UnityEventManager<EncounterEvent>.Instance?.AddListener<EncounterCompletedEvent>(OnEncounterCompleted);
            }
            
            // Rotation starts enabled only when no encounter is assigned.
            m_bAllowRotation = m_encounter == null;
        }

		private void OnDestroy()
		{
            if (m_encounter != null)
            {
                UnityEventManager<EncounterEvent>.Instance?.RemoveListener<EncounterStartedEvent>(OnEncounterStarted);
                UnityEventManager<EncounterEvent>.Instance?.RemoveListener<EncounterCompletedEvent>(OnEncounterCompleted);
            }
		}

		private void OnEncounterStarted(EncounterStartedEvent _event)
		{
            if (_event.m_encounter == m_encounter)
                m_bAllowRotation = true;
		}

        private void OnEncounterCompleted(EncounterCompletedEvent _event)
        {
            if (_event.m_encounter == m_encounter)
                m_bAllowRotation = false;
        }

		void Update()
		{
			if (m_bAllowRotation)
				m_tArenaCenter.Rotate(Vector3.up, m_fDegreePerSeconds * Time.deltaTime);
		}
	}
}
