/*
 * Activates or deactivates the interactor GameObject itself according to the configured flag; a
 * null interactor is ignored.
 */
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class SetInteractorActiveGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private bool m_bSetActive = false;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if(_goInteractor != null)
            {
                _goInteractor.SetActive(m_bSetActive);
            }
        }
    }
}
