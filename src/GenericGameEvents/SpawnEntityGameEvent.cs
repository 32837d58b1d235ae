/*
 * Asks the configured single-entity spawner to spawn its entity; interactor and owner are unused,
 * and a missing spawner is skipped.
 */
using ELLEDEX.Entities;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class SpawnEntityGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private SingleEntitySpawner m_entitySpawner = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_entitySpawner == null)
                return;

            m_entitySpawner.SpawnEntity();
        }
    }
}
