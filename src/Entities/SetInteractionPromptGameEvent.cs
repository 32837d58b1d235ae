/*
 * Game event that, when activated, replaces the activation prompt of one Inspector-assigned
 * Interactable with a localized string; it ignores the interactor and owner arguments.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Interactables;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.Encounter;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Entities
{
    [System.Serializable]
    public class SetInteractionPromptGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private Interactable m_interactable;
        
        [SerializeField]
        private LocalizedString m_interactionPrompt;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // With no Interactable assigned, activation silently does nothing.
            if (m_interactable == null)
            {
                return;
            }

            m_interactable.SetActivationPrompt(m_interactionPrompt);
        }
    }
}
