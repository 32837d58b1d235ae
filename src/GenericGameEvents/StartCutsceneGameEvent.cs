/*
 * Puts the game into cutscene mode. It pushes an input rule set that disables player controls,
 * hides the in-game HUD, turns off AI agents globally, and makes player entities undamageable,
 * then raises a static start notification. The static method can be called without an event
 * instance, and StopCutsceneGameEvent.StopCutscene reverses each of these steps.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.InputUtils;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class StartCutsceneGameEvent : GenericGameEventBase
    {
        public static event Action OnStartCutscene;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            StartCutscene(_goInteractor);
        }

        /// <summary>
        /// _goInteractor is only forwarded to the HUD blocker event and may be null.
        /// </summary>
        public static void StartCutscene(GameObject _goInteractor = null)
        {
            // Disable player input during cutscenes
            RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.None);
            // Disable ingame hud during cutscenes
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(new IngameHudVisibilityBlockerEvent(_goInteractor, _bBlockVisibility: true));
            // Disable all ai agent behaviours (behavior trees)
            EntityAIAgent.s_bAIEnabled = false;
            // Make all player entities invulnerable
            EntityPossessionManager.Instance.SetPlayerEntitiesUndamageable(true);

            // Listeners run after all cutscene state has been applied.
            OnStartCutscene?.Invoke();
        }
    }
}
