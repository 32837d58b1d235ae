/*
 * Leaves cutscene mode by reversing the start steps: it pops the input rule set, unblocks the HUD,
 * re-enables AI agents, and removes player invulnerability, then raises a static stop
 * notification.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.InputUtils;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class StopCutsceneGameEvent : GenericGameEventBase
    {
        public static event Action OnStopCutscene;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            StopCutscene(_goInteractor);
        }

        /// <summary>
        /// Input rules are popped rather than set, so each call pairs with one earlier
        /// StartCutscene push. AI enabling and undamageability are set outright, not restored to
        /// whatever they were before.
        /// </summary>
        public static void StopCutscene(GameObject _goInteractor = null)
        {
            // Enable player input after cutscene
            RewiredControllerManager.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.None);
            // Enable ingame hud after cutscene
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(new IngameHudVisibilityBlockerEvent(_goInteractor, _bBlockVisibility: false));
            // Enable all ai agent behaviours (behavior trees)
            EntityAIAgent.s_bAIEnabled = true;
            // Remove the player entities invulnerability
            EntityPossessionManager.Instance.SetPlayerEntitiesUndamageable(false);

            // Listeners run after normal gameplay state has been restored.
            OnStopCutscene?.Invoke();
        }
    }
}
