using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameState;
using ELLEDEX.Keywords;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.Startup;
using ELLEDEX.World;
using Rewired;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;
using static ELLEDEX.Entities.EntityDataEnums;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace Game.Tests
{
    public class PossessionTests : GameTestBase
    {
        /// <summary>
        /// The start's world with the player prefab's interaction and artifact parts and a thrall
        /// 3 m to the player's right in a loaded room.
        /// </summary>
        private static (Entity player, Entity thrall) CreateWorldWithThrall()
        {
            Entity player = StartWorld();
            return (player, Spawn(HeadlessWorld.CreatePossessableDataSheet("Thrall", 30f), new Vector3(3f, 0f, 0f)).SpawnedEntity);
        }

        /// <summary>
        /// A possession effect cast by the player's entity gives player 0 the thrall: input moves
        /// the thrall, not the player's body, and the player returns to its body when the effect
        /// ends, the thrall going back to its AI. A keyword that changes affiliation makes the
        /// thrall a player ally only while it is possessed.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PossessionEffectSwitchesControlledEntityUntilItEnds(bool _bChangeAffiliation)
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            EntityEffectGroup possession = HeadlessWorld.CreatePossessionEffectGroup("Possession", 2f);
            SetField(((KeywordEffectGroupEntry)possession.liEffects[0]).Effect.liApplyKeywords[0].m_keyword, "m_bChangeAffiliation", _bChangeAffiliation);
            thrall.TryApplyEffectGroup(possession, player, player);

            Assert.Same(thrall, HeadlessWorld.GetPlayerEntity(0));
            Assert.Same(player.PlayerEntityController, thrall.PlayerEntityController);
            Assert.Equal(_bChangeAffiliation ? Affiliation.PlayerAlly : Affiliation.Enemy, thrall.eGetAffiliation());
            Walk("MoveHorizontal", 1f, 60);
            RunInputFrames(1);
            Assert.True(thrall.transform.position.x > 5f, $"thrall at {thrall.transform.position}");
            Assert.Equal(Vector3.zero, player.transform.position);

            RunInputFrames(90);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.False(player.PlayerEntityController.bOverridePossessingEntity);
            Assert.NotNull(thrall.AIEntityController);
            Assert.Equal(Affiliation.Enemy, thrall.eGetAffiliation());
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Damage down to zero health defeats an entity on its next update; a data sheet that
        /// destroys itself takes the entity out of the world, one that does not leaves it lying
        /// defeated with the defeated effect group.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DefeatAtZeroHealthDestroysPerDataSheet(bool _bDestroySelf)
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            SetField(thrall.DataSheet, "m_bDestroySelf", _bDestroySelf);
            List<string> liEvents = RecordDefeatAndDestroy(thrall);

            thrall.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 29f), player, player);
            RunInputFrames(3);
            Assert.Empty(liEvents);
            thrall.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike2", 29f), player, player);
            RunInputFrames(3);

            // A destroyed entity goes back to the entity pool, inactive.
            Assert.Equal(_bDestroySelf ? new[] { "defeated", "destroyed" } : new[] { "defeated" }, liEvents);
            Assert.Equal(!_bDestroySelf, thrall.gameObject.activeInHierarchy);
            if (!_bDestroySelf)
            {
                Assert.True(thrall.bDefeated);
                Assert.Equal(0f, thrall.DataSheetInstance.fHealth);
                Assert.True(thrall.bHasEffectGroup(Constants.Instance.EntityConstants.DefeatedEffectGroup));
            }
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Player 0's defeat reaches the spawner: once all players are down it waits its respawn
        /// time, destroys the old body and spawns a new one at full health that player 0 possesses.
        /// </summary>
        [Fact]
        public void PlayerDefeatRespawnsPossessedBodyAfterDelay()
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            HeadlessWorld.RespawnPlayersWhenAllDefeated();
            List<int> liDefeatedPlayers = new List<int>();
            UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerDefeatedEvent>(_event => liDefeatedPlayers.Add(_event.m_iPlayerId));

            player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 100f), thrall, thrall);
            RunInputFrames(2);
            Assert.True(player.bDefeated);
            Assert.Equal(new[] { 0 }, liDefeatedPlayers);
            Assert.True(PlayerEntitySpawner.Instance.bAllPlayersDefeated);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));

            RunInputFrames(170);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            RunInputFrames(15);
            Entity newPlayer = HeadlessWorld.GetPlayerEntity(0);
            Assert.NotSame(player, newPlayer);
            Assert.True(player == null || player.bDestroyed);
            Assert.False(newPlayer.bDefeated);
            Assert.Equal(100f, newPlayer.DataSheetInstance.fHealth);
            Assert.False(PlayerEntitySpawner.Instance.bAllPlayersDefeated);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// The companion effect makes the thrall player 0's companion, an ally; when the player's
        /// body is destroyed for the respawn, the companion is released and destroyed with it.
        /// </summary>
        [Fact]
        public void CompanionIsDestroyedWithPlayerBodyOnRespawn()
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            HeadlessWorld.RespawnPlayersWhenAllDefeated();
            List<string> liEvents = RecordDefeatAndDestroy(thrall);

            thrall.TryApplyEffectGroup(Constants.Instance.EffectConstants.CompanionEffectGroup, player, player);
            Assert.Same(thrall, player.PlayerEntityController.CompanionEntity);
            Assert.Equal(Affiliation.PlayerAlly, thrall.eGetAffiliation());
            Assert.Equal(60f, thrall.DataSheetInstance.fHealth);

            player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 100f), null, null);
            RunInputFrames(200);
            Assert.NotSame(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.Equal(new[] { "destroyed" }, liEvents);
            Assert.Null(HeadlessWorld.GetPlayerEntity(0).PlayerEntityController.CompanionEntity);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// The body a player controls through possession can die: its destruction hands the
        /// player back its own body at once.
        /// </summary>
        [Fact]
        public void DestroyingPossessedEntityReturnsPlayerToOwnBody()
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            List<string> liEvents = RecordDefeatAndDestroy(thrall);
            thrall.TryApplyEffectGroup(HeadlessWorld.CreatePossessionEffectGroup("Possession", 10f), player, player);
            Assert.Same(thrall, HeadlessWorld.GetPlayerEntity(0));

            thrall.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 30f), player, player);
            RunInputFrames(3);

            Assert.Equal(new[] { "defeated", "destroyed" }, liEvents);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.False(player.PlayerEntityController.bOverridePossessingEntity);
            Assert.False(player.bDefeated);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Co-op: a second player joining gets an entity from the spawner that player 1's stick
        /// moves, while player 0's entity stands.
        /// </summary>
        [Fact]
        public void CoopPlayerEntityMovesByItsOwnStick()
        {
            Entity player = StartWorld();
            // What the co-op join screen calls when a second player joins.
            GameStateManager.OnCoopPlayerJoined();
            PlayerEntitySpawner.Instance.SpawnCoopPlayerEntity(new Vector3(-3f, 0f, 0f));
            RunInputFrames(2);
            Entity coopPlayer = HeadlessWorld.GetPlayerEntity(1);
            Assert.NotSame(player, coopPlayer);
            Assert.Equal(1, coopPlayer.iPlayerId);

            ReInput.players.GetPlayer(1).SetAxis("MoveHorizontal", -1f);
            RunInputFrames(60);

            Assert.True(coopPlayer.transform.position.x < -6f, $"player 1 at {coopPlayer.transform.position}");
            Assert.Equal(Vector3.zero, player.transform.position);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Co-op: player 0 defeated while player 1 still stands is not all players down; when
        /// player 1 then leaves co-op, no player is left alive, so all players are defeated and
        /// player 0 gets a new body after the respawn time.
        /// </summary>
        [Fact]
        public void LeavingCoopWithPlayerOneDefeatedDefeatsAllPlayersAndRespawns()
        {
            Entity player = StartCoopWorldWithoutEnemy(new Vector3(-3f, 0f, 0f));
            HeadlessWorld.RespawnPlayersWhenAllDefeated();
            player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 100f), null, null);
            RunInputFrames(2);
            Assert.True(player.bDefeated);
            Assert.False(PlayerEntitySpawner.Instance.bAllPlayersDefeated);

            // The game's entry for player 2 leaving co-op.
            EntityPossessionManager.Instance.LeaveCoopMode();
            RunInputFrames(2);
            Assert.True(PlayerEntitySpawner.Instance.bAllPlayersDefeated);

            RunInputFrames(200);
            Entity newPlayer = HeadlessWorld.GetPlayerEntity(0);
            Assert.NotSame(player, newPlayer);
            Assert.False(newPlayer.bDefeated);
            Assert.False(PlayerEntitySpawner.Instance.bAllPlayersDefeated);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Walking into a teleportation trigger covers the screen; once covered the player is moved
        /// to the trigger's target, and input is back once the screen is uncovered.
        /// </summary>
        [Fact]
        public void TeleportationTriggerMovesPlayerToItsTargetAfterTheTransition()
        {
            // The enemy goes: a player in combat is not to enter a portal.
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            enemySpawner.SpawnedEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Despawn));
            GameObject goTrigger = HeadlessWorld.CreateSceneObject("Teleporter", new Vector3(-3f, 0f, 0f));
            BoxCollider box = goTrigger.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = Vector3.up;
            box.size = new Vector3(2f, 2f, 2f);
            Transform tTarget = new GameObject("Target").transform;
            tTarget.position = new Vector3(8f, 0f, 8f);
            PlayerTeleportationTrigger teleporter = HeadlessWorld.Add<PlayerTeleportationTrigger>(goTrigger);
            teleporter.SetConnection(new WorldRoomSpawnData(tTarget, tTarget, tTarget, tTarget));
            HeadlessWorld.Wire(goTrigger);
            goTrigger.SetActive(true);

            Walk("MoveHorizontal", -1f, 30);
            Assert.True(LoadingScreen.bLoadingScreenVisible);
            Assert.True(player.transform.position.x < -1f);
            RunInputFrames(120);

            Assert.False(LoadingScreen.bLoadingScreenVisible);
            Assert.Equal(tTarget.position, player.transform.position);
            Walk("MoveVertical", 1f, 30);
            Assert.True(player.transform.position.z > 9f, $"player at {player.transform.position}");
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Co-op: a scene load trigger that keeps the players' positions leaves player 1's entity
        /// where it stood once the screen is uncovered.
        /// </summary>
        [Fact]
        public void SceneLoadTriggerKeepsCoopPlayerPositionWithoutReset()
        {
            StartCoopWorldWithoutEnemy(new Vector3(3f, 0f, 0f));
            Entity coopPlayer = HeadlessWorld.GetPlayerEntity(1);
            GameObject goTrigger = HeadlessWorld.CreateSceneObject("SceneLoad", new Vector3(-3f, 0f, 0f));
            BoxCollider box = goTrigger.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = Vector3.up;
            box.size = new Vector3(2f, 2f, 2f);
            HeadlessWorld.Add<SceneLoadTrigger>(goTrigger);
            HeadlessWorld.Wire(goTrigger);
            goTrigger.SetActive(true);

            Walk("MoveHorizontal", -1f, 30);
            Assert.True(LoadingScreen.bLoadingScreenVisible);
            Vector3 v3CoopPosition = coopPlayer.transform.position;
            RunInputFrames(120);

            Assert.False(LoadingScreen.bLoadingScreenVisible);
            Assert.Equal(v3CoopPosition, coopPlayer.transform.position);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Co-op: out of combat, player 0's wand stows itself once unused for the auto-stow time
        /// (6 s) while player 1 has no entity; player 1's controller takes the wand event without
        /// an exception.
        /// </summary>
        [Fact]
        public void WandStowsWhileCoopPlayerHasNoEntity()
        {
            Entity player = StartCoopWorldWithoutEnemy(new Vector3(-3f, 0f, 0f));
            HeadlessWorld.GetPlayerEntity(1).DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.KillZone));
            Assert.True(player.PlayerEntityController.SpellHandler.bWandActive);

            RunInputFrames(400);

            Assert.False(player.PlayerEntityController.SpellHandler.bWandActive);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A possession that ends while its target is still transformed never took hold, so the
        /// player keeps its body and the target keeps its affiliation.
        /// </summary>
        [Fact]
        public void PossessionEndingDuringTransformKeepsAffiliation()
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            KeywordEffectGroupEntry transform = HeadlessWorld.CreateKeywordEntry(HeadlessWorld.CreateAsset<TransformKeyword>("TransformKeyword"));
            transform.Effect.liApplyKeywords[0].m_liParameters.Add(new KeywordParameter(HeadlessWorld.CreateDataSheet("Frog", Affiliation.Enemy, 20f, true)));
            thrall.TryApplyEffectGroup(HeadlessWorld.CreateEffectGroup("Transform", EntityEffectDataEnums.DurationType.Temporary, 3f, transform), thrall, thrall);
            EntityEffectGroup possession = HeadlessWorld.CreatePossessionEffectGroup("Possession", 0.5f);
            SetField(((KeywordEffectGroupEntry)possession.liEffects[0]).Effect.liApplyKeywords[0].m_keyword, "m_bChangeAffiliation", true);
            thrall.TryApplyEffectGroup(possession, player, player);

            RunInputFrames(60);
            Assert.Equal("Frog", thrall.DataSheetInstance.strDebugName);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.Equal(Affiliation.Enemy, thrall.eGetAffiliation());
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Starts the world with its enemy despawned, and a second player joined whose entity
        /// stands at the given position; returns player 0's entity.
        /// </summary>
        private Entity StartCoopWorldWithoutEnemy(Vector3 _v3CoopPosition)
        {
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            enemySpawner.SpawnedEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Despawn));
            GameStateManager.OnCoopPlayerJoined();
            PlayerEntitySpawner.Instance.SpawnCoopPlayerEntity(_v3CoopPosition);
            RunInputFrames(2);
            return player;
        }

        private static List<string> RecordDefeatAndDestroy(Entity _entity)
        {
            List<string> liEvents = new List<string>();
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityDefeatedEvent>(_event =>
            {
                if (_event.m_entitySender == _entity)
                {
                    liEvents.Add("defeated");
                }
            });
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityDestroyedEvent>(_event =>
            {
                if (_event.m_entitySender == _entity)
                {
                    liEvents.Add("destroyed");
                }
            });
            return liEvents;
        }
    }
}
