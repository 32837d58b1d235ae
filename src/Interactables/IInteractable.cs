/*
 * Contract for things an entity can interact with: priority and prompt text, press and release
 * calls, hint position, rumble, VFX and animation options, a charge time, whether casting allows
 * it, and an event asking for the prompt to be refreshed.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Interactables {
    public interface IInteractable {
        public delegate void InteractionFinishedEvent();

        int iInteractionPriority { get; }
        
        string strActivationPrompt { get; }

        /// <summary>
        /// Takes an optional callback of the nested InteractionFinishedEvent delegate, null by
        /// default.
        /// </summary>
        void IOnInteractionDown(Entity _entity, InteractionFinishedEvent _onFinishedCallback = null);
        void IOnInteractionUp();
        UnityEngine.Vector3 v3GetInteractionHintPosition();
        bool bUseContinuousInteractionVFX();
        bool bUseRumble { get; }
        bool bUseHoldInteractionRumble { get; }
        float fInteractionChargeTime { get; }
        bool bInteractionAllowedDuringCasting { get; }
        bool bPlayInteractionAnimation {  get; }
        event System.Action<IInteractable> UpdateInteractionPrompt;
    }
}
