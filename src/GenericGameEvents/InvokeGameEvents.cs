/*
 * Fires a configured list of game events from a GameObject. Depending on m_eTiming, this happens
 * automatically in Awake or Start, or only when something calls InvokeEvents. Each non-null event
 * receives the optional interactor, and this GameObject as its owner.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class InvokeGameEvents : SerializedMonoBehaviour
    {
        [UnityEngine.Tooltip("Optional: The GameObject that will be used as Interactor for certain events.")]
        [UnityEngine.SerializeField] private GameObject m_goOptionalInteractor;
        [UnityEngine.SerializeField] private Timing m_eTiming;

        [OdinSerialize] private GenericGameEventBase[] m_arEvents;

        //---------------------------------------------------------------------
        #region Private Functions

        private void Awake()
        {
            if (m_eTiming == Timing.Awake)
                InvokeEvents();
        }

        private void Start()
        {
            if (m_eTiming == Timing.Start)
                InvokeEvents();
        }
        #endregion

        //---------------------------------------------------------------------
        #region Public Functions

        public void InvokeEvents()
        {
            if (m_arEvents == null)
                return;

            int iNumEvents = m_arEvents.Length;
            for (int i = 0; i < iNumEvents; i++)
            {
                GenericGameEventBase ev = m_arEvents[i];
                // The interactor is passed as is, so events get null when it is left unassigned.
                if (ev != null)
                    ev.OnActivation(m_goOptionalInteractor, gameObject);
            }
        }
        #endregion

        //---------------------------------------------------------------------
        #region Enums
        enum Timing
        {
            Awake,
            Start,
            /// <summary>
            /// Neither Awake nor Start acts on External, so with this timing the events fire only
            /// through explicit calls to InvokeEvents.
            /// </summary>
            External,
        }
        #endregion
    }
}
