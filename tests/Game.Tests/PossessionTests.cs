using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Startup;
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
        private readonly List<string> m_liExceptions = new List<string>();

        public PossessionTests()
        {
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// The game logs and swallows exceptions in many handlers; any logged during the test
        /// fails it.
        /// </summary>
        private void OnLog(string _strCondition, string _strStackTrace, LogType _eType)
        {
            if (_eType == LogType.Exception)
            {
                m_liExceptions.Add(_strCondition + "\n" + _strStackTrace);
            }
        }

        private void AssertNoExceptions()
        {
            Application.logMessageReceived -= OnLog;
            Assert.Empty(m_liExceptions);
        }

        /// <summary>
        /// The start's world with the player prefab's interaction and artifact parts, a thrall
        /// 3 m to the player's right in a loaded room, and the frames until both stand.
        /// </summary>
        private static (Entity player, Entity thrall) CreateWorldWithThrall()
        {
            HeadlessWorld.CreateWorld();
            HeadlessWorld.AddPlayerSubComponent<EntityInteractionComponent>();
            HeadlessWorld.AddPlayerSubComponent<EntityArtifacts>();
            SingleEntitySpawner spawner = HeadlessWorld.CreateEntitySpawner(HeadlessWorld.CreatePossessableDataSheet("Thrall", 30f), new Vector3(3f, 0f, 0f));
            EngineLoop.RunFrames(2);
            spawner.OnDependantSceneLoaded();
            return (HeadlessWorld.GetPlayerEntity(0), spawner.SpawnedEntity);
        }

        private static void RunFrames(int _iFrames, string _strAxis = null, float _fValue = 0f)
        {
            Player rePlayer = ReInput.players.GetPlayer(0);
            for (int i = 0; i < _iFrames; i++)
            {
                if (_strAxis != null)
                {
                    rePlayer.SetAxis(_strAxis, _fValue);
                }
                ReInput.Tick();
                EngineLoop.Step();
            }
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
            RunFrames(60, "MoveHorizontal", 1f);
            RunFrames(1, "MoveHorizontal", 0f);
            Assert.True(thrall.transform.position.x > 5f, $"thrall at {thrall.transform.position}");
            Assert.Equal(Vector3.zero, player.transform.position);

            RunFrames(90);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.False(player.PlayerEntityController.bOverridePossessingEntity);
            Assert.NotNull(thrall.AIEntityController);
            Assert.Equal(Affiliation.Enemy, thrall.eGetAffiliation());
            AssertNoExceptions();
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
            HeadlessWorld.SetDefeatedEffectGroup();
            SetField(thrall.DataSheet, "m_bDestroySelf", _bDestroySelf);
            List<string> liEvents = RecordDefeatAndDestroy(thrall);

            thrall.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 29f), player, player);
            RunFrames(3);
            Assert.Empty(liEvents);
            thrall.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike2", 29f), player, player);
            RunFrames(3);

            // A destroyed entity goes back to the entity pool, inactive.
            Assert.Equal(_bDestroySelf ? new[] { "defeated", "destroyed" } : new[] { "defeated" }, liEvents);
            Assert.Equal(!_bDestroySelf, thrall.gameObject.activeInHierarchy);
            if (!_bDestroySelf)
            {
                Assert.True(thrall.bDefeated);
                Assert.Equal(0f, thrall.DataSheetInstance.fHealth);
                Assert.True(thrall.bHasEffectGroup(Constants.Instance.EntityConstants.DefeatedEffectGroup));
            }
            AssertNoExceptions();
        }

        /// <summary>
        /// Player 0's defeat reaches the spawner: once all players are down it waits its respawn
        /// time, destroys the old body and spawns a new one at full health that player 0 possesses.
        /// </summary>
        [Fact]
        public void PlayerDefeatRespawnsPossessedBodyAfterDelay()
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            HeadlessWorld.SetDefeatedEffectGroup();
            HeadlessWorld.CreateRandomSeedManager();
            HeadlessWorld.RespawnPlayersWhenAllDefeated();
            List<int> liDefeatedPlayers = new List<int>();
            UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerDefeatedEvent>(_event => liDefeatedPlayers.Add(_event.m_iPlayerId));

            player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 100f), thrall, thrall);
            RunFrames(2);
            Assert.True(player.bDefeated);
            Assert.Equal(new[] { 0 }, liDefeatedPlayers);
            Assert.True(PlayerEntitySpawner.Instance.bAllPlayersDefeated);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));

            RunFrames(170);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            RunFrames(15);
            Entity newPlayer = HeadlessWorld.GetPlayerEntity(0);
            Assert.NotSame(player, newPlayer);
            Assert.True(player == null || player.bDestroyed);
            Assert.False(newPlayer.bDefeated);
            Assert.Equal(100f, newPlayer.DataSheetInstance.fHealth);
            Assert.False(PlayerEntitySpawner.Instance.bAllPlayersDefeated);
            AssertNoExceptions();
        }

        /// <summary>
        /// The companion effect makes the thrall player 0's companion, an ally; when the player's
        /// body is destroyed for the respawn, the companion is released and destroyed with it.
        /// </summary>
        [Fact]
        public void CompanionIsDestroyedWithPlayerBodyOnRespawn()
        {
            (Entity player, Entity thrall) = CreateWorldWithThrall();
            HeadlessWorld.SetDefeatedEffectGroup();
            HeadlessWorld.CreateRandomSeedManager();
            HeadlessWorld.RespawnPlayersWhenAllDefeated();
            List<string> liEvents = RecordDefeatAndDestroy(thrall);

            thrall.TryApplyEffectGroup(HeadlessWorld.SetCompanionEffectGroup(), player, player);
            Assert.Same(thrall, player.PlayerEntityController.CompanionEntity);
            Assert.Equal(Affiliation.PlayerAlly, thrall.eGetAffiliation());
            Assert.Equal(60f, thrall.DataSheetInstance.fHealth);

            player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 100f), null, null);
            RunFrames(200);
            Assert.NotSame(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.Equal(new[] { "destroyed" }, liEvents);
            Assert.Null(HeadlessWorld.GetPlayerEntity(0).PlayerEntityController.CompanionEntity);
            AssertNoExceptions();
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
            RunFrames(3);

            Assert.Equal(new[] { "defeated", "destroyed" }, liEvents);
            Assert.Same(player, HeadlessWorld.GetPlayerEntity(0));
            Assert.False(player.PlayerEntityController.bOverridePossessingEntity);
            Assert.False(player.bDefeated);
            AssertNoExceptions();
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
