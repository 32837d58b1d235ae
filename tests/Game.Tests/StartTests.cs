using System.Collections.Generic;
using ELLEDEX.Entities;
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
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            List<EntityTakeDamageEvent> liDamage = new List<EntityTakeDamageEvent>();
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityTakeDamageEvent>(liDamage.Add);

            Assert.NotNull(player);
            Assert.True(player.bIsPossessed);
            Assert.Equal(0, player.iPlayerId);
            Assert.NotNull(enemySpawner.SpawnedEntity);

            Walk("MoveVertical", 1f, 60);
            RunInputFrames(30);

            EntityTakeDamageEvent damage = Assert.Single(liDamage);
            Assert.Same(player, damage.m_entitySender);
            Assert.Equal(10f, damage.m_fTotalActualDamage);
            Assert.Equal(90f, player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }
    }
}
