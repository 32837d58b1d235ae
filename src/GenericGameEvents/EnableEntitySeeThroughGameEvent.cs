/*
 * Switches the see-through highlight of the interacting entity's visuals on or off, according to a
 * serialized flag.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class EnableEntitySeeThroughGameEvent : GenericGameEventBase
    {
        #region VariablesForInspectorBinding

        [SerializeField] private bool m_bEnable = false;
        #endregion Variables

        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // GetEntitySubComponent comes from the base class; if it returns null for this
            // interactor, the event does nothing.
            EntityVisualComponent entityVisual = GetEntitySubComponent<EntityVisualComponent>(_goInteractor);
            if (entityVisual != null)
            {
                entityVisual.Visuals.EnableHighlightSeeThrough(m_bEnable);
            }
        }
        #endregion Methods
    }
}
