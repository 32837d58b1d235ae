/*
 * Keeps one prepared shop assortment per shop GameObject and runs the cycle of setting up,
 * opening, buying from and closing those shops. InitializeShopInstance clones an assortment, picks
 * pooled items, applies sale prices, initializes the items and stores the clone under its owner,
 * leaving nothing current. OnBeforeOpenShop then makes a stored clone current and records the
 * buyer, and OpenShop, the validation checks, purchases and CloseShop all read that shared state.
 * CloseShop spawns drops queued through the static QueueShopDrop at the drop anchor, then clears
 * the current shop, either at once or after the camera presentation stops.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using static ELLEDEX.PlayerProgression.PlayerResources;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.Shop
{
    public class ShopManager : MonoBehaviour
    {
        #region Fields & Properties

        /// <summary>
        /// Awake sets this, and a later manager replaces the earlier one.
        /// </summary>
        public static ShopManager Instance { get; private set; } = null;
        [SerializeField] private ShopConstants m_shopConstants = null;

        /// <summary>
        /// Holds the open shop: it is set by OnBeforeOpenShop and cleared by CloseShop.
        /// InitializeShopInstance also sets it, but only while it builds a clone.
        /// </summary>
        private ShopAssortment m_currentAssortmentInstance = null;
        /// <summary>
        /// The buyer whose resources and conditions are checked. It is also the fallback drop
        /// position on close.
        /// </summary>
        private Entity m_invokingEntity = null;
        /// <summary>
        /// Default seed for assortments that are initialized without their own seed. Start fills
        /// it.
        /// </summary>
        private RandomSeedData m_shopSeedData = null;

        public ShopAssortment CurrentAssortmentInstance => m_currentAssortmentInstance;

        /// <summary>
        /// These events are static, so subscribers do not need a reference to the manager.
        /// </summary>
        public static event Action s_beforeShopOpenedEvent = null;

        public static event Action<GameObject, GameObject, ShopAssortment> s_shopOpenedEvent = null;
        public static event Action<GameObject, ShopAssortment> s_shopClosedEvent = null;

        /// <summary>
        /// Raised by RequestShopClose. The manager does not close itself here, so a subscriber is
        /// expected to call CloseShop.
        /// </summary>
        public static event Action s_requestShopCloseEvent = null;

        public static event Action s_beforeShopClosedEvent = null;
        #endregion

        /// <summary>
        /// Prepared assortment clones, keyed by the GameObject that owns each shop. They stay
        /// stored across repeated openings until DestroyEmptyShopInstances removes them.
        /// </summary>
        private Dictionary<GameObject, ShopAssortment> m_dictShopAssortmentLookUp = new Dictionary<GameObject, ShopAssortment>();

        /// <summary>
        /// Drops gathered during a visit and spawned together when the shop closes. The list is
        /// nulled after spawning and recreated on demand.
        /// </summary>
        private static List<DropEntry> s_queuedShopDrops = new List<DropEntry>();
        /// <summary>
        /// OpenShop sets this and CloseShop reads it to choose between a delayed close and an
        /// immediate one.
        /// </summary>
        public static bool s_bUseCameraPresentation = false;

        #region Standard

        /// <summary>
        /// Static fields outlive this component, so they are reset here. Without this, handlers
        /// added for an earlier manager would still be invoked by a later one.
        /// </summary>
        private void OnDestroy()
        {
            s_queuedShopDrops = null;
            s_beforeShopOpenedEvent = null;
            s_shopClosedEvent = null;
            s_shopOpenedEvent = null;
            s_requestShopCloseEvent = null;
            s_beforeShopClosedEvent = null;
        }

        private void Awake()
        {
            // Destroys the older manager component so that only the newest one stays active as
            // Instance.
            if (Instance != default)
                Destroy(Instance);

            Instance = this;
        }

        private void Start()
        {
            // The seed is requested in Start, so a shop initialized before Start without a seed of
            // its own would log and use a null seed.
            m_shopSeedData = RandomSeedManager.Instance.RequestRandomInstance("ShopSeed", 0);
        }

        #endregion 
        #region Inits

        /// <summary>
        /// Needs an opened shop, because both the current assortment and the invoking entity are
        /// dereferenced straight away. _delegate runs only after the state has been cleared.
        /// </summary>
        public void CloseShop(Action _delegate)
        {
            DebugHelper.Log("Close Shop.", LogPrefix.Shop);

            s_shopClosedEvent?.Invoke(m_invokingEntity.gameObject, m_currentAssortmentInstance);

            if (s_bUseCameraPresentation)
            {
                // The drop spawn and the state reset are passed as a callback, so the current shop
                // stays set until the camera presentation has stopped. The shop object argument is
                // read now, before that reset.
                MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance
                    .TriggerEvent(new StopCameraPresentationModeEvent(s_beforeShopClosedEvent, () =>
                    {
                        Transform tDropAnchor = m_currentAssortmentInstance.m_runtimeAssortmentData.m_tDropAnchor;
                        // Queued drops fall at the shop's drop anchor if one was given, otherwise
                        // at the buyer's visual center.
                        DropQueuedItems(tDropAnchor == null ? m_invokingEntity.tVisualCenterAnchor.position
                                                                 : tDropAnchor.position);

                        m_currentAssortmentInstance = null;
                        m_invokingEntity = null;
                        _delegate?.Invoke();
                    }, m_currentAssortmentInstance.m_goShopObject));
            }
            else
            {
                Transform tDropAnchor = m_currentAssortmentInstance.m_runtimeAssortmentData.m_tDropAnchor;
                DropQueuedItems(tDropAnchor == null ? m_invokingEntity.tVisualCenterAnchor.position
                                                         : tDropAnchor.position);
                m_currentAssortmentInstance = null;
                m_invokingEntity = null;
                _delegate?.Invoke();
            }
        }

        public void RequestShopClose()
        {
            s_requestShopCloseEvent?.Invoke();
        }

        /// <summary>
        /// Finds shops whose owner GameObject has been destroyed. Unity reports a destroyed key as
        /// equal to null. For each one it disposes the runtime data and destroys the assortment
        /// clone.
        /// </summary>
        public void DestroyEmptyShopInstances()
        {
            var DestroyedShops = 0;

            //Clean the dictionary
            foreach (KeyValuePair<GameObject, ShopAssortment> keyValuePair in m_dictShopAssortmentLookUp)
            {
                var goEventOwner = keyValuePair.Key;
                if (goEventOwner == null)
                {
                    if (keyValuePair.Value.m_runtimeAssortmentData is not null)
                    {
                        keyValuePair.Value.m_runtimeAssortmentData.Dispose();
                        keyValuePair.Value.m_runtimeAssortmentData = null;
                    }

                    Destroy(keyValuePair.Value);
                    DestroyedShops++;
                }
            }

            if (DestroyedShops > 0)
            {
                // The dictionary is rebuilt instead of having entries removed inside the loop,
                // because changing a Dictionary while enumerating it throws.
                m_dictShopAssortmentLookUp = m_dictShopAssortmentLookUp
                    .Where(keyValuePair => keyValuePair.Key != null)
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
            }
        }

        /// <summary>
        /// _tDropAnchor may be null, in which case CloseShop uses the buyer's position. The owner
        /// must not already be registered, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void InitializeShopInstance(GameObject _goEventOwner, ShopAssortment _assortment, Transform _tDropAnchor, RandomSeedData _seedData = null)
        {
            // Runtime changes such as sale prices and pool picks are made on this clone returned
            // by Instantiate.
            ShopAssortment assortmentInstance = Instantiate(_assortment);

            assortmentInstance.m_runtimeAssortmentData = new RuntimeShopAssortmentData();

            m_currentAssortmentInstance = assortmentInstance;
            m_currentAssortmentInstance.m_runtimeAssortmentData.m_tDropAnchor = _tDropAnchor;
            // The buyer is taken from player 0's possessed entity, so item initialization sees
            // that entity. OnBeforeOpenShop later replaces it with the real buyer.
            m_invokingEntity = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0).CurrentPossessedEntity;
            m_currentAssortmentInstance.m_goShopObject = _goEventOwner;

            // A seed passed by the caller takes precedence; otherwise the manager's shared shop
            // seed is used.
            RandomSeedData seedData = _seedData ?? m_shopSeedData;
            DebugWriter.AddDebugLine($"SEED-SHOP-MANAGER: Init. the seed shop assortment {_assortment.name} of shop {_goEventOwner.name} with {seedData.iSeed}/{seedData.strSeedVisual}");

            // Pool picks run first, so discounts and initialization apply to whatever item data
            // each entry holds after picking.
            SelectShopItemsFromPools(seedData);
            SetItemSalePrices();
            InitializeShopContent(seedData);

            m_dictShopAssortmentLookUp.Add(_goEventOwner, m_currentAssortmentInstance);

            // Cleared so the shop does not count as open. OnBeforeOpenShop must fetch it from the
            // dictionary before OpenShop will do anything.
            m_currentAssortmentInstance = null;
        }

        /// <summary>
        /// Each category is initialized before its items, and every item gets the same seed and
        /// buyer.
        /// </summary>
        private void InitializeShopContent(RandomSeedData _seedData)
        {
            foreach (ShopCategory shopCategory in m_currentAssortmentInstance.liShopCategories)
            {
                shopCategory.InitializeCategory(_seedData);
                foreach (ShopItemEntry shopItem in shopCategory.liShopItems)
                {
                    shopItem.ShopItemData.IShopItem.InitializeShopItem(shopItem.ShopItemData, m_invokingEntity, _seedData);
                }
            }
        }

        private void SelectShopItemsFromPools(RandomSeedData _seedData)
        {
            foreach (ShopCategory shopCategory in m_currentAssortmentInstance.liShopCategories)
            {
                foreach (ShopItemEntry item in shopCategory.liShopItems)
                {
                    if (item.bPickFromPool)
                    {
                        item.PickItemFromPool(_seedData);
                    }
                }
            }
        }

        /// <summary>
        /// The constant is the percentage of the price that is kept. For example, a cost of 50 at
        /// rate 75 gives 37.5, which rounds up to 38. A negative amount of -50 gives -37.5, which
        /// becomes -37.
        /// </summary>
        private void SetItemSalePrices()
        {
            float fDiscountRate;
            foreach (ShopCategory category in m_currentAssortmentInstance.liShopCategories)
            {
                foreach (ShopItemEntry item in category.liShopItems)
                {
                    if (item.bSaleItem)
                    {
                        foreach (ShopItemCost itemCost in item.ShopItemData.liItemCosts)
                        {
                            fDiscountRate = itemCost.m_iAmount * (m_shopConstants.iSaleDiscountRateInPercent / 100f);
                            itemCost.m_iAmount = Mathf.CeilToInt(fDiscountRate);
                        }
                    }
                }
            }
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Looks up the shop assortment registered for the event owner and raises the before-open event.
        /// </summary>
        /// <param name="_goInvokingEntity"></param>
        /// <param name="_goEventOwner"></param>
        public void OnBeforeOpenShop(GameObject _goInvokingEntity, GameObject _goEventOwner)
        {
            // Ignored while another shop is current, so a second trigger cannot replace an open
            // shop.
            if (m_currentAssortmentInstance != null)
                return;

            //Set the invoking entity from the triggering event. 
            m_invokingEntity = _goInvokingEntity.GetComponent<Entity>();

            // The entity is recorded even if this lookup fails. On failure TryGetValue writes null
            // into the field, so OpenShop then returns early.
            if (!m_dictShopAssortmentLookUp.TryGetValue(_goEventOwner, out m_currentAssortmentInstance))
                return;

            s_beforeShopOpenedEvent?.Invoke();
        }

        /// <summary>
        /// Opens the shop with the current assortment instance.
        /// </summary>
        /// <param name="_goInvokingEntity"></param>
        /// <param name="_goEventOwner"></param>
        public void OpenShop(GameObject _goInvokingEntity, GameObject _goEventOwner, ShopAssortment _assortment, bool _bScreenTransition, RandomSeedData _seedData = null)
        {
            // Requires a successful OnBeforeOpenShop. The assortment and seed parameters are not
            // read here.
            if (m_currentAssortmentInstance == null || m_invokingEntity == null)
                return;

            DebugHelper.Log($"Open Shop with Assortment {m_currentAssortmentInstance.name}.", LogPrefix.Shop);
            s_bUseCameraPresentation = _bScreenTransition;

            s_shopOpenedEvent?.Invoke(_goInvokingEntity, _goEventOwner, m_currentAssortmentInstance);
        }

        #endregion
        #region Validation

        public bool bCheckConditionalAvailabilityOfShopCategory(ShopCategory _shopCategory)
        {
            // A missing condition set counts as satisfied. Both sets are evaluated before
            // combining, so the entity conditions are updated even when the progression check
            // fails.
            bool bProgressionAvailability = _shopCategory.ProgressionCategoryConditions is null || _shopCategory.ProgressionCategoryConditions.bCheckProgressionConditions();
            bool bEntityCatConditionsAvailability = _shopCategory.EntityCategoryConditions is null || _shopCategory.EntityCategoryConditions.bUpdateConditionStates(m_invokingEntity);

            return bProgressionAvailability && bEntityCatConditionsAvailability;
        }

        public bool bCheckConditionalAvailabilityOfShopItem(ShopItemEntry _shopItem)
        {
            // A forced-unavailable flag overrides everything. Items that are not conditional are
            // always available.
            if (_shopItem.ShopItemData.bForceUnavailable)
                return false;

            if (!_shopItem.ShopItemData.bConditionallyAvailable)
                return true;

            bool bConditionAvailability = _shopItem.ShopItemData.ItemConditions is null || _shopItem.ShopItemData.ItemConditions.bUpdateConditionStates(m_invokingEntity);
            bool bMilestoneAvailability = _shopItem.ShopItemData.MilestoneItemConditions is null || _shopItem.ShopItemData.MilestoneItemConditions.bCheckProgressionConditions();

            return bConditionAvailability && bMilestoneAvailability;
        }

        public bool bIsShopItemConditionallySoldOut(ShopItemEntry _shopItem)
        {
            // Only items flagged as conditionally sold out can be sold out. If both condition sets
            // are missing, such an item is sold out.
            if (!_shopItem.ShopItemData.bConditionallySoldOut)
                return false;

            bool bConditionSellout = _shopItem.ShopItemData.SoldOutConditions is null || _shopItem.ShopItemData.SoldOutConditions.bUpdateConditionStates(m_invokingEntity);
            bool bMilestoneConditionSellout = _shopItem.ShopItemData.MilestoneSoldOutConditions is null || _shopItem.ShopItemData.MilestoneSoldOutConditions.bCheckProgressionConditions();

            return bConditionSellout && bMilestoneConditionSellout;
        }

        #endregion
        #region Transactions

        public bool bCanEntityPurchaseItem(Entity _entity, ShopItemData _shopItem)
        {
            // A forced-unpurchaseable item fails before any resource is checked.
            if (_shopItem.bForceUnpurchaseable)
                return false;

            return bHasEnoughResources(_entity, _shopItem);
        }
        private bool bHasEnoughResources(Entity _entity, ShopItemData _shopItem)
        {
            PlayerEntityController iPlayerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance
                .GetPlayerController(_entity.iPlayerId);

            for (int i = 0; i < _shopItem.liItemCosts.Count; i++)
            {
                switch (_shopItem.liItemCosts[i].m_eResourceType)
                {
                    // This test fails whenever current health is at or below the cost. For
                    // example, health 3 against a cost of 3 is rejected, while health 4 passes.
                    case ResourceType.Health:
                        if (!(_shopItem.liItemCosts[i].m_bCostsContainer
                            && _entity.DataSheetInstance.fMaxHealth > _shopItem.liItemCosts[i].m_iAmount 
                            && _entity.DataSheetInstance.fHealth > _shopItem.liItemCosts[i].m_iAmount) 
                            && _entity.DataSheetInstance.fHealth <= _shopItem.liItemCosts[i].m_iAmount)
                            return false;
                        break;
                    case ResourceType.Experience:
                        if(iPlayerController.PlayerResources.iExperience < _shopItem.liItemCosts[i].m_iAmount)
                            return false;
                        break;
                    case ResourceType.Currency:
                        if (iPlayerController.PlayerResources.iCurrency < _shopItem.liItemCosts[i].m_iAmount)
                            return false;
                        break;
                    case ResourceType.Credits:
                        if (iPlayerController.PlayerResources.iCredit < _shopItem.liItemCosts[i].m_iAmount)
                            return false;
                        break;
                    // Shield is compared with a strict less-than, so shield exactly equal to the
                    // cost passes.
                    case ResourceType.ShieldHealth:
                        if (_entity.SubComponent<Entities.SubComponents.EntityHealth>().fCurrentShieldHealth < _shopItem.liItemCosts[i].m_iAmount)
                            return false;
                        break;
                    // Resource types without a case never block a purchase.
                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Needs an open shop. The limited-stock tracking and the payout drop position both read
        /// the current assortment.
        /// </summary>
        public void OnItemPurchased(Entity _entity, ShopItemData _shopItem)
        {
            DebugHelper.Log($"Purchased Shop Item " + (_shopItem.IShopItem as UnityEngine.Object)?.name, LogPrefix.Shop);

            if (_shopItem.bLimitAmount)
            {
                m_currentAssortmentInstance.m_runtimeAssortmentData.OnLimitedItemPurchased(_shopItem);
            }

            PlayerEntityController iPlayerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance
                .GetPlayerController(_entity.iPlayerId);

            List<DropEntry> liDropEntries = null;

            for (int i = 0; i < _shopItem.liItemCosts.Count; i++)
            {
                ShopItemCost itemCost = _shopItem.liItemCosts[i];

                switch (itemCost.m_eResourceType)
                {
                    case ResourceType.Health:
                        if (itemCost.m_bCostsContainer)
                        {
                            // A container cost is applied as a stat modification worth minus the
                            // amount, created for the controller of the buying entity's player.
                            EntityStatSystem.EntityStatModification entityStatMod = new EntityStatSystem.EntityStatModification($"Temporary_StatMod_Health_{itemCost.m_iAmount}", EntityStatSystem.EntityStatModification.StatModificationType.Health, -itemCost.m_iAmount, true);

                            //Amount that can be filled up
                            int iAmountWithHealthStackedUp = (int)(_entity.DataSheetInstance.fMaxHealth - _entity.DataSheetInstance.fHealth); 

                            bool bOverFillUp = iAmountWithHealthStackedUp != 0;
                            int iOverFillUp = itemCost.m_iAmount - iAmountWithHealthStackedUp;
                            // The health taken is the cost capped at the gap. For example, max 10,
                            // health 7 and cost 4 give a gap of 3 and an overfill of 1, so health
                            // changes by -3. At full health the gap is 0 and health is left
                            // unchanged.
                            int iFillUpAmount = iOverFillUp < 0 ? itemCost.m_iAmount : itemCost.m_iAmount - iOverFillUp;

                            iPlayerController.AddModification(entityStatMod);

                            if (bOverFillUp)
                            {
                                _entity.ModifyHealth(-iFillUpAmount);
                                continue;
                            }
                        }
                        else
                        {
                            // A positive cost is taken directly. A zero or negative cost becomes a
                            // drop of its absolute amount instead, so a negative cost pays out.
                            if(itemCost.m_iAmount > 0)
                            {
                                _entity.ModifyHealth(-itemCost.m_iAmount);
                                continue;
                            }
                            AddResourcePaymentDrop<HealthResourceDrop>(ref liDropEntries, DropEntry.DropType.Health, itemCost);
                        }
                        break; 
                    case ResourceType.ShieldHealth:
                        if (itemCost.m_bCostsContainer)
                        {
                            EntityStatSystem.EntityStatModification entityStatMod = new EntityStatSystem.EntityStatModification($"Temporary_StatMod_ShieldHealth_{itemCost.m_iAmount}", EntityStatSystem.EntityStatModification.StatModificationType.ShieldHealth, -itemCost.m_iAmount, true);

                            iPlayerController.AddModification(entityStatMod);

                        }
                        else
                        {
                            if (itemCost.m_iAmount > 0)
                            {
                                _entity.ModifyShield(-itemCost.m_iAmount);
                                continue;
                            }
                            // Shield payouts use a health drop object tagged with the shield drop
                            // type.
                            AddResourcePaymentDrop<HealthResourceDrop>(ref liDropEntries, DropEntry.DropType.ShieldHealth, itemCost);
                        }
                        break;
                    case ResourceType.Experience:
                        if (itemCost.m_iAmount > 0)
                        {
                            // Experience and currency are changed through the static
                            // ModifyResource, which takes no player id.
                            PlayerEntityController.ModifyResource(itemCost.m_eResourceType, -itemCost.m_iAmount);
                            continue;
                        }
                        AddResourcePaymentDrop<ExperienceResourceDrop>(ref liDropEntries, DropEntry.DropType.Experience, itemCost);
                        break;
                    case ResourceType.Currency:
                        if (itemCost.m_iAmount > 0)
                        {
                            PlayerEntityController.ModifyResource(itemCost.m_eResourceType, -itemCost.m_iAmount);
                            continue;
                        }
                        AddResourcePaymentDrop<CurrencyResourceDrop>(ref liDropEntries, DropEntry.DropType.Currency, itemCost);
                        break;
                    case ResourceType.Credits:
                        // Credits are always deducted as given, so a negative credit cost adds
                        // credits and spawns no drop.
                        PlayerEntityController.ModifyResource(itemCost.m_eResourceType, -itemCost.m_iAmount);
                        break;
                    default:
                        break;
                }
            }

            // The list is only created when a payout occurs, and the payouts spawn at the shop
            // object rather than at the buyer.
            if(liDropEntries is not null && liDropEntries.Count > 0)
            {
                MonoBehaviourSingleton<DropManager>.Instance
                    .DetermineAndSpawnDrops(liDropEntries, m_currentAssortmentInstance.m_goShopObject.transform.position);
            }
        }

        /// <summary>
        /// The list is created on first use. For example, a currency cost of -20 adds a currency
        /// drop worth 20.
        /// </summary>
        private void AddResourcePaymentDrop<TDrop>(ref List<DropEntry> r_liDropEntries, DropEntry.DropType _eDropType, ShopItemCost _itemCost) where TDrop : ResourceDropBase, new()
        {
            if(r_liDropEntries is null)
                r_liDropEntries = new List<DropEntry>();

            TDrop UpgradeResource = Activator.CreateInstance<TDrop>();
            UpgradeResource.SetResourceAmount(Mathf.Abs(_itemCost.m_iAmount));
            r_liDropEntries.Add(new DropEntry(UpgradeResource, _eDropType));
        }

        /// <summary>
        /// The queue is recreated here because OnDestroy and DropQueuedItems set it to null.
        /// </summary>
        public static void QueueShopDrop(DropEntry _dropEntry)
        {
            if (s_queuedShopDrops is null)
                s_queuedShopDrops = new List<DropEntry>();

            s_queuedShopDrops.Add(_dropEntry);
        }

        /// <summary>
        /// Does nothing when no shop is open, so a sale outside a shop leaves no mark.
        /// </summary>
        public void OnPlayerSoldArtifact()
        {
            if (m_currentAssortmentInstance == null)
            {
                return;
            }
            m_currentAssortmentInstance.m_runtimeAssortmentData.m_bPlayerHasSoldArtifact = true;
        }

        /// <summary>
        /// Reports false when no shop is open. Otherwise the assortment's own method decides.
        /// </summary>
        public bool bHasPlayerSoldArtifactInAssortmentInstance()
        {
            if (m_currentAssortmentInstance == null)
            {
                return false;
            }

            bool bHasSoldArtifact = m_currentAssortmentInstance.bPlayerHasSoldArtifact();

            return bHasSoldArtifact;
        }

        public int iGetLimitedItemAmountLeft(ShopItemData _shopItem)
        {
            // With no shop open this returns 0, the same as an item that is sold out.
            if (m_currentAssortmentInstance == null)
                return 0;

            return m_currentAssortmentInstance.m_runtimeAssortmentData.iGetLimitedItemAmountLeft(_shopItem);
        }

        private static void DropQueuedItems(Vector3 _v3Position)
        {
            if (s_queuedShopDrops is null || s_queuedShopDrops.Count == 0)
            {
                return;
            }
            MonoBehaviourSingleton<DropManager>.Instance.DetermineAndSpawnDrops(s_queuedShopDrops, _v3Position);

            // The reference is replaced rather than cleared, so the list passed to
            // DetermineAndSpawnDrops is not emptied, and later queued drops start a new list.
            s_queuedShopDrops = null;
        }

        #endregion
    }
}
