/*
 * Raises a static notification that dungeon customization should open; the event holds no state
 * and ignores its arguments.
 */
using ELLEDEX.SaveLoad;
using System;
using UnityEngine;
using WelroRix.Unity;
using ELLEDEX.GameConstants;

namespace ELLEDEX.GenericGameEvents
{
    public class OpenDungeonCustomizationGameEvent : GenericGameEventBase
    {
        #region Variables
        public static event Action s_openDungeonCustomizationEvent;
        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // If no listener is subscribed, activation has no effect.
            s_openDungeonCustomizationEvent?.Invoke();
        }

        #endregion Methods
    }
}
