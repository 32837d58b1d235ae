/*
 * Resets one health type, either on the interacting entity or, when m_bPlayerEntities is set, on
 * every active player entity and optionally their companions.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class ResetEntityHealthGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private EntityHealth.HealthType m_eHealthType = EntityHealth.HealthType.All;
        [SerializeField] private bool m_bPlayerEntities = false;
        /// <summary>
        /// Only takes effect in player mode, and only for players whose controller has a companion
        /// entity.
        /// </summary>
        [SerializeField] private bool m_bRestoreCompanions = false;
        #endregion Variables

        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // Player mode ignores the interactor and returns right after, so the interactor's own
            // health is reset only if it is one of the active players.
            if(m_bPlayerEntities)
            {
                ResetPlayerHealth();
                return;
            }

            if (_goInteractor == null)
            {
                return;
            }

            // Interactors without an Entity component are skipped silently.
            Entity resetEntity = _goInteractor.GetComponent<Entity>();
            if (resetEntity == null)
            {
                return;
            }

            resetEntity.ResetEntityHealth(m_eHealthType);
        }

        private void ResetPlayerHealth()
        {
            foreach(Entity entity in EntityManager.Instance.liActivePlayerEntities)
            {
                entity.ResetEntityHealth(m_eHealthType);

                // A companion is reset only when this flag is set and the player controller
                // reports a companion.
                if(m_bRestoreCompanions && entity.PlayerEntityController.CompanionEntity != null)
                {
                    entity.PlayerEntityController.CompanionEntity.ResetEntityHealth(m_eHealthType);
                }
            }
        }
        #endregion
    }
}
