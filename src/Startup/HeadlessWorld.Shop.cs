using System.Collections.Generic;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.Interactables;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Shop;
using UnityEngine;
using static ELLEDEX.PlayerProgression.PlayerResources;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace ELLEDEX.Startup
{
	public static partial class HeadlessWorld
	{
		public const int c_iSellArtifactPayment = 20;

		/// <summary>
		/// The level's shop manager; its shop seeds come from the core scene's seed manager. The
		/// shop screen opens with each shop it opens, and the shop constants pay
		/// c_iSellArtifactPayment currency for a sold artifact (a negative cost is paid out).
		/// </summary>
		public static ShopManager CreateShopManager()
		{
			Set(Constants.Instance.ShopConstants, "m_playerSellArtifactCost", new ShopItemCost(ResourceType.Currency, -c_iSellArtifactPayment));
			GameObject go = CreateSceneObject("ShopManager", Vector3.zero);
			ShopManager shopManager = Add<ShopManager>(go);
			go.SetActive(true);
			ShopManager.s_shopOpenedEvent += OnShopScreenOpened;
			return shopManager;
		}

		/// <summary>
		/// What the shop screen does as it opens: it tells each category, then each item, that
		/// the shop opened (the sell category lists the player's artifacts then).
		/// </summary>
		private static void OnShopScreenOpened(GameObject _goEntity, GameObject _goShop, ShopAssortment _assortment)
		{
			Entity entity = _goEntity.GetComponent<Entity>();
			foreach (ShopCategory category in _assortment.liShopCategories)
			{
				category.OnCategoryOpened(entity);
				foreach (ShopItemEntry entry in category.liShopItems)
				{
					entry.ShopItemData.IShopItem.OnShopOpened(entry.ShopItemData, entity);
				}
			}
		}

		/// <summary>
		/// A progression milestone with a new guid: the save file keeps unlocked milestones over
		/// runs, and a world built again starts with its milestone locked.
		/// </summary>
		public static ProgressionMilestoneBase_SO CreateMilestone(string _strName)
		{
			ProgressionMilestoneBase_SO milestone = CreateAsset<ProgressionMilestoneBase_SO>(_strName);
			milestone.strGuid = System.Guid.NewGuid().ToString("N");
			return milestone;
		}

		/// <summary>
		/// A shop entry selling _item for _iCost currency.
		/// </summary>
		public static ShopItemEntry CreateShopItemEntry(IShopItem _item, int _iCost)
		{
			ShopItemEntry entry = new ShopItemEntry();
			FillSerializedDefaults(entry);
			entry.ShopItemData.SetIShopItem(_item);
			entry.ShopItemData.liItemCosts.Add(new ShopItemCost(ResourceType.Currency, _iCost));
			return entry;
		}

		/// <summary>
		/// A health item: one health pickup, dropped when the shop closes. Supply is unlimited.
		/// </summary>
		public static ShopItemEntry CreateHealthShopItemEntry(int _iCost)
		{
			HealthShopItem item = CreateAsset<HealthShopItem>("HealthShopItem");
			Set(item, "m_healthDropEntry", new DropEntry(new HealthResourceDrop(1), DropEntry.DropType.Health));
			ShopItemEntry entry = CreateShopItemEntry(item, _iCost);
			Set(entry.ShopItemData, "m_bUnlimitedSupply", true);
			return entry;
		}

		/// <summary>
		/// An item that unlocks _milestone and is sold out once the milestone is unlocked.
		/// </summary>
		public static ShopItemEntry CreateMilestoneShopItemEntry(ProgressionMilestoneBase_SO _milestone, int _iCost)
		{
			MilestoneShopItem item = CreateAsset<MilestoneShopItem>("MilestoneShopItem_" + _milestone.name);
			Set(item, "m_milestoneSO", _milestone);
			ShopItemEntry entry = CreateShopItemEntry(item, _iCost);

			MilestoneUnlockedCondition condition = new MilestoneUnlockedCondition();
			Set(condition, "m_eTComparer", IsComparer.Is);
			Set(condition, "m_eTCompareValue", _milestone);
			Set(entry.ShopItemData, "m_bConditionallySoldOut", true);
			Set(entry.ShopItemData.SoldOutConditions, "m_liDataConditions", new List<IEntityDataCondition> { condition });
			return entry;
		}

		/// <summary>
		/// An item granting _iCredit credit, _iLimit times per shop.
		/// </summary>
		public static ShopItemEntry CreateCreditShopItemEntry(int _iCredit, int _iCost, int _iLimit)
		{
			CreditShopItem item = CreateAsset<CreditShopItem>("CreditShopItem");
			Set(item, "m_iCreditAmount", _iCredit);
			ShopItemEntry entry = CreateShopItemEntry(item, _iCost);
			Set(entry.ShopItemData, "m_bLimitAmount", true);
			Set(entry.ShopItemData, "m_iLimitPurchaseAmount", _iLimit);
			return entry;
		}

		/// <summary>
		/// An assortment of one category holding the entries.
		/// </summary>
		public static ShopAssortment CreateShopAssortment(string _strName, params ShopItemEntry[] _arEntries)
		{
			ShopCategory category = new ShopCategory();
			FillSerializedDefaults(category);
			category.liShopItems.AddRange(_arEntries);
			ShopAssortment assortment = CreateAsset<ShopAssortment>(_strName);
			assortment.liShopCategories.Add(category);
			return assortment;
		}

		/// <summary>
		/// Adds a category buying the player's artifacts, filled when the shop opens.
		/// </summary>
		public static ShopAssortment AddSellArtifactCategory(ShopAssortment _assortment)
		{
			PlayerSellArtifactShopCategory category = new PlayerSellArtifactShopCategory();
			FillSerializedDefaults(category);
			_assortment.liShopCategories.Add(category);
			return _assortment;
		}

		/// <summary>
		/// A shop keeper at _v3Position: an interactable whose activation opens the assortment.
		/// The shop instance is made when the interactable initializes its game events.
		/// </summary>
		public static Interactable CreateShopKeeper(ShopAssortment _assortment, Vector3 _v3Position)
		{
			OpenShopGameEvent openShopEvent = Set(new OpenShopGameEvent(), "m_shopAssortment", _assortment);
			return CreateInteractable("ShopKeeper", _v3Position, Interactable.InteractionType.DirectOnly, false, openShopEvent);
		}

		/// <summary>
		/// A shop object at _v3Position selling _ability for _iCost currency, bought by
		/// interacting with it within its trigger range. It is gone once bought.
		/// </summary>
		public static ShopObject CreateAbilityShopObject(AbilityBase _ability, int _iCost, Vector3 _v3Position)
		{
			GameObject go = CreateSceneObject("ShopObject_" + _ability.name, _v3Position);
			SphereCollider trigger = go.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.center = Vector3.up;
			trigger.radius = c_fInteractionRange;

			ShopObject shopObject = Add<ShopObject>(go);
			Set(shopObject, "m_eProductType", ShopObject.ProductType.Ability);
			Set(shopObject, "m_ability", _ability);
			Set(shopObject, "m_eResourceType", ResourceType.Currency);
			Set(shopObject, "m_iResourceAmount", _iCost);
			Wire(go);
			go.SetActive(true);
			return shopObject;
		}

		/// <summary>
		/// The purchase the game's shop screen makes when the player picks an entry of the open
		/// shop: an entry that is unavailable or sold out is not offered; the item checks the
		/// payment and applies itself, and only then does the manager take the costs, the entry
		/// count as bought and its purchase events run. Returns whether it was bought.
		/// </summary>
		public static bool bBuyShopItem(ShopCategory _category, ShopItemEntry _entry, Entity _entity)
		{
			ShopManager shopManager = ShopManager.Instance;
			ShopItemData itemData = _entry.ShopItemData;
			// The screen shows the stock left of a limited item, which starts its count.
			if (itemData.bLimitAmount)
			{
				shopManager.iGetLimitedItemAmountLeft(itemData);
			}
			if (!shopManager.bCheckConditionalAvailabilityOfShopItem(_entry) || _entry.bIsSoldOut())
			{
				return false;
			}

			itemData.UpdateMaxItemCosts();
			bool bBought = false;
			itemData.IShopItem.OnPurchase(itemData, _category, _entity, () =>
			{
				shopManager.OnItemPurchased(_entity, itemData);
				itemData.m_bPurchased = true;
				foreach (GenericGameEventBase gameEvent in itemData.liOnPurchaseEvents)
				{
					gameEvent.OnActivation(_entity.gameObject, shopManager.CurrentAssortmentInstance.m_goShopObject);
				}
				foreach (GenericGameEventBase gameEvent in _category.liOnAnyItemOfCategoryPurchasedEvent)
				{
					gameEvent.OnActivation(_entity.gameObject, shopManager.CurrentAssortmentInstance.m_goShopObject);
				}
				bBought = true;
			});
			return bBought;
		}
	}
}
