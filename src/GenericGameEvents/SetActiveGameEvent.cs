/*
 * Sets the referenced GameObject active or inactive according to the configured flag; a missing
 * reference makes activation a no-op, and interactor and owner are ignored.
 */
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class SetActiveGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private bool m_bSetActive = false;
        [SerializeField]
        private GameObject m_goReference = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if(m_goReference != null)
            {
                m_goReference.SetActive(m_bSetActive);
            }
        }
    }
}
