/*
 * Sends an IngameHudVisibilityBlockerEvent with the interactor through the general event manager;
 * the visible flag is inverted first, so true passes false.
 */
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class SetIngameHudVisualStateGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private bool m_bVisible = true;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(new IngameHudVisibilityBlockerEvent(_goInteractor, !m_bVisible));
        }
    }
}
