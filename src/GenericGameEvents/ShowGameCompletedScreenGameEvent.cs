/*
 * Raises the static OnShowScreen event on activation; without listeners, nothing happens.
 */
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class ShowGameCompletedScreenGameEvent : GenericGameEventBase
    {
        public static event Action OnShowScreen = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            OnShowScreen?.Invoke();
        }
    }
}
