/*
 * Game event that starts an interaction on an assigned Interactable on behalf of the activating
 * object, first resolving that object to an Entity.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Interactables;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.Encounter;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [System.Serializable]
    public class StartInteractionGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private Interactable m_interactable;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_interactable == null)
            {
                return;
            }
            
            Entity entity;
            EntityCollisionHandler entityCollisionHander;
            
            // The interactor may be the entity itself or an object holding an
            // EntityCollisionHandler; in the second case the handler's Entity is used.
            if (!_goInteractor.TryGetComponent(out entity))
            {
                if (_goInteractor.TryGetComponent(out entityCollisionHander))
                {
                    entity = entityCollisionHander.Entity;
                }
            }

            // Neither component was found, so there is no entity to start the interaction with.
            if (entity == null)
            {
                return;
            }

            m_interactable.StartInteraction(entity, null);
        }
    }
}
