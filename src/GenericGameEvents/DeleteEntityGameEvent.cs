/*
 * When triggered, permanently removes the entity the bound SingleEntitySpawner has spawned.
 * Respawning is blocked first, then the entity is destroyed with the Delete reason.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class DeleteEntityGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private SingleEntitySpawner m_entitySpawner = null;

        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // If there is no spawner or no live spawned entity, activation does nothing.
            if(m_entitySpawner != null && m_entitySpawner.SpawnedEntity != null)
            {
                // Respawn is blocked before the destroy call, so the spawner already holds that
                // state when the entity goes away.
                m_entitySpawner.BlockRespawn();
                m_entitySpawner.SpawnedEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Delete), true);
            }
        }

        #endregion Methods
    }
}
