/*
 * Broadcasts a static notification that the tutorial is being entered whenever the event fires.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.InputUtils;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class EnterTutorialGameEvent : GenericGameEventBase
    {
        public static event Action OnEnterTutorial;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            OnEnterTutorial?.Invoke();
            // Every subscriber is removed after the single invoke, so a listener hears at most one
            // activation and must subscribe again to hear the next one.
            OnEnterTutorial = null;
        }
    }
}
