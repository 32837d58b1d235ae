/*
 * Destroys one serialized GameObject when the event fires; the interactor and owner arguments are
 * not used.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class DestroyGameObjectGameEvent : GenericGameEventBase
    {
        #region
        [SerializeField] private GameObject m_goObjectToDestroy = null;

        #endregion

        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if(m_goObjectToDestroy != null)
            {
                // Unity's Destroy removes the object at the end of the current frame, not
                // immediately.
                GameObject.Destroy(m_goObjectToDestroy);
            }
        }
        #endregion
    }
}
