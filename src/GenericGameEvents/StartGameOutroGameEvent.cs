/*
 * Raises the static OnStartOutro event and hands listeners a callback that fires the configured
 * events once the loading screen is active. Interactor and owner are cached at activation so this
 * callback, run later by a listener, can pass them on.
 */
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class StartGameOutroGameEvent : GenericGameEventBase
    {
        [SerializeReference]
        private GenericGameEventBase[] m_arInvokeEventsOnLoadingScreenActive = null;

        public static event Action<Action> OnStartOutro = null;

        /// <summary>
        /// A second activation before the callback runs overwrites these values.
        /// </summary>
        private GameObject m_goInteractorCache = null;
        private GameObject m_goEventOwnerCache = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            m_goInteractorCache = _goInteractor;
            m_goEventOwnerCache = _goEventOwner;

            // Without a listener the callback is never run and the cache stays filled.
            OnStartOutro?.Invoke(InvokeLoadingScreenEvents);
        }

        private void InvokeLoadingScreenEvents()
        {
            if (m_arInvokeEventsOnLoadingScreenActive == null)
                return;

            for (int i = 0; i < m_arInvokeEventsOnLoadingScreenActive.Length; i++)
            {
                var gameEvent = m_arInvokeEventsOnLoadingScreenActive[i];
                if (gameEvent == null)
                    continue;

                gameEvent.OnActivation(m_goInteractorCache, m_goEventOwnerCache);
            }

            // Cleared only after every event has run.
            m_goInteractorCache = null;
            m_goEventOwnerCache = null;
        }
    }
}
