using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.Keywords;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Startup;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Faults seen in runs: milestone load order, Invincible ending at zero health,
    /// blocked respawn.
    /// </summary>
    public class FaultTests : GameTestBase
    {
        /// <summary>
        /// The milestone's stat mod, unlocked in one start, raises the health once in the next.
        /// </summary>
        [Fact]
        public void UnlockedMilestoneListedInSceneLoadsWithItsStatModInNewStart()
        {
            EntityStatMod_SO vigour = HeadlessWorld.CreateAsset<EntityStatMod_SO>("Vigour");
            vigour.strGuid = "ft-vigour";
            Addressables.RegisterAsset(vigour.strGuid, vigour);
            // The mod is added straight into the list field and adds 20 health.
            HeadlessWorld.Get<List<EntityStatModification>>(vigour.StatModificationList, "m_liStatModifications")
                .Add(new EntityStatModification("Vigour", EntityStatModification.StatModificationType.Health, 20f, false));
            ProgressionMilestoneBase_SO milestone = HeadlessWorld.CreateAsset<ProgressionMilestoneBase_SO>("Milestone");
            milestone.strGuid = "ft-milestone";
            HeadlessWorld.Get<List<ScriptableObject>>(milestone, "m_liUnlockables").Add(vigour);
            StartWorld();
            // True means this is the first unlock, which the save then records.
            Assert.True(milestone.bUnlock());

            // This starts anew. The milestone is listed in the fresh world's initializer before
            // any frame runs.
            EngineLoop.Reset();
            HeadlessWorld.CreateWorld();
            HeadlessWorld.Get<List<ProgressionMilestoneBase_SO>>(Object.FindObjectOfType<PlayerProgressionInitializer>(), "m_liProgressionMilestones").Add(milestone);
            EngineLoop.RunFrames(2);

            Entity player = HeadlessWorld.GetPlayerEntity(0);
            Assert.Empty(m_liLoggedExceptions);
            // 120 is 100 plus the 20 from Vigour applied once. Two applications would give 140.
            Assert.Equal(120f, player.DataSheetInstance.fMaxHealth);
            Assert.Equal(120f, player.DataSheetInstance.fHealth);
        }

        [Fact]
        public void InvincibleEndingAtZeroHealthDefeatsEntity()
        {
            Entity player = StartWorld(out SingleEntitySpawner spawner);
            Entity enemy = spawner.SpawnedEntity;
            enemy.TryApplyEffectGroup(HeadlessWorld.CreateKeywordEffectGroup("Invincible", 0.5f, HeadlessWorld.CreateAsset<InvincibleKeyword>("InvincibleKeyword")), enemy, enemy);
            enemy.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Hit", 60f), player, player);
            // Ten frames is well inside the 0.5 s of Invincible, so the 60 damage does not defeat
            // the enemy yet.
            EngineLoop.RunFrames(10);
            Assert.False(spawner.bEntityDefeated);

            // After 40 frames in all, about 0.67 s, Invincible has ended and the enemy at zero
            // health is defeated.
            EngineLoop.RunFrames(30);
            Assert.True(spawner.bEntityDefeated);
            Assert.Empty(m_liLoggedExceptions);
        }

        [Fact]
        public void BlockedSpawnerDoesNotRespawnDestroyedEntity()
        {
            StartWorld(out SingleEntitySpawner spawner);
            SetField(spawner, "m_bRespawnEntity", true);
            SetField(spawner, "m_fRespawnDelay", 0.5f);

            spawner.SpawnedEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.KillZone), false);
            // The block comes after the destroy but before the 0.5 s delay ends. The 60 frames
            // that follow, 1 s, outlast that delay.
            spawner.BlockRespawn();
            EngineLoop.RunFrames(60);
            Assert.Null(spawner.SpawnedEntity);
        }
    }
}
