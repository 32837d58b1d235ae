/*
 * Exposes a UnityEvent set up in the inspector and fires it with no arguments each time the game
 * event activates.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class InvokeEventGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private UnityEvent m_event = new UnityEvent();

        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            m_event?.Invoke();
        }

        /// <summary>
        /// UnityEvent.RemoveAllListeners removes only listeners added from code; persistent
        /// listeners set up in the inspector still fire.
        /// </summary>
        public void ClearListeners()
        {
            m_event.RemoveAllListeners();
        }

        #endregion Methods

    }
}
