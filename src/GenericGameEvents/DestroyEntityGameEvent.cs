/*
 * Destroys the entity the bound SingleEntitySpawner has spawned and tags it with the Encounter
 * reason. Unlike the delete event, it does not call BlockRespawn.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class DestroyEntityGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private SingleEntitySpawner m_entityToDestroy = null;

        #endregion Variables

        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // If there is no spawner or no live spawned entity, there is nothing to destroy, so
            // activation returns.
            if(m_entityToDestroy == null || m_entityToDestroy.SpawnedEntity == null)
            {
                return;
            }

            m_entityToDestroy.SpawnedEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Encounter), true);
        }

        #endregion Methods
    }
}
