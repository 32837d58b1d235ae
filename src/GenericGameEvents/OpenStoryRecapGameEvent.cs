/*
 * Forwards activation to the static OnInvoke event; with no subscribers, activation does nothing.
 */
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class OpenStoryRecapGameEvent : GenericGameEventBase
    {
        public static event Action OnInvoke = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            OnInvoke?.Invoke();
        }
    }
}
