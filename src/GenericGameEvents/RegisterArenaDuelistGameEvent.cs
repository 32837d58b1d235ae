/*
 * Reports, through a static event, a player entity that interacts with this object, together with
 * a flag saying whether it is being registered or unregistered as an arena duelist. Interactors
 * that are not entities, or are not players, are ignored.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ELLEDEX.GenericGameEvents
{
    public class RegisterArenaDuelistGameEvent : GenericGameEventBase
    {
        #region Variables

        public static event Action<Entity, bool> s_registeredArenaDuelistEvent;

        [SerializeField] private bool m_bUnregister = false;

        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if(_goInteractor == null)
            {
                return;
            }

            // TryGetComponent checks only the interactor object itself, so an Entity on a parent
            // or child does not count.
            if (!_goInteractor.TryGetComponent(out Entity entity))
            {
                return;
            }

            if(entity.bIsPlayerEntity)
            {
                // The bool passed is m_bUnregister, so listeners receive true for removal and
                // false for registration.
                s_registeredArenaDuelistEvent?.Invoke(entity, m_bUnregister);
            }
        }

        #endregion Methods

    }
}
