/*
 * Sets the health of the entity currently held by the configured spawner to a percentage,
 * converting the 0 to 100 inspector value into a fraction.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class SetEntityHealthGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private SingleEntitySpawner m_singleEntitySpawner = null;

        [SerializeField, Min(0), Tooltip("Range from 0-100 in percent")]
        private float m_fRelativeHealth = 0.0f;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            Entity entity = m_singleEntitySpawner.SpawnedEntity;
            if(entity == null)
                return;

            // Example: 25 becomes 0.25 and 100 becomes 1; zero passes 0. Nothing happens when the
            // spawner holds no entity.
            entity.SetRelativeHealth(m_fRelativeHealth == 0.0f ? 0f : m_fRelativeHealth / 100f);
        }
    }
}
