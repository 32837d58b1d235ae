using System;
using System.Linq;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Interactables;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Shop;
using UnityEngine;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		public const int c_iShopCurrency = 150;

		/// <summary>
		/// Player 0 is paid up to c_iShopCurrency, walks back to a shop object selling a spell and
		/// buys it with the interact input, walks on to a shop keeper and opens its shop the same
		/// way, buys health, a milestone and credit until the milestone and the credit are sold
		/// out and the money runs short, sells an artifact it holds in the shop's sell category,
		/// closes the shop, which drops the health bought, and walks back.
		/// </summary>
		static partial void RunShop()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);
			if (player == null)
			{
				Console.WriteLine("shop: player 0 controls nothing");
				return;
			}
			HeadlessWorld.CreateShopManager();

			Action<PlayerResourceModifiedEvent> onResource = _event =>
				Console.WriteLine($"resources: {_event.m_eResourceType} {_event.m_iAmountChanged:+0;-0} = {_event.m_iNewValue}");
			Action<ProgressionMilestoneBase_SO> onMilestone = _milestone => Console.WriteLine($"milestone unlocked: {_milestone.name}");
			Action<IAbilityGetter, bool> onAbility = (_ability, _bPopup) => Console.WriteLine($"spell unlocked: {((UnityEngine.Object)_ability).name}");
			Action<ShopObjectPurchasedEvent> onShopObject = _event => Console.WriteLine($"bought: {_event.m_shopObject.name}");
			Action<GameObject, GameObject, ShopAssortment> onOpened = (_goEntity, _goShop, _assortment) =>
			{
				Console.WriteLine($"shop opened: {_goShop.name} for {_goEntity.name}");
				foreach (ShopItemEntry entry in _assortment.liShopCategories.SelectMany(_category => _category.liShopItems))
				{
					ShopItemCost cost = entry.ShopItemData.liItemCosts[0];
					string strStock = entry.ShopItemData.bLimitAmount ? $", {ShopManager.Instance.iGetLimitedItemAmountLeft(entry.ShopItemData)} left" : "";
					Console.WriteLine($"offered: {strItemName(entry)} for {cost.m_iAmount} {cost.m_eResourceType}{strStock}");
				}
			};
			Action<GameObject, ShopAssortment> onClosed = (_goEntity, _assortment) => Console.WriteLine($"shop closed: {_assortment.m_goShopObject.name}");
			UnityEventManager<PlayerEvent>.Instance.AddListener(onResource);
			UnityEventManager<ShopEvent>.Instance.AddListener(onShopObject);
			ProgressionSaveData.OnProgressionMilestoneUnlocked += onMilestone;
			PlayerEntityController.AbilityUnlockedEvent += onAbility;
			ShopManager.s_shopOpenedEvent += onOpened;
			ShopManager.s_shopClosedEvent += onClosed;

			// Behind the player a shop object, and a shop keeper further back.
			Vector3 v3Start = player.transform.position;
			ShopObject shopObject = HeadlessWorld.CreateAbilityShopObject(HeadlessWorld.CreateAbility("ShopSpell"), 40, v3Start + new Vector3(0f, 0f, -3f));
			ShopAssortment assortment = HeadlessWorld.AddSellArtifactCategory(HeadlessWorld.CreateShopAssortment("Shop",
				HeadlessWorld.CreateHealthShopItemEntry(30),
				HeadlessWorld.CreateMilestoneShopItemEntry(HeadlessWorld.CreateMilestone("ShopMilestone"), 50),
				HeadlessWorld.CreateCreditShopItemEntry(5, 10, 2)));
			Interactable shopKeeper = HeadlessWorld.CreateShopKeeper(assortment, v3Start + new Vector3(0f, 0f, -7f));
			EngineLoop.Step();

			// A reward event of the game brings the player's currency to c_iShopCurrency.
			HeadlessWorld.CreateModifyResourceEvent(c_iShopCurrency - PlayerEntityController.StaticPlayerResources.iCurrency).OnActivation(player.gameObject);

			WalkUntil(0f, -1f, () => EntityInteractionComponent.Player1Interactable == (IInteractable)shopObject);
			PressInteract();
			WalkUntil(0f, -1f, () => EntityInteractionComponent.Player1Interactable == (IInteractable)shopKeeper);
			PressInteract();

			ShopAssortment shop = ShopManager.Instance.CurrentAssortmentInstance;
			if (shop != null)
			{
				// The entries the player picks on the shop screen, in order.
				ShopCategory category = shop.liShopCategories[0];
				foreach (int i in new[] { 0, 1, 1, 2, 2, 2, 0 })
				{
					ShopItemEntry entry = category.liShopItems[i];
					Console.WriteLine(HeadlessWorld.bBuyShopItem(category, entry, player) ? $"bought: {strItemName(entry)}"
						: $"refused: {strItemName(entry)} ({(entry.bIsSoldOut() ? "sold out" : "can't afford")}, {PlayerEntityController.StaticPlayerResources.iCurrency} Currency)");
				}

				// The sell category lists the player's artifacts; one sold pays currency, dropped
				// at the shop keeper.
				ShopCategory sellCategory = shop.liShopCategories[1];
				if (sellCategory.liShopItems.Count > 0)
				{
					ShopItemEntry entry = sellCategory.liShopItems[0];
					Console.WriteLine(HeadlessWorld.bBuyShopItem(sellCategory, entry, player) ? $"sold: {strItemName(entry)}" : $"not sold: {strItemName(entry)}");
				}

				// Closing drops the health bought at the player, who picks it up.
				float fHealth = player.DataSheetInstance.fHealth;
				bool bPickedUp = false;
				Action<DropPickUpEvent> onPickedUp = _event => bPickedUp |= _event.m_eDropType == DropEntry.DropType.Health;
				UnityEventManager<DropEvent>.Instance.AddListener(onPickedUp);
				ShopManager.Instance.CloseShop(null);
				RunUntil(() => bPickedUp);
				UnityEventManager<DropEvent>.Instance.RemoveListener(onPickedUp);
				Console.WriteLine($"{player.name} " + (bPickedUp ? "picked up the health bought" : "found no health drop") + $", health {fHealth} -> {player.DataSheetInstance.fHealth}");
			}
			WalkUntil(0f, 1f, () => player.transform.position.z >= v3Start.z);
			PlayerResources resources = PlayerEntityController.StaticPlayerResources;
			Console.WriteLine($"{player.name} at {player.transform.position} holds {resources.iCurrency} Currency, {resources.iCredit} Credit");

			UnityEventManager<PlayerEvent>.Instance.RemoveListener(onResource);
			UnityEventManager<ShopEvent>.Instance.RemoveListener(onShopObject);
			ProgressionSaveData.OnProgressionMilestoneUnlocked -= onMilestone;
			PlayerEntityController.AbilityUnlockedEvent -= onAbility;
			ShopManager.s_shopOpenedEvent -= onOpened;
			ShopManager.s_shopClosedEvent -= onClosed;
		}

		private static string strItemName(ShopItemEntry _entry)
		{
			return ((UnityEngine.Object)_entry.ShopItemData.IShopItem).name;
		}
	}
}
