/*
 * Turns look-at on or off on the interactor's entity visual component, and does nothing if there
 * is none.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class SetLookAtEnabledGameEvent : GenericGameEventBase
    {
        [SerializeField] bool m_bEnable;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            var visualComponent = GetEntitySubComponent<EntityVisualComponent>(_goInteractor);

            if (visualComponent == null)
            {
                return;
            }

            // The call takes a disable flag, so the serialized enable value is inverted.
            visualComponent.DisableLookAt(!m_bEnable);
        }
    }
}
