/*
 * Decides what an entity leaves behind when it is destroyed, based on the destroy reason. A scene
 * unload or a despawn gives nothing. A kill zone credits the experience straight to the player's
 * resources and spawns no pickups. Every other reason spawns loot at the visual center anchor,
 * then a single experience drop. Both experience paths need bCanDropExperience and
 * bAllowExperienceDrop to be set, and both use the base data sheet's iPowerValue as the amount.
 */
using ELLEDEX.DropFramework;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;
using UnityEngine;


namespace ELLEDEX.Entities.SubComponents
{
    public class EntityDropComponent : EntitySubComponent
    {
#region Overridden Virtual Functions

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            if (_entityDestroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded
                || _entityDestroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.Despawn)
            {
                return;
            }
            else if (_entityDestroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.KillZone)
            {
                AddExperienceToPlayerResources();
            }
            else
            {
                DropLoot();
            }
        }

#endregion Overridden Virtual Functions

#region Private Functions

        private void DropLoot()
        {
            if (Entity.DataSheetInstance == null)
            {
                return;
            }

            // The drop table takes precedence. The plain drop list is used only when there is no
            // table and the list is non-empty, so an entity never rolls both.
            if (Entity.DataSheetInstance.dropTable != null)
            {
                DropManager.Instance.DetermineAndSpawnDrops(Entity.DataSheetInstance.dropTable, m_entity.tVisualCenterAnchor.position, null, Entity.SeedData);
            }
            else if (Entity.DataSheetInstance.liDrops.Count > 0)
            {
                DropManager.Instance.DetermineAndSpawnDrops(Entity.DataSheetInstance.liDrops, m_entity.tVisualCenterAnchor.position, null, Entity.SeedData);
            }

            // The experience drop is attempted whether or not any loot spawned, and it is gated
            // only by its own flags.
            DropExperience();
        }

        private void DropExperience()
        {
            // This method has no null check of its own. It relies on DropLoot having already
            // returned when DataSheetInstance is null.
            if (!m_entity.DataSheetInstance.bCanDropExperience || !m_entity.DataSheetInstance.bAllowExperienceDrop)
            {
                return;
            }

            // The amount comes from DataSheet, not DataSheetInstance: a power value of 40 spawns
            // one experience drop worth 40.
            DropEntry experienceDrop = new DropEntry(new ExperienceResourceDrop(m_entity.DataSheet.iPowerValue), DropEntry.DropType.Experience);
            DropManager.Instance.SpawnSingleDrop(experienceDrop, m_entity.tVisualCenterAnchor.position, null);
        }

        private void AddExperienceToPlayerResources()
        {
            if (m_entity.DataSheetInstance == null)
            {
                return;
            }

            if (!m_entity.DataSheetInstance.bCanDropExperience || !m_entity.DataSheetInstance.bAllowExperienceDrop)
            {
                return;
            }

            // The same amount as the spawned drop is credited directly, with no pickup in the
            // world.
            PlayerEntityController.ModifyResource(PlayerResources.ResourceType.Experience, m_entity.DataSheet.iPowerValue);
        }

#endregion Private Functions

#region Private Data Members

        [SerializeField] private DropConstants m_dropConstants = null;

#endregion Private Data Members
    }
}
