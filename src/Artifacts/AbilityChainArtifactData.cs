/*
 * Defines an asset that bundles several ArtifactData entries into one chain artifact that can act
 * as an ability artifact, a shop item and a progression unlockable. Adding it to a player
 * registers each member artifact in the player's ability-to-artifact lookup under the ability that
 * member modifies, and removing it takes them back out. Its own ability modification hooks do
 * nothing. Names, descriptions and the icon come from a display data asset, and the shop listing
 * methods reuse those getters. Unlocking, locking and the unlocked check all go through player
 * controller 0.
 */
using UnityEngine;
using Sirenix.OdinInspector;

using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Shop;
using ELLEDEX.EntityAbilities.Chains;
using WelroRix.Unity;
using ELLEDEX.StatTrackingSystem;
using ELLEDEX.PlayerProgression;

namespace ELLEDEX.Artifacts
{
    /// <summary>
    /// The default file name prefix ends in an underscore, which strUnlockableDisplayName strips
    /// back off.
    /// </summary>
    [CreateAssetMenu(fileName = "ChainArtifact_", menuName = "Artifact/Chain Artifact")]
    public class AbilityChainArtifactData : ScriptableObject, IAbilityArtifact, IShopItem, IAssetGuidProvider, IProgressionUnlockable
    {
        //----------------------------------
        #region Member Variables

        [ShowInInspector, ReadOnly, ShowIf("@UNITY_EDITOR")]
        [SerializeField] string m_strGUID;

        [SerializeField] string m_strName;
        public UIDisplayDataContainer_SO UIDisplayDataSO { get { return m_displayDataSO; } }
        /// <summary>
        /// The null-conditional chain returns null when no display asset is assigned; the two
        /// localized properties below behave the same way.
        /// </summary>
        public Sprite Icon { get { return m_displayDataSO?.Icon; } }
        public UnityEngine.Localization.LocalizedString LocalizedName { get { return m_displayDataSO?.Name.LocalizedString; } }
        public UnityEngine.Localization.LocalizedString LocalizedDescription { get { return m_displayDataSO?.Description.LocalizedString; } }

        [SerializeField] string m_strDescription;
        [SerializeField] UIDisplayDataContainer_SO m_displayDataSO;

        [SerializeField] AbilityChain m_modifyAbilityChain;
        /// <summary>
        /// The chain is exposed as the ability this artifact modifies.
        /// </summary>
        public IAbilityGetter IModifyAbility => m_modifyAbilityChain;

        public string strGuid { get { return m_strGUID; } set { m_strGUID = value; } }

        /// <summary>
        /// Hidden from the inspector but still serialized, and read only through eType.
        /// </summary>
        [SerializeField, HideInInspector] ArtifactData.ArtifactType m_eType;
        public ArtifactData.ArtifactType eType => m_eType;

        /// <summary>
        /// Member artifacts that OnArtifactAdded and OnArtifactRemoved walk in array order.
        /// </summary>
        [SerializeField] ArtifactData[] m_arArtifacts;

        [SerializeField] GameplayStat_SO m_collectedAmountStatSO;
        public GameplayStat_SO CollectedAmountStatSO => m_collectedAmountStatSO;

        [SerializeField] GameplayStat_SO m_finishedDungeonRunStatSO;
        public GameplayStat_SO FinishedDungeonRunStatSO => m_finishedDungeonRunStatSO;
        #endregion
        //----------------------------------

        #region Unlockable
        public string strUnlockableDisplayName
        {
            get
            {
                // If there is no underscore, IndexOf returns -1 and Substring(0) keeps the whole
                // name.
                int iIndex = name.IndexOf('_');
                // For an asset named "ChainArtifact_Fire", the index is 13 and the result is
                // "Fire".
                return name.Substring(iIndex + 1);
            }
        }

        public string strUnlockableDescription
        {
            get
            {
                return strGetDescription();
            }
        }
        #endregion

        #region Artifact
        public void OnArtifactAdded(PlayerArtifactData _playerArtifactData)
        {
            for (int iArtifact = 0; iArtifact < m_arArtifacts.Length; iArtifact++)
            {
                ArtifactData artifactData = m_arArtifacts[iArtifact];

                // A list is created lazily the first time any artifact targets a given ability
                // key.
                if (!_playerArtifactData.m_dictAbilityArtifactLookup.TryGetValue(artifactData.IModifyAbility, out var lstArtifact))
                {
                    lstArtifact = new System.Collections.Generic.List<IAbilityArtifact>();
                    _playerArtifactData.m_dictAbilityArtifactLookup[artifactData.IModifyAbility] = lstArtifact;
                }

                // List.Add does not deduplicate, so a member that is listed twice, or added twice,
                // appears twice in the lookup.
                lstArtifact.Add((IAbilityArtifact)artifactData);
            }
        }

        public void OnArtifactRemoved(PlayerArtifactData _playerArtifactData)
        {
            for (int iArtifact = 0; iArtifact < m_arArtifacts.Length; iArtifact++)
            {
                ArtifactData artifactData = m_arArtifacts[iArtifact];

                if (!_playerArtifactData.m_dictAbilityArtifactLookup.TryGetValue(artifactData.IModifyAbility, out var lstArtifact))
                    break;

                // List.Remove drops only the first matching entry, so the adds and removes pair up
                // one for one.
                lstArtifact.Remove((IAbilityArtifact)artifactData);
            }
        }

        /// <summary>
        /// The hooks from here down are empty because the chain changes abilities only through its
        /// member artifacts registered in the lookup.
        /// </summary>
        public void ModifyAnimation(AbilityUsageData _abilityUsageData)
        {

        }

        public void AddEffectGroupData(AbilityUsageData _abilityUsageData, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {

        }

        public void ModifyAbilityArea(AbilityArea.AbilityAreaData _abilityArea, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {

        }

        public void ModifyActivation(AbilityBase.AbilityActivationData _activationData)
        {

        }

        public void ModifyExistingEffectGroupData(AbilityUsageData _abilityUsageData, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {

        }

        public void ModifyMovement(AbilityBase.AbilityMovementData _movementData)
        {

        }

        public void ModifyTargeting(AbilityBase.AbilityTargetingData _targetingData)
        {

        }


        #endregion

        public string strGetName()
        {
            return m_displayDataSO?.Name.strGetLocalizedText();
        }

        public string strGetDescription()
        {
            return m_displayDataSO?.Description.strGetLocalizedText();
        }

        #region IShopItem

        public void InitializeShopItem(ShopItemData _shopItemBase, Entities.Entity _entity, GameConstants.RandomSeedData _seedData) { }

        public void OnShopOpened(ShopItemData _shopItemBase, Entities.Entity _entity) { }

        /// <summary>
        /// The shared ArtifactData purchase logic runs with this chain as the artifact being
        /// bought.
        /// </summary>
        public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entities.Entity _entity, System.Action _OnValidPurchaseCallback)
            => ArtifactData.OnPurchaseArtifact(this, _shopItemBase, _shopCategory, _entity, _OnValidPurchaseCallback);

        public string strGetShopItemName() => strGetName();

        public Sprite GetShopItemIcon() => Icon;

        public string strGetShopItemDescription() => strGetDescription();

        /// <summary>
        /// The shop type label is the localized sub-description, which is null without a display
        /// asset.
        /// </summary>
        public string strGetShopItemType() => m_displayDataSO?.SubDescription.strGetLocalizedText();

        #endregion

        #region Unlockable
        public bool bAddUnlockable()
        {
            // The artifact is always given to player controller 0 with the Cheat source, and the
            // method returns true whatever the add did.
            EntityPossessionManager.Instance.GetPlayerController(0).AddArtifact(this, ArtifactChangeSource.Cheat);
            return true;
        }

        public bool bRemoveUnlockable()
        {
            EntityPossessionManager.Instance.GetPlayerController(0).RemoveArtifact(this, ArtifactChangeSource.Cheat);
            return true;
        }

        public bool bIsUnlocked()
        {
            // Unlocked here means player controller 0 currently holds this artifact.
            return EntityPossessionManager.Instance.GetPlayerController(0).PlayerArtifactData.bHasArtifact(this);
        }
        #endregion
    }
}
