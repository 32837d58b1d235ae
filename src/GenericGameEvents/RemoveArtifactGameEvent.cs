/*
 * Removes one configured artifact from the interacting player and records the change as coming
 * from a game event.
 */
using ELLEDEX.Artifacts;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class RemoveArtifactGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private ArtifactData m_artifact = null;

        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (_goInteractor == null)
            {
                return;
            }

            // GetComponent searches only the interactor object itself, not its parents or
            // children.
            Entity entity = _goInteractor.GetComponent<Entity>();
            if (entity == null)
            {
                return;
            }

            // The pattern match both filters and casts: a null controller or any non-player
            // controller ends activation here.
            if (entity.EntityController is not PlayerEntityController playerEntityController)
            {
                return;
            }

            playerEntityController.RemoveArtifact(m_artifact, ArtifactChangeSource.GameEvent);
        }

        #endregion Methods
    }
}
