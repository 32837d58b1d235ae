/*
 * Interrupts the bound interactable's charge whenever any portal-entered world event is raised. It
 * listens from `Awake` until `OnDestroy`.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.World;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    public class InteractableTeleportationInterruptor : MonoBehaviour
    {
        [SerializeField] private Interactable m_interactable;

        private void Awake()
        {
            MonoBehaviourSingleton<UnityEventManager<WorldEvent>>.Instance.AddListener<PortalEnteredEvent>(OnPortalEnteredEvent);
        }

        private void OnDestroy()
        {
            // The singleton instance may already be gone during teardown, hence the
            // null-conditional.
            MonoBehaviourSingleton<UnityEventManager<WorldEvent>>.Instance?.RemoveListener<PortalEnteredEvent>(OnPortalEnteredEvent);
        }

        private void OnPortalEnteredEvent(PortalEnteredEvent _event)
        {
            m_interactable.TryInterruptInteractionChargeExternal();
        }
    }
}
