/*
 * A consumable item asset that holds its ability behind an IAbilityGetter and forwards the ability
 * queries to it: icon, name, descriptions and index lookups. Each forward first checks that an
 * ability is assigned. The runtime flag bUsable decides which icon and which world visual the item
 * shows. A shop purchase queues a ConsumableDrop that carries both this asset and a new clone made
 * with Instantiate. A progression unlock hands the asset and a clone straight to player controller
 * 0's SpellHandler. Removing the unlock clears that slot only when it holds this asset.
 */
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity;
using ELLEDEX.Audio;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.GameConstants;
using ELLEDEX.Hub;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Shop;
using ELLEDEX.StatTrackingSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Consumables
{
    [CreateAssetMenu(fileName = "Consumable_", menuName = "Consumable")]
    public class Consumable : SerializedScriptableObject, IAbilityGetter, IAssetGuidProvider, IShopItem, IProgressionUnlockable
    {
        /// <summary>
        /// Marked OdinSerialize because the field's type is an interface, which Unity's own
        /// serializer does not store but Odin's does.
        /// </summary>
        [OdinSerialize] private IAbilityGetter m_consumableAbility;
        [SerializeField] private Sprite m_unusableConsumableIcon = null;
        [SerializeField] private GameObject m_goVisualInHand = null;
        [SerializeField] private GameObject m_goWorldVisual = null;
        [SerializeField] private GameObject m_goWorldVisualUnusable = null;
        [SerializeField] private bool m_bRefillsAfterCombatEncounter = true;
        [SerializeField] private bool m_bRefillsAfterSecretEncounter = false;
        [SerializeField] private Audio.AudioClipData m_dropAudioClipData = default;
        [SerializeField] private Audio.AudioClipData m_pickUpAudioClipData = default;
        [SerializeField] private GameplayStat_SO m_uniquelyPickedUpInDungeonStatSO = null;
        [SerializeField] private string m_strGUID = null;

        public Sprite UnusableConsumableIcon => m_unusableConsumableIcon;
        public bool bRefillsAfterCombatEncounter => m_bRefillsAfterCombatEncounter;
        public bool bRefillsAfterSecretEncounter => m_bRefillsAfterSecretEncounter;
        public AudioClipData DropAudioClipData => m_dropAudioClipData;
        public AudioClipData PickUpAudioClipData => m_pickUpAudioClipData;
        public GameplayStat_SO UniquelyPickedUpInDungeonStatSO => m_uniquelyPickedUpInDungeonStatSO;
        /// <summary>
        /// Every index-based forward below checks this guard and returns a neutral value (false,
        /// null or 0) when no ability is assigned.
        /// </summary>
        public bool bHasAbility => m_consumableAbility != null;
        public bool bIsConsumable => true;
        /// <summary>
        /// Runtime state that starts at true. Setting it to false switches the item to its unusable
        /// icon and its unusable world visual.
        /// </summary>
        public bool bUsable { get; set; } = true;
        public GameObject goVisualInHand => m_goVisualInHand;
        /// <summary>
        /// The field is read without a null guard, so this property needs an ability to be
        /// assigned.
        /// </summary>
        public AbilityBase.AbilityType eAbilityType => m_consumableAbility.eAbilityType;
        public string strGuid
        {
            get => m_strGUID;
            set => m_strGUID = value;
        }

        public GameObject GetDropVisual()
        {
            // Either visual may be unassigned, so callers must handle a null result;
            // ConsumableDrop.OnDropSpawn checks for it before replacing the shop visual.
            return bUsable ? m_goWorldVisual : m_goWorldVisualUnusable;
        }

        public bool bIsLastAbility(int _iIndex)
        {
            if (!bHasAbility)
            {
                return false;
            }
            return m_consumableAbility.bIsLastAbility(_iIndex);
        }
        
        public AbilityBase GetAbilityBase(int _iIndex)
        {
            if (!bHasAbility)
            {
                return null;
            }
            return m_consumableAbility.GetAbilityBase(_iIndex);
        }

        public Sprite GetIcon()
        {
            // The unusable icon wins even when an ability is assigned. Example: with bUsable
            // false, the unusable sprite is returned and the ability's icon is ignored.
            if (!bIsAbilityUsable)
            {
                return m_unusableConsumableIcon;
            }

            // Returns null when the item is usable but has no ability.
            return m_consumableAbility?.GetIcon();
        }

        public int iGetLastIndex()
        {
            if (!bHasAbility)
            {
                return 0;
            }
            return m_consumableAbility.iGetLastIndex();
        }

        public LocalizedString LocalizedName => m_consumableAbility?.LocalizedName;
        public LocalizedString LocalizedDescription => m_consumableAbility?.LocalizedDescription;
        
        /// <summary>
        /// The display name is the asset's Unity object name, not the localized ability name.
        /// </summary>
        public string strUnlockableDisplayName => name;
        public string strUnlockableDescription => string.Empty;
        public bool bIsAbilityUsable => bUsable;

        public string strGetDescription()
        {
            return m_consumableAbility?.strGetDescription();
        }

        public string strGetName()
        {
            return m_consumableAbility?.strGetName();
        }

        public string strGetSubDescription()
        {
            return m_consumableAbility?.strGetSubDescription();
        }
        
        /// <summary>
        /// Interface implementations for the consumable to work in the shop system
        /// </summary>
        
        public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, GameConstants.RandomSeedData _seedData)
        {
            
        }

        public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity)
        {
        }
        
        public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, System.Action _OnValidPurchaseCallback)
        {
            // When the purchase is refused, the method returns early and the callback is not
            // invoked, so the caller sees no valid purchase.
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
            {
                return;
            }
            // The clone gives the drop its own runtime instance, and ConsumableDrop.OnDispose
            // later destroys it. The asset itself is passed along unchanged as the reference the
            // player keeps.
            ShopManager.QueueShopDrop(new DropEntry(new ConsumableDrop(this, Instantiate(this)), DropEntry.DropType.Consumable));
            _OnValidPurchaseCallback?.Invoke();
        }

        public string strGetShopItemName()
        {
            return m_consumableAbility?.strGetName();
        }

        public Sprite GetShopItemIcon()
        {
            return m_consumableAbility?.GetIcon();
        }

        public string strGetShopItemDescription()
        {
            return m_consumableAbility?.strGetDescription();
        }

        public string strGetShopItemType()
        {
            // The shop's type line reuses the ability's sub-description.
            return strGetSubDescription();
        }

        public Color GetShopItemTooltipColor()
        {
            return MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.ConsumableTooltipColor;
        }
        
        /// <summary>
        /// Interface implementations for the consumable to work in the milestone system
        /// </summary>
        
        public bool bAddUnlockable()
        {
            // Always targets player controller 0 and always reports success.
            EntityPossessionManager.Instance.GetPlayerController(0).SpellHandler.SetConsumable(this, Instantiate(this), true);
            return true;
        }

        public bool bRemoveUnlockable()
        {
            PlayerEntityController playerController = EntityPossessionManager.Instance.GetPlayerController(0);
            // The check compares the player's stored asset reference, not the clone, so the slot
            // is cleared only when it was filled from this same asset.
            if (playerController.PlayerSpellData.m_consumableData.m_consumableSO == this)
            {
                playerController.SpellHandler.SetConsumable(null, null, true);
            }
            return true;
        }

        public bool bIsUnlocked()
        {
            // Always false, whatever the player currently holds.
            return false;
        }
    }
}
