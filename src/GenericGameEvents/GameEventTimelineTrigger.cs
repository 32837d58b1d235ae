/*
 * Starts a GameEventTimeline when the GenericTrigger on the same object reports it became active,
 * passing the object that changed it as the interactor. With start-once enabled, only the first
 * activation starts the timeline. When the trigger accepts only player entities, the interactor is
 * replaced by the GameObject of the entity found through its collision handler.
 */
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GenericSceneObjects;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [RequireComponent(typeof(GenericTrigger))]
    public class GameEventTimelineTrigger : MonoBehaviour
    {
        [Tooltip("If true, the Timeline will only be started once when the Trigger is activated. Subsequent activations won't start it.")]
        [SerializeField]
        private bool m_bStartOnceOnly = true;

        [SerializeField]
        private GenericTrigger m_trigger = null;
        [SerializeField]
        private GameEventTimeline m_timeline = null;

        private bool m_bStartedOnce = false;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor, filling in the
        /// trigger from this GameObject.
        /// </summary>
        private void Reset()
        {
            m_trigger = GetComponent<GenericTrigger>();
        }

        private void OnDestroy()
        {
            // Matches the subscription made in Awake.
            m_trigger.OnTriggerStateChanged -= OnTriggerStateChanged;
        }

        private void Awake()
        {
            m_trigger.OnTriggerStateChanged += OnTriggerStateChanged;
        }

        private void OnTriggerStateChanged(bool _bTriggerActive, GameObject _goChangedBy)
        {
            if (!_bTriggerActive)
                return;

            if (!m_bStartedOnce || !m_bStartOnceOnly)
            {
                if (m_trigger.bOnlyPlayerEntities)
                {
                    // If the object has no EntityCollisionHandler, the whole expression yields
                    // null and the timeline gets a null interactor.
                    _goChangedBy = _goChangedBy.GetComponent<EntityCollisionHandler>()?.Entity.gameObject;
                }

                StartTimeline(_goChangedBy);
            }
        }

        private void StartTimeline(GameObject _goInteractor)
        {
            // Set even when the timeline ignores the start because it is already playing.
            m_bStartedOnce = true;
            m_timeline.StartPlayback(_goInteractor);
        }
    }
}
