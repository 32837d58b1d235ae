using ELLEDEX.AbilityArea;
using ELLEDEX.Artifacts;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.Interactables;
using ELLEDEX.Interactables.DataConditions;
using ELLEDEX.Keywords;
using ELLEDEX.Shop;
using ELLEDEX.Startup;
using Rewired;
using UnityEngine;
using Xunit;
using static ELLEDEX.Entities.EntityDataEnums;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that need a part the start's prefabs hold: the targeting trigger, the ability area's
    /// body, the entity's restore interactable and material, the shop screen's opening.
    /// </summary>
    public class PrefabTests : GameTestBase
    {
        /// <summary>
        /// Job: on a gamepad the hard-lock press locks the enemy in the targeting trigger in front
        /// of the player, a second press releases it, and a lock armed with nothing in the trigger
        /// picks up the enemy once it comes in.
        /// </summary>
        [Fact]
        public void HardLockPressLocksEnemyInTargetingTrigger()
        {
            StartWorld(out SingleEntitySpawner enemySpawner);
            Entity enemy = enemySpawner.SpawnedEntity;
            Joystick pad = new Joystick(0, "Pad");
            ReInput.players.GetPlayer(0).controllers.AddController(pad);
            pad.SetButton(0, true);
            PlayerCursorController cursor = EntityPossessionManager.Instance.GetPlayerController(0).CursorController;
            RunInputFrames(3);

            Press("HardLockPress");
            Assert.True(cursor.TargetingData.bHardLock);
            Assert.Same(enemy, cursor.TargetingTrigger.BestTargetableEntity);
            Press("HardLockPress");
            Assert.False(cursor.TargetingData.bHardLock);

            enemy.Teleport(new Vector3(0f, 0f, -5f), Quaternion.identity);
            RunInputFrames(3);
            Press("HardLockPress");
            Assert.Null(cursor.TargetingTrigger.BestTargetableEntity);
            enemy.Teleport(new Vector3(0f, 0f, 5f), Quaternion.identity);
            RunInputFrames(3);

            Assert.True(cursor.TargetingData.bHardLock);
            Assert.Same(enemy, cursor.TargetingTrigger.BestTargetableEntity);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: a fire nova cast by input beside a barrier that opens on Heat damage opens it.
        /// </summary>
        [Fact]
        public void FireNovaCastByInputOpensHeatBarrier()
        {
            StartWorld();
            HeadlessWorld.AddAbilities(1f);
            Interactable barrier = HeadlessWorld.CreateInteractable("Barrier", new Vector3(2f, 0f, 0f), Interactable.InteractionType.EffectBased, false);
            AffectedByDamageTypeCondition onHeat = new AffectedByDamageTypeCondition();
            SetField(onHeat, "m_eTComparer", IsComparer.Is);
            SetField(onHeat, "m_eTCompareValue", Damage.DamageType.Heat);
            HeadlessWorld.AddEffectHandler(barrier, onHeat);
            SpellAbility nova = HeadlessWorld.CreateAreaAbility<SpellAbility>("FireNova", AbilityBase.AbilityType.OffensiveSpell, 5f, 3f, 0.25f);
            nova.liAbilityEffectGroups[0].SetEffectGroup(HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 1f));
            HeadlessWorld.EquipPlayerSpell(0, nova, SpellSelectionPreset.SpellSlot.Slot1);
            // Ability state machines start on cooldown.
            RunInputFrames(65);

            Press("Spell1");
            RunInputFrames(10);

            Assert.True(barrier.bInteractableActive);
        }

        /// <summary>
        /// Job: the enemy's lingering area that destroys projectiles stops the player's bolt,
        /// which hurts nobody.
        /// </summary>
        [Fact]
        public void DestructiveAreaStopsBolt()
        {
            StartWorld(out SingleEntitySpawner enemySpawner);
            HeadlessWorld.AddAbilities(1f);
            HeadlessWorld.EquipPlayerSpell(0, HeadlessWorld.CreateProjectileSpell("Bolt", 10f, 1.5f, 0.25f), SpellSelectionPreset.SpellSlot.Slot1);
            AbilityBase ward = HeadlessWorld.CreateAreaAbility<AbilityBase>("Ward", AbilityBase.AbilityType.EntityAbility, 0f, 2f, 0.25f);
            ward.liAbilityEffectGroups.Clear();
            AbilityAreaData area = HeadlessWorld.Get<AbilityAreaData>(HeadlessWorld.Get<object>(ward, "m_areaData"), "m_areaData");
            area.bDestructive = true;
            area.eDuration = AbilityAreaData.Duration.Lingering;
            area.fLingerDuration = 3f;
            RunInputFrames(65);

            Assert.True(HeadlessWorld.UseAbility(enemySpawner.SpawnedEntity, ward));
            Press("Spell1");
            RunInputFrames(60);

            Assert.Equal(50f, enemySpawner.SpawnedEntity.DataSheetInstance.fHealth);
        }

        /// <summary>
        /// Job: a revivable ally defeated and left standing is marked Defeated; the player walks
        /// up to it and interacts, and its restore interactable revives it at half health.
        /// </summary>
        [Fact]
        public void InteractingWithDefeatedRevivableEntityRevivesItAtHalfHealth()
        {
            Entity player = StartWorld();
            EntityDataSheet allyDataSheet = HeadlessWorld.CreateDataSheet("Ally", Affiliation.PlayerAlly, 40f, false);
            SetField(allyDataSheet, "m_bIsRevivable", true);
            Entity ally = Spawn(allyDataSheet, new Vector3(-3f, 0f, 0f)).SpawnedEntity;
            ally.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 50f), player, player);
            RunInputFrames(2);
            Assert.True(ally.bHasKeyword<DefeatedKeyword>());

            Walk("MoveHorizontal", -1f, 25);
            Press("Interact");

            Assert.False(ally.bDefeated);
            Assert.False(ally.bHasKeyword<DefeatedKeyword>());
            Assert.Equal(20f, ally.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: two magnetic entities within each other's magnetic trigger pull each other closer.
        /// </summary>
        [Fact]
        public void MagneticEntitiesPullEachOther()
        {
            StartWorld();
            EntityDataSheet rockDataSheet = HeadlessWorld.CreateDataSheet("Rock", Affiliation.Neutral, 40f, true);
            Entity rockA = Spawn(rockDataSheet, new Vector3(-4f, 0f, 0f)).SpawnedEntity;
            Entity rockB = Spawn(rockDataSheet, new Vector3(-8f, 0f, 0f)).SpawnedEntity;
            EntityEffectGroup magnetism = HeadlessWorld.CreateKeywordEffectGroup("Magnetism", 5f, HeadlessWorld.CreateMagneticKeyword(6f, 40f));
            rockA.TryApplyEffectGroup(magnetism, rockA, rockA);
            rockB.TryApplyEffectGroup(magnetism, rockB, rockB);

            RunInputFrames(60);

            Assert.True(rockA.transform.position.x < -5f);
            Assert.True(rockB.transform.position.x > -7f);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: the player's artifact is offered in the sell category of the shop it opens; sold,
        /// it leaves the player, whose payment drops and is picked up as currency.
        /// </summary>
        [Fact]
        public void ArtifactIsSoldInSellCategoryForCurrency()
        {
            Entity player = StartWorld();
            HeadlessWorld.CreateShopManager();
            PlayerEntityController controller = EntityPossessionManager.Instance.GetPlayerController(0);
            ArtifactData artifact = HeadlessWorld.CreateArtifact("Artifact", HeadlessWorld.CreateAbility("Bolt"), 25f);
            controller.AddArtifact(artifact, ArtifactChangeSource.Shop);
            HeadlessWorld.CreateShopKeeper(HeadlessWorld.AddSellArtifactCategory(HeadlessWorld.CreateShopAssortment("Shop")), player.transform.position + new Vector3(0f, 0f, -1f));
            EngineLoop.RunFrames(3);

            Press("Interact");
            ShopCategory sellCategory = ShopManager.Instance.CurrentAssortmentInstance.liShopCategories[1];
            ShopItemEntry entry = Assert.Single(sellCategory.liShopItems);
            Assert.Same(artifact, entry.ShopItemData.IShopItem);
            Assert.True(HeadlessWorld.bBuyShopItem(sellCategory, entry, player));
            EngineLoop.RunFrames(120);

            Assert.False(controller.PlayerArtifactData.bHasArtifact(artifact));
            Assert.Equal(HeadlessWorld.c_iSellArtifactPayment, PlayerEntityController.StaticPlayerResources.iCurrency);
            Assert.Empty(m_liLoggedExceptions);
        }
    }
}
