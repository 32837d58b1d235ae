using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.EntityAbilities;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Shop;
using ELLEDEX.Startup;
using UnityEngine;
using Xunit;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace Game.Tests
{
    public class ShopTests : GameTestBase
    {
        private static PlayerResources Resources => PlayerEntityController.StaticPlayerResources;

        /// <summary>
        /// The start's world with a shop manager, health drops and player 0 able to interact,
        /// paid _iCurrency through the game's reward event.
        /// </summary>
        private static Entity CreateShopWorld(int _iCurrency)
        {
            Entity player = StartWorld();
            HeadlessWorld.CreateShopManager();
            HeadlessWorld.CreateModifyResourceEvent(_iCurrency - Resources.iCurrency).OnActivation(player.gameObject);
            return player;
        }

        /// <summary>
        /// A shop keeper selling the entry in reach of the player, which the player interacts
        /// with; returns the open shop's first category.
        /// </summary>
        private static ShopCategory OpenShop(Entity _player, ShopItemEntry _entry)
        {
            HeadlessWorld.CreateShopKeeper(HeadlessWorld.CreateShopAssortment("Shop", _entry), _player.transform.position + new Vector3(0f, 0f, -1f));
            EngineLoop.RunFrames(3);
            Press("Interact");
            Assert.NotNull(ShopManager.Instance.CurrentAssortmentInstance);
            return ShopManager.Instance.CurrentAssortmentInstance.liShopCategories[0];
        }

        /// <summary>
        /// Job: interacting with the shop keeper opens its shop; buying health pays its currency
        /// cost at once and the health, dropped when the shop closes, heals the player.
        /// </summary>
        [Fact]
        public void BoughtHealthIsPaidAndHealsWhenTheShopCloses()
        {
            Entity player = CreateShopWorld(50);
            player.ModifyHealth(-10f);
            ShopCategory category = OpenShop(player, HeadlessWorld.CreateHealthShopItemEntry(30));

            Assert.True(HeadlessWorld.bBuyShopItem(category, category.liShopItems[0], player));
            Assert.Equal(20, Resources.iCurrency);
            Assert.Equal(90f, player.DataSheetInstance.fHealth);

            ShopManager.Instance.CloseShop(null);
            EngineLoop.RunFrames(120);
            Assert.Null(ShopManager.Instance.CurrentAssortmentInstance);
            Assert.Equal(100f, player.DataSheetInstance.fHealth);
        }

        /// <summary>
        /// Job: with too little currency the item refuses the purchase: nothing is paid and no
        /// health drops when the shop closes.
        /// </summary>
        [Fact]
        public void TooLittleCurrencyBuysNothing()
        {
            Entity player = CreateShopWorld(20);
            player.ModifyHealth(-10f);
            ShopCategory category = OpenShop(player, HeadlessWorld.CreateHealthShopItemEntry(30));

            Assert.False(HeadlessWorld.bBuyShopItem(category, category.liShopItems[0], player));
            ShopManager.Instance.CloseShop(null);
            EngineLoop.RunFrames(120);
            Assert.Equal(20, Resources.iCurrency);
            Assert.Equal(90f, player.DataSheetInstance.fHealth);
        }

        /// <summary>
        /// Job: a limited item sells its stock, each purchase paid and granting its credit, and
        /// is sold out after.
        /// </summary>
        [Fact]
        public void LimitedItemSellsOutAfterItsStock()
        {
            Entity player = CreateShopWorld(100);
            int iCredit = Resources.iCredit;
            ShopCategory category = OpenShop(player, HeadlessWorld.CreateCreditShopItemEntry(5, 10, 2));
            ShopItemEntry entry = category.liShopItems[0];

            Assert.True(HeadlessWorld.bBuyShopItem(category, entry, player));
            Assert.False(entry.bIsSoldOut());
            Assert.True(HeadlessWorld.bBuyShopItem(category, entry, player));
            Assert.True(entry.bIsSoldOut());
            Assert.False(HeadlessWorld.bBuyShopItem(category, entry, player));
            Assert.Equal(80, Resources.iCurrency);
            Assert.Equal(iCredit + 10, Resources.iCredit);
        }

        /// <summary>
        /// Job: a milestone item unlocks its milestone and, sold out by the milestone condition,
        /// can't be bought again.
        /// </summary>
        [Fact]
        public void MilestoneItemUnlocksItsMilestoneAndSellsOut()
        {
            Entity player = CreateShopWorld(100);
            ProgressionMilestoneBase_SO milestone = HeadlessWorld.CreateMilestone("ShopMilestone");
            ShopCategory category = OpenShop(player, HeadlessWorld.CreateMilestoneShopItemEntry(milestone, 50));
            ShopItemEntry entry = category.liShopItems[0];
            Assert.False(entry.bIsSoldOut());

            Assert.True(HeadlessWorld.bBuyShopItem(category, entry, player));
            Assert.True(milestone.bIsUnlocked());
            Assert.True(entry.bIsSoldOut());
            Assert.False(HeadlessWorld.bBuyShopItem(category, entry, player));
            Assert.Equal(50, Resources.iCurrency);
        }

        /// <summary>
        /// Job: a shop object in the world is bought with the interact input: with too little
        /// currency nothing happens; with enough it is paid, unlocks its spell and is gone.
        /// </summary>
        [Fact]
        public void ShopObjectBoughtByInteractionUnlocksItsSpell()
        {
            Entity player = CreateShopWorld(30);
            AbilityBase spell = HeadlessWorld.CreateAbility("ShopSpell" + player.GetInstanceID());
            ShopObject shopObject = HeadlessWorld.CreateAbilityShopObject(spell, 40, player.transform.position + new Vector3(0f, 0f, -1f));
            EngineLoop.RunFrames(3);

            Press("Interact");
            Assert.Equal(30, Resources.iCurrency);
            Assert.False(PlayerEntityController.bIsAbilityUnlocked(spell));
            Assert.True(shopObject != null);

            HeadlessWorld.CreateModifyResourceEvent(20).OnActivation(player.gameObject);
            Press("Interact");
            Assert.Equal(10, Resources.iCurrency);
            Assert.True(PlayerEntityController.bIsAbilityUnlocked(spell));
            Assert.True(shopObject == null);
        }

        /// <summary>
        /// A sale item costs the kept share of its price, rounded up, in the shop's own copy; the
        /// assortment asset keeps the full price.
        /// </summary>
        [Fact]
        public void SaleItemCostsTheKeptShareRoundedUpInTheShopsCopy()
        {
            Entity player = CreateShopWorld(100);
            SetField(Constants.Instance.ShopConstants, "m_iSaleDiscountRateInPercent", 70);
            ShopItemEntry entry = HeadlessWorld.CreateHealthShopItemEntry(25);
            SetField(entry, "m_bSaleItem", true);
            ShopCategory category = OpenShop(player, entry);

            Assert.Equal(18, category.liShopItems[0].ShopItemData.liItemCosts[0].m_iAmount);
            Assert.Equal(25, entry.ShopItemData.liItemCosts[0].m_iAmount);
            Assert.True(HeadlessWorld.bBuyShopItem(category, category.liShopItems[0], player));
            Assert.Equal(82, Resources.iCurrency);
        }
    }
}
