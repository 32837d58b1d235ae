/*
 * Broadcasts the configured boss data sheet and remove flag through a static event, leaving
 * listeners to apply them.
 */
using ELLEDEX.Entities;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class SetArenaBossGameEvent : GenericGameEventBase
    {
        public static event Action<GameObject, EntityDataSheet, bool> s_SetArenaBossEvent = null;

        [SerializeField] 
        private bool m_bRemoveBoss = false;
        [SerializeField]
        private EntityDataSheet m_bossDataSheet = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // The owner, not the interactor, is passed first; it may be null because the parameter
            // is optional.
            s_SetArenaBossEvent?.Invoke(_goEventOwner, m_bossDataSheet, m_bRemoveBoss);
        }
    }
}
