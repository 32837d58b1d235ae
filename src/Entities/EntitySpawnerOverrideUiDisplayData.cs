/*
 * Overrides the UI display data reference on an entity built by the sibling SingleEntitySpawner.
 * Once listening, each EntityInitializedEvent is checked against the spawner's data sheet. The
 * first entity whose data sheet matches gets its DataSheetInstance's UIDisplayDataRef replaced,
 * and the listener is then removed. Listening starts in Awake unless m_bTriggerExternally is set,
 * in which case some caller must invoke StartEventListener.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [RequireComponent(typeof(SingleEntitySpawner))]
    public class EntitySpawnerOverrideUiDisplayData : SerializedMonoBehaviour
    {
        [SerializeField] private SingleEntitySpawner m_entitySpawner = null;
        [SerializeField] private UIDisplayDataAssetReference m_displayDataRef = default;
        [SerializeField, Tooltip("If true, event listening and replacement will not be triggered automatically but externally.")] private bool m_bTriggerExternally = false;

        private void OnDestroy() 
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.RemoveListener<EntityInitializedEvent>(OnEntityInitialized);
        }

        private void Awake()
        {
            if(!m_bTriggerExternally)
            {
                StartEventListener();
            }
        }

        public void StartEventListener()
        {
            // Without a spawner or a valid asset key no listener is registered, so nothing is ever
            // overridden.
            if(m_entitySpawner != null && m_displayDataRef.RuntimeKeyIsValid())
            {
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityInitializedEvent>(OnEntityInitialized);
            }
        }

        private void OnEntityInitialized(EntityInitializedEvent _event)
        {
            // Entities from other spawners or data sheets share the same event channel, so they
            // are filtered out by data sheet identity.
            if(_event.m_entitySender.DataSheet != m_entitySpawner.DataSheet)
            {
                return;
            }

            _event.m_entitySender.DataSheetInstance.UIDisplayDataRef = m_displayDataRef;

            // Unsubscribing here limits the override to one matching entity per StartEventListener
            // call.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityInitializedEvent>(OnEntityInitialized); 
        }
    }
}
