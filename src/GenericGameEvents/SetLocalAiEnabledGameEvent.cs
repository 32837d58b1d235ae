/*
 * Sets the local AI flag on the AI agent sub-component of the entity held by the configured
 * spawner, leaving the static AI switch untouched.
 */
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.GenericGameEvents
{
    public class SetLocalAiEnabledGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private SingleEntitySpawner m_entitySpawner = null;
        [SerializeField]
        private bool m_bEnable = false;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // A missing spawner or entity makes activation a no-op.
            if (m_entitySpawner == null || m_entitySpawner.SpawnedEntity == null)
                return;

            // Entities without an EntityAIAgent sub-component are left unchanged.
            if (!m_entitySpawner.SpawnedEntity.bTryGetSubComponent(out EntityAIAgent aiAgent))
                return;

            aiAgent.m_bLocalAIEnabled = m_bEnable;
        }
    }
}
