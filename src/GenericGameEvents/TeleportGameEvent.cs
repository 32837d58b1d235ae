/*
 * Moves the interactor's transform to the target's position and keeps its rotation; a null
 * interactor or target makes activation do nothing.
 */
using WelroRix.Unity;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class TeleportGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private Transform m_tTarget = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (_goInteractor == null)
                return;

            if (m_tTarget != null)
            {
                _goInteractor.transform.position = m_tTarget.position;
            }
        }
    }
}
