/*
 * Sends a ClearCameraFollowTargetsEvent carrying the interactor on the general game event channel
 * and changes nothing else.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class ClearCameraFollowTargetsGameEvent : GenericGameEventBase
    {
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(new ClearCameraFollowTargetsEvent(_goInteractor));
        }
    }
}
