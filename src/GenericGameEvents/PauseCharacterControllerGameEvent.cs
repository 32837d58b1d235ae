/*
 * Sets the pause flag on the interacting entity's character controller to a serialized value, so
 * the same event type can either pause or resume it.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class PauseCharacterControllerGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private bool m_bPause = false;

        #endregion Variables

        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            EntityCharacterController entityState = GetEntitySubComponent<EntityCharacterController>(_goInteractor);
            // Interactors without this controller are ignored.
            if(entityState != null)
            {
                entityState.bPause = m_bPause;
            }
        }
        #endregion
    }
}
