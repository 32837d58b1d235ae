/*
 * Manages the Interactable through which a defeated entity can be restored. On initialization it
 * waits for the interactable's own initialization and switches its collider off. After defeat, a
 * revivable entity gets the collider switched on, and in the hub it is also registered as a valid
 * entity. RestoreEntity then applies the full revive group in the hub or the plain revive group
 * elsewhere. Before the entity is destroyed, the interactable is reset and the collider is
 * switched off again.
 */
using ELLEDEX.DropFramework;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.Interactables;
using ELLEDEX.InputUtils;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityDefeatedHandler : EntitySubComponent
    {
#region Public Functions

        public override void InitializeSubComponent()
        {
            m_restoreInteractable.OnInteractableInitialized += OnInteractableInitialized;
        }

        private void OnInteractableInitialized()
        {
            m_restoreInteractable.DeactivateCollider(false);
           
            // The handler unsubscribes itself, so the collider is forced off only on the
            // interactable's first initialization.
            m_restoreInteractable.OnInteractableInitialized -= OnInteractableInitialized;
        }
       
        public void OnAfterEntityDefeated(EntityDestroyData _destroyData)
        {
            if (!m_entity.DataSheetInstance.bIsRevivable)
            {
                return;
            }

            // Non-revivable entities returned above, so their collider stays off as set at
            // initialization.
            m_restoreInteractable.ActivateCollider();

            if (GameStateManager.bInHub)
            {
                m_restoreInteractable.AddValidEntity(m_entity);
            }
        }

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            m_restoreInteractable.ResetInteractable();
            m_restoreInteractable.DeactivateCollider(false);
        }

        public void RestoreEntity()
        {           
            if (GameStateManager.bInHub)
            {
                // Hub restores also pop the entity's restore-interact controller rule set and drop
                // the entity from the valid list it joined in OnAfterEntityDefeated.
                m_entity.TryApplyEffectGroup(GameConstants.GameConstants.Instance.EntityConstants.FullReviveEffectGroup, m_entity, m_entity);
                RewiredControllerManager.Instance.PopControllerMapRuleSet(m_entity.iPlayerId, ControllerMapRuleSet.RestoreWorldInteractCancelRuleSet);
                m_restoreInteractable.RemoveValidEntity(m_entity);
            }
            else
            {
                m_entity.TryApplyEffectGroup(GameConstants.GameConstants.Instance.EntityConstants.ReviveEffectGroup, m_entity, m_entity);
            }
        }

#endregion Public Functions

#region Private Data Members

        [SerializeField] private Interactable m_restoreInteractable = null;

#endregion Private Data Members
    }
}
