using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Startup;
using Rewired;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTestBase
    {
        /// <summary>
        /// The start's world: the core scene's initializer spawns the player through the spawner,
        /// player 0 possesses it, and walking it into the enemy lets the enemy's contact effect
        /// group deal its damage through the effect, damage dealer and health code.
        /// </summary>
        [Fact]
        public void StartSpawnsPossessedPlayerThatEnemyContactHurts()
        {
            List<string> liExceptions = new List<string>();
            Application.LogCallback onLog = (_strCondition, _strStackTrace, _eType) =>
            {
                if (_eType == LogType.Exception)
                {
                    liExceptions.Add(_strCondition + "\n" + _strStackTrace);
                }
            };
            Application.logMessageReceived += onLog;
            try
            {
                SingleEntitySpawner enemySpawner = HeadlessWorld.CreateWorld();
                List<EntityTakeDamageEvent> liDamage = new List<EntityTakeDamageEvent>();
                UnityEventManager<EntityEvent>.Instance.AddListener<EntityTakeDamageEvent>(liDamage.Add);
                EngineLoop.RunFrames(2);

                Entity player = HeadlessWorld.GetPlayerEntity(0);
                Assert.NotNull(player);
                Assert.True(player.bIsPossessed);
                Assert.Equal(0, player.iPlayerId);
                Assert.NotNull(enemySpawner.SpawnedEntity);

                Player rePlayer = ReInput.players.GetPlayer(0);
                for (int i = 0; i < 90; i++)
                {
                    rePlayer.SetAxis("MoveVertical", i < 60 ? 1f : 0f);
                    ReInput.Tick();
                    EngineLoop.Step();
                }
                rePlayer.SetAxis("MoveVertical", 0f);
                ReInput.Tick();

                EntityTakeDamageEvent damage = Assert.Single(liDamage);
                Assert.Same(player, damage.m_entitySender);
                Assert.Equal(10f, damage.m_fTotalActualDamage);
                Assert.Equal(90f, player.DataSheetInstance.fHealth);
                Assert.Empty(liExceptions);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
