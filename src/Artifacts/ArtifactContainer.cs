using WelroRix.Singletons;
using ELLEDEX.GameConstants;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;
namespace ELLEDEX.Artifacts {
  [CreateAssetMenu(fileName = "ArtifactContainer_", menuName = "Artifact/Container", order = 1)]
  public class ArtifactContainer :
      SerializedScriptableObject,
      Shop.IShopItem {
    /// <summary>
    /// Odin serializes this interface-typed array, which Unity's own serializer does not handle. It
    /// starts empty rather than null.
    /// </summary>
    [OdinSerialize]
    private IAbilityArtifact[] m_arArtifacts = new IAbilityArtifact[0];
    public IAbilityArtifact[] arArtifacts { get { return m_arArtifacts; } }

    internal void SetAvailableArtifacts(IAbilityArtifact[] _artifacts) {
      // Stores the reference as given, with no copy and no null check.
      m_arArtifacts = _artifacts;
    }

    #region IShopItem
    public void InitializeShopItem(Shop.ShopItemData _shopItemBase,
          Entities.Entity _entity, GameConstants.RandomSeedData _seedData) {
      WelroRix.Unity.DebugWriter.AddDebugLine($"SEED-ARTIFACTCONTAINER: Initializing ArtifactContainer (ShopItem) with Seed {_seedData.iSeed} / {_seedData.strSeedVisual}");

      // The `as` cast yields null for any result that is not a shop item, which leads to the
      // locked branch.
      Shop.IShopItem shopItem = ArtifactSpawner.GetArtifactDataFromArtifactContainer(
            this, _seedData, true) as Shop.IShopItem;
      if (shopItem != null) {
        _shopItemBase.m_bLocked = false;
        _shopItemBase.SetIShopItem(shopItem);
      } else {
        _shopItemBase.m_bLocked = true;
      }
    }

    public void OnShopOpened(Shop.ShopItemData _shopItemBase,
          Entities.Entity _entity) {
    }

    public void OnPurchase(Shop.ShopItemData _shopItemBase,
          Shop.ShopCategory _shopCategory, Entities.Entity _entity,
          Action _OnValidPurchaseCallback) {
    }

    public string strGetShopItemName() {
      // Without the constants singleton, a fixed text is returned instead.
      return GameConstants.GameConstants.Instance != null
            ? GameConstants.GameConstants.Instance.ShopConstants.strLockedItemName
            : "Artifact Container!";
    }

    public Sprite GetShopItemIcon() {
      return GameConstants.GameConstants.Instance != null
            ? GameConstants.GameConstants.Instance.ShopConstants.LockedItemIcon
            : null;
    }

    public string strGetShopItemDescription() {
      return GameConstants.GameConstants.Instance != null
            ? GameConstants.GameConstants.Instance.ShopConstants.strLockedItemDescription
            : "Artifact Container!";
    }

    /// <summary>
    /// No type text is given for this item.
    /// </summary>
    public string strGetShopItemType() {
      return null;
    }
    #endregion IShopItem
  }
}
