using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.Startup;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;
using static ELLEDEX.Entities.EntityDataEnums;

namespace Game.Tests
{
    public class AbilitiesTests : GameTestBase
    {
        private const float c_fCooldown = 1f;

        private Entity m_player;
        private Entity m_enemy;
        private SpellAbility m_bolt;
        private readonly List<(IAbilityGetter ability, float fTime)> m_liCasts = new List<(IAbilityGetter, float)>();
        private readonly List<(Entity target, float fDamage, Entity owner)> m_liDamage = new List<(Entity, float, Entity)>();

        /// <summary>
        /// The start's world with the ability area and a one second ability cooldown, the enemy
        /// at (0,0,5) awake, extra entities spawned by _arExtra, and a projectile spell (10
        /// damage, 1.5 m area) in player 0's first slot, once the cooldown every entity starts with
        /// has passed. The player stands at its spawn, facing the enemy.
        /// </summary>
        private void CreateWorld(params (Affiliation eAffiliation, Vector3 v3Position)[] _arExtra)
        {
            m_player = StartWorld(out SingleEntitySpawner enemySpawner);
            HeadlessWorld.AddAbilities(c_fCooldown);
            m_enemy = enemySpawner.SpawnedEntity;
            foreach ((Affiliation eAffiliation, Vector3 v3Position) in _arExtra)
            {
                Spawn(HeadlessWorld.CreateDataSheet(eAffiliation + "Extra", eAffiliation, 50f, true), v3Position);
            }

            m_bolt = HeadlessWorld.CreateProjectileSpell("Bolt", 10f, 1.5f, 0.25f);
            HeadlessWorld.EquipPlayerSpell(0, m_bolt, SpellSelectionPreset.SpellSlot.Slot1);
            m_player.SubComponent<EntityAbilityHandler>().OnActivatedAbility += _data => m_liCasts.Add((_data.IAbilityGetter, Time.time));
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityTakeDamageEvent>(_event =>
                m_liDamage.Add((_event.m_entitySender, _event.m_fTotalActualDamage, _event.m_effectImplementation?.EntityOwner)));

            // Ability state machines start on cooldown.
            RunInputFrames(65);
        }

        /// <summary>
        /// Job: a press of the first spell button casts the slot's spell through the player's
        /// spell handler and ability state machine; its projectile flies into the enemy and the
        /// area it opens there deals the spell's damage, owned by the player.
        /// </summary>
        [Fact]
        public void SpellCastThroughInputDamagesEnemy()
        {
            CreateWorld();

            Press("Spell1");
            RunInputFrames(60);

            Assert.Same(m_bolt, Assert.Single(m_liCasts).ability);
            Assert.Equal((m_enemy, 10f, m_player), Assert.Single(m_liDamage));
            Assert.Equal(40f, m_enemy.DataSheetInstance.fHealth);
            Assert.Equal(100f, m_player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: a press while the ability cooldown runs starts no cast. Held past the cooldown's
        /// end, the waiting cast starts then; released before it, the cast is dropped.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CooldownBlocksSecondCast(bool _bHoldPastCooldown)
        {
            CreateWorld();
            Press("Spell1");
            RunInputFrames(19);
            Assert.Single(m_liCasts);

            // 0.35 s after the cast; held for 0.9 s the button is still down when the cooldown
            // ends.
            Press("Spell1", _bHoldPastCooldown ? 53 : 1);
            if (!_bHoldPastCooldown)
            {
                Assert.Single(m_liCasts);
                RunInputFrames(60);
            }

            Assert.Equal(_bHoldPastCooldown ? 2 : 1, m_liCasts.Count);
            if (_bHoldPastCooldown)
            {
                Assert.InRange(m_liCasts[1].fTime - m_liCasts[0].fTime, c_fCooldown, c_fCooldown + 0.05f);
            }
        }

        /// <summary>
        /// Job (affiliation): the projectile flies through a player ally standing in its path
        /// and explodes at the enemy behind it; only the enemy is hurt.
        /// </summary>
        [Fact]
        public void ProjectilePassesFriendlyEntityAndHurtsEnemy()
        {
            CreateWorld((Affiliation.PlayerAlly, new Vector3(0f, 0f, 2.5f)));

            Press("Spell1");
            RunInputFrames(60);

            Assert.Same(m_enemy, Assert.Single(m_liDamage).target);
        }

        /// <summary>
        /// Job (affiliation): an entity's area ability used through its ability handler hurts
        /// the hostile player in it, not the user itself nor the other enemy beside it; a second
        /// use while the first still recovers is refused.
        /// </summary>
        [Fact]
        public void EnemyAreaAbilityHurtsOnlyHostiles()
        {
            CreateWorld((Affiliation.Enemy, new Vector3(1.5f, 0f, 5f)));
            m_player.transform.position = new Vector3(-1.5f, 0f, 5f);
            RunInputFrames(2);
            m_liDamage.Clear();
            AbilityBase nova = HeadlessWorld.CreateAreaAbility<AbilityBase>("Nova", AbilityBase.AbilityType.EntityAbility, 5f, 2.5f, 0.25f);

            Assert.True(HeadlessWorld.UseAbility(m_enemy, nova));
            Assert.False(HeadlessWorld.UseAbility(m_enemy, nova));
            RunInputFrames(30);

            Assert.Equal((m_player, 5f, m_enemy), Assert.Single(m_liDamage));
        }
    }
}
