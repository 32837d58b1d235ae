/*
 * Holds one serializable input binding: a Rewired action id plus the update loop and input action
 * event its delegate is tied to. The values come from serialized data or the three-argument
 * constructor and are read-only afterwards.
 */
using System;
using Rewired;
using UnityEngine;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// One input binding: the Rewired action, and the loop and event on which its delegate is
    /// called.
    /// </summary>
    [Serializable]
    public class RewiredInputDelegateData
    {
        /// <summary>
        /// Stays -1 unless serialized data or the other constructor sets it.
        /// </summary>
        [SerializeField]
        private int m_iActionId = -1;

        [SerializeField]
        private UpdateLoopType m_eUpdateLoop = UpdateLoopType.Update;

        [SerializeField]
        private InputActionEventType m_eInputActionEvent = InputActionEventType.Update;

        /// <summary>
        /// Keeps the field defaults: action -1, Update loop, Update event.
        /// </summary>
        public RewiredInputDelegateData()
        {
        }

        public RewiredInputDelegateData(int _iActionId, UpdateLoopType _eUpdateLoop, InputActionEventType _eInputActionEvent)
        {
            m_iActionId = _iActionId;
            m_eUpdateLoop = _eUpdateLoop;
            m_eInputActionEvent = _eInputActionEvent;
        }

        public int iActionId => m_iActionId;

        public UpdateLoopType eUpdateLoop => m_eUpdateLoop;

        public InputActionEventType eInputActionEvent => m_eInputActionEvent;
    }
}
