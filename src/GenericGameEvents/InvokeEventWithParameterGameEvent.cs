/*
 * Fires a UnityEvent<GameObject> set up in the inspector on each activation, passing the
 * interacting GameObject to its listeners.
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
    public class InvokeEventWithParameterGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private UnityEvent<GameObject> m_event = new UnityEvent<GameObject>();

        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // The interactor is forwarded as given, so listeners must cope with a null argument.
            m_event?.Invoke(_goInteractor);
        }

        /// <summary>
        /// Only removes listeners added from code; persistent inspector listeners stay attached.
        /// </summary>
        public void ClearListeners()
        {
            m_event.RemoveAllListeners();
        }

        #endregion Methods

    }
}
