/*
 * Category whose entries are rebuilt from the invoking player's active artifacts each time it is
 * opened, turning each artifact into a sell entry.
 */
using WelroRix.Singletons;
using ELLEDEX.Artifacts;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.PlayerProgression;
using System;
using UnityEngine;

namespace ELLEDEX.Shop
{
    [Serializable]
    public class PlayerSellArtifactShopCategory : ShopCategory
    {
        protected override bool bEditorHideShopItems => true;


        #region METHODS
        public override void OnCategoryOpened(Entity _invokingEntity)
        {
            CreatePlayerArtifactShopItemEntries(_invokingEntity);
        }

        /// <summary>
        /// Entries are reused by index. New ones are appended when there are more artifacts than
        /// entries, and surplus entries are removed from the end. For example, 3 entries and 2
        /// artifacts refill entries 0 and 1 and remove entry 2, while 1 entry and 3 artifacts
        /// refill entry 0 and append two more.
        /// </summary>
        private void CreatePlayerArtifactShopItemEntries(Entity _invokingEntity)
        {
            PlayerArtifactData artifactData = EntityPossessionManager.Instance.GetPlayerController(_invokingEntity.iPlayerId).PlayerArtifactData;

            for (int i = 0; i < artifactData.m_liActiveArtifacts.Count; i++)
            {
                ShopItemEntry entry;
                if (m_liShopItems.Count > i)
                    entry = m_liShopItems[i];
                else
                    entry = CreateNewPlayerArtifactShopItemEntry();

                entry.CreateShopItemDataFromPlayerArtifact(artifactData.m_liActiveArtifacts[i]);
            }

            for (int i = m_liShopItems.Count - 1; i >= artifactData.m_liActiveArtifacts.Count; i--)
            {
                m_liShopItems.RemoveAt(i);
            }
        }

        private ShopItemEntry CreateNewPlayerArtifactShopItemEntry()
        {
            ShopItemEntry entry = new ShopItemEntry();
            m_liShopItems.Add(entry);

            return entry;
        }
        #endregion METHODS
    }
}
