using System.Collections.Generic;
using ELLEDEX.Consumables;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.GlobalAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.Keywords;
using ELLEDEX.Startup;
using Rewired;
using UnityEngine;
using Xunit;
using static ELLEDEX.Entities.EntityDataEnums;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that need what the core scene and the constants hold: the entity event manager's mana
    /// tick, the global ability manager, FX and AI data, the barrier group and the drop objects.
    /// </summary>
    public class CoreSceneTests : GameTestBase
    {
        /// <summary>
        /// Job: a spell costing a full mana bar is refused (no cast, no throw) while mana is still
        /// refilling from 0, and cast by the same press once the mana tick has filled the bar.
        /// </summary>
        [Fact]
        public void ManaCostSpellIsRefusedWhenShortAndCastOnceManaRefilled()
        {
            Entity player = StartWorld();
            HeadlessWorld.AddAbilities(1f);
            SpellAbility bolt = HeadlessWorld.CreateProjectileSpell("Bolt", 10f, 1.5f, 0.25f);
            bolt.ActivationData.m_iActivationCost = 300;
            HeadlessWorld.EquipPlayerSpell(0, bolt, SpellSelectionPreset.SpellSlot.Slot1);
            List<IAbilityGetter> liCasts = new List<IAbilityGetter>();
            player.SubComponent<EntityAbilityHandler>().OnActivatedAbility += _data => liCasts.Add(_data.IAbilityGetter);
            EntityAbilityResource mana = player.SubComponent<EntityAbilityResource>();

            RunInputFrames(65);
            Assert.InRange(mana.iCurrentMana, 1, 299);
            Press("Spell1");
            Assert.Empty(liCasts);

            RunInputFrames(120);
            Assert.Equal(300, mana.iCurrentMana);
            Press("Spell1");
            Assert.Same(bolt, Assert.Single(liCasts));
            Assert.Equal(0, mana.iCurrentMana);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: a global ability cast by the game event at a point (the interactable) hurts the
        /// enemy standing there, not the player it is cast for.
        /// </summary>
        [Fact]
        public void GlobalAbilityFromGameEventHurtsWhatStandsAtItsPoint()
        {
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            HeadlessWorld.AddAbilities(1f);
            GlobalAbilityRegistrationData registration = new GlobalAbilityRegistrationData();
            SetField(registration, "m_ability", HeadlessWorld.CreateAreaAbility<AbilityBase>("Quake", AbilityBase.AbilityType.EntityAbility, 10f, 1.5f, 0.25f));
            CastGlobalAbilityGameEvent castEvent = new CastGlobalAbilityGameEvent();
            SetField(castEvent, "m_globalAblityRegistrationData", registration);
            SetField(castEvent, "m_bInteractableIsTarget", true);
            GameObject goPoint = new GameObject("QuakePoint");
            goPoint.transform.position = enemySpawner.SpawnedEntity.transform.position;

            castEvent.OnActivation(player.gameObject, goPoint);
            RunInputFrames(30);

            Assert.Equal(40f, enemySpawner.SpawnedEntity.DataSheetInstance.fHealth);
            Assert.Equal(100f, player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: a target-type projectile of a global ability cast for the player homes on the
        /// visual centre of the enemy the player's cursor is locked on, not on the cursor.
        /// </summary>
        [Fact]
        public void GlobalTargetProjectileHomesOnEntityTheCursorSnappedOn()
        {
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            HeadlessWorld.AddAbilities(1f);
            SpellAbility bolt = HeadlessWorld.CreateProjectileSpell("Bolt", 10f, 1.5f, 0.25f);
            bolt.TargetingData.m_eTargetingType = AbilityBase.TargetingType.Target;
            GlobalAbilityRegistrationData registration = new GlobalAbilityRegistrationData();
            SetField(registration, "m_ability", bolt);
            CastGlobalAbilityGameEvent castEvent = new CastGlobalAbilityGameEvent();
            SetField(castEvent, "m_globalAblityRegistrationData", registration);
            // On a gamepad the hard-lock press snaps the cursor on the enemy in front.
            Joystick pad = new Joystick(0, "Pad");
            ReInput.players.GetPlayer(0).controllers.AddController(pad);
            pad.SetButton(0, true);
            RunInputFrames(3);
            Press("HardLockPress");
            Assert.Same(enemySpawner.SpawnedEntity, player.EntityCursor.CurrentSnapTargetEntity);

            castEvent.OnActivation(player.gameObject, player.gameObject);
            RunInputFrames(2);

            ProjectileSpawnData spawnData = HeadlessWorld.Get<ProjectileSpawnData>(Projectile.s_liSpawnedProjectiles[0], "m_projectileSpawnData");
            Assert.Same(enemySpawner.SpawnedEntity.tVisualCenterAnchor, spawnData.m_tProjectileTarget);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: a Transform keyword turns the enemy into the creature of its data sheet parameter
        /// while its group lasts, and back when the group ends.
        /// </summary>
        [Fact]
        public void TransformKeywordTurnsEntityIntoCreatureAndBack()
        {
            StartWorld(out SingleEntitySpawner enemySpawner);
            Entity enemy = enemySpawner.SpawnedEntity;
            KeywordEffectGroupEntry entry = HeadlessWorld.CreateKeywordEntry(HeadlessWorld.CreateAsset<TransformKeyword>("TransformKeyword"));
            entry.Effect.liApplyKeywords[0].m_liParameters.Add(new KeywordParameter(HeadlessWorld.CreateDataSheet("Frog", Affiliation.Enemy, 20f, true)));
            EntityEffectGroup transformGroup = HeadlessWorld.CreateEffectGroup("Transform", EntityEffectDataEnums.DurationType.Temporary, 1f, entry);

            enemy.TryApplyEffectGroup(transformGroup, enemy, enemy);
            RunInputFrames(30);
            Assert.Equal("Frog", enemy.DataSheetInstance.strDebugName);

            RunInputFrames(40);
            Assert.Equal("Enemy", enemy.DataSheetInstance.strDebugName);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: the block inputs event puts the barrier on the player and keeps its walk input
        /// from moving it until its time is over; then the player walks again.
        /// </summary>
        [Fact]
        public void BlockInputsEventBlocksPlayerInputUntilItsTimeIsOver()
        {
            Entity player = StartWorld();
            BlockInputsGameEvent blockEvent = new BlockInputsGameEvent();
            SetField(blockEvent, "m_fDuration", 0.5f);

            blockEvent.OnActivation(player.gameObject);
            Walk("MoveHorizontal", 1f, 20);
            Assert.True(player.bHasKeyword<BarrierKeyword>());
            Assert.Equal(0f, player.transform.position.x, 2);

            RunInputFrames(20);
            Walk("MoveHorizontal", 1f, 20);
            Assert.False(player.bHasKeyword<BarrierKeyword>());
            Assert.True(player.transform.position.x > 0.5f);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: shield, spell and consumable drops beside the player fly to it and are picked up:
        /// the shield points add to its shield, the spell is unlocked, the consumable is held.
        /// </summary>
        [Fact]
        public void ShieldSpellAndConsumableDropsArePickedUp()
        {
            Entity player = StartWorld();
            ShieldHealthResourceDrop shieldDrop = new ShieldHealthResourceDrop();
            SetField(shieldDrop, "m_eDropType", DropEntry.DropType.ShieldHealth);
            shieldDrop.SetResourceAmount(2);
            AbilityBase spell = HeadlessWorld.CreateAbility("DroppedSpell");
            SpellDrop spellDrop = new SpellDrop();
            SetField(spellDrop, "m_eDropType", DropEntry.DropType.Spell);
            SetField(spellDrop, "m_spellDrop", spell);
            ConsumableDrop consumableDrop = new ConsumableDrop();
            SetField(consumableDrop, "m_consumable", HeadlessWorld.CreateAsset<Consumable>("Potion"));

            foreach (DropBase drop in new DropBase[] { shieldDrop, spellDrop, consumableDrop })
            {
                DropManager.Instance.SpawnSingleDrop(HeadlessWorld.CreateDropEntry(drop), player.transform.position + Vector3.right);
            }
            EngineLoop.RunFrames(180);

            Assert.Equal(2f, player.SubComponent<EntityHealth>().fCurrentShieldHealth);
            Assert.True(PlayerEntityController.bIsAbilityUnlocked(spell));
            Assert.True(EntityPossessionManager.Instance.GetPlayerController(0).SpellHandler.bHasConsumable);
            Assert.Empty(Object.FindObjectsOfType<DropObject>());
            Assert.Empty(m_liLoggedExceptions);
        }
    }
}
