using System.Collections.Generic;
using System.Reflection;
using ELLEDEX.AbilityArea;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.Effects.SpecialEffects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.EntityAbilities.Trajectory;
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

        /// <summary>
        /// Job: an enemy aiming at the player lobs a trajectory ability; it lands after its one
        /// second of travel and the area it opens there, five metres from the enemy, hurts the
        /// player.
        /// </summary>
        [Fact]
        public void LobbedTrajectoryOpensItsAreaWhereItLands()
        {
            CreateWorld();
            AbilityBase lob = HeadlessWorld.CreateAreaAbility<AbilityBase>("Lob", AbilityBase.AbilityType.EntityAbility, 10f, 1.5f, 0.25f);
            lob.TargetingData.m_eTargetingType = AbilityBase.TargetingType.Target;
            lob.TargetingData.m_eTravelType = AbilityBase.TravelType.Trajectory;
            lob.TargetingData.m_trajectoryData = HeadlessWorld.CreateAsset<TrajectoryData>("LobTrajectory");
            SetField(lob.TargetingData.m_trajectoryData, "p_visual", HeadlessWorld.Add<ProjectileVisual>(HeadlessWorld.CreatePrefab("LobVisual")));
            m_enemy.SubComponent<EntityAIAgent>().SetEntityTarget(m_player);

            Assert.True(HeadlessWorld.UseAbility(m_enemy, lob));
            RunInputFrames(50);
            Assert.Empty(m_liDamage);
            RunInputFrames(20);

            Assert.Equal((m_player, 10f, m_enemy), Assert.Single(m_liDamage));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: a sphere area that grows over time, cast by the player, reports the radius its
        /// collider has grown to, so its push reaches an enemy stepping in beyond the radius it
        /// started with.
        /// </summary>
        [Fact]
        public void GrowingSphereAreaPushesWithinItsCurrentRadius()
        {
            CreateWorld();
            SpellAbility nova = HeadlessWorld.CreateAreaAbility<SpellAbility>("Nova", AbilityBase.AbilityType.OffensiveSpell, 5f, 1f, 0.25f);
            nova.liAbilityEffectGroups[0].SetEffectGroup(HeadlessWorld.CreatePushEffectGroup("Push", 20f));
            AbilityAreaData area = HeadlessWorld.Get<AbilityAreaData>(HeadlessWorld.Get<object>(nova, "m_areaData"), "m_areaData");
            area.eDuration = AbilityAreaData.Duration.Lingering;
            area.fLingerDuration = 2f;
            SphereAbilityArea sphere = (SphereAbilityArea)area.AreaShape;
            sphere.m_bChangeRadiusOverTime = true;
            sphere.m_fEndRadius = 3f;
            sphere.m_fRadiusChangeDuration = 1f;
            HeadlessWorld.EquipPlayerSpell(0, nova, SpellSelectionPreset.SpellSlot.Slot1);
            AbilityUsageData usage = null;
            m_player.SubComponent<EntityAbilityHandler>().OnActivatedAbility += _data => usage = _data;

            Press("Spell1");
            RunInputFrames(40);
            AbilityAreaShape shape = usage.GetAreaDataByPowerlevel().AreaShape;
            Assert.InRange(shape.fGetRadius(), 2f, 2.9f);
            Assert.Equal(usage.AbiltiyAreaObject.GetComponent<SphereCollider>().radius, shape.fGetRadius());

            // 1.8 m from the area's centre: past the start radius, within the grown one.
            m_enemy.Teleport(new Vector3(0f, 0f, 1.5f), Quaternion.identity);
            RunInputFrames(30);
            Assert.True(m_enemy.transform.position.z > 1.8f, $"enemy left at {m_enemy.transform.position}");
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Job: the special effects, each applied in an effect group through the effect handler:
        /// switch swaps owner and target, teleport moves the owner to a walkable point within its
        /// range, spawn adds an entity at the target's offset, time warp slows time while its
        /// group lasts, gain resource fills the owner's mana, and removal by damage type takes off
        /// only the groups dealing that type.
        /// </summary>
        [Fact]
        public void SpecialEffectsActOnOwnerAndTarget()
        {
            CreateWorld();
            m_enemy.TryApplyEffectGroup(Special(new SwitchEntityEffectData()), m_player, m_player);
            Assert.Equal((new Vector3(0f, 0f, 5f), Vector3.zero), (m_player.transform.position, m_enemy.transform.position));

            TeleportEntityEffectData teleport = new TeleportEntityEffectData();
            SetField(teleport, "m_bUseRoomTarget", true);
            SetField(teleport, "m_bGeneratePointForRoomTarget", true);
            SetField(teleport, "m_v2Range", new Vector2(3f, 4f));
            m_player.TryApplyEffectGroup(Special(teleport), m_player, m_player);
            Assert.InRange(Vector3.Distance(m_player.transform.position, new Vector3(0f, 0f, 5f)), 2.2f, 4.8f);

            SpawnEntityEffectData spawn = new SpawnEntityEffectData();
            EntityDataSheet spawned = HeadlessWorld.CreateDataSheet("Spawned", Affiliation.Enemy, 10f, true);
            SetField(spawn, "m_entityToSpawn", spawned);
            SetField(spawn, "m_v3SpawnOffset", new Vector3(2f, 0f, 0f));
            m_enemy.TryApplyEffectGroup(Special(spawn), m_player, m_player);
            Assert.Equal(new Vector3(2f, 0f, 0f), EntityManager.Instance.liActiveEntities.Find(_entity => _entity.DataSheet == spawned).transform.position);

            // Without mixer groups, as the inspector leaves the lists empty.
            TimeWarpEntityEffectData warp = new TimeWarpEntityEffectData();
            foreach (string strField in new[] { "m_arTargetPitchMixerGroups", "m_arInversePitchMixerGroups" })
            {
                SetField(warp, strField, System.Array.CreateInstance(typeof(TimeWarpEntityEffectData).GetNestedType("AudioMixerGroupPitchData", BindingFlags.NonPublic), 0));
            }
            m_player.TryApplyEffectGroup(Special(warp, 0.5f), m_player, m_player);
            RunInputFrames(15);
            Assert.Equal(0.2f, Time.timeScale, 3);
            RunInputFrames(150);
            Assert.Equal(1f, Time.timeScale, 3);

            // Spent first, as mana refills to its maximum while nothing is cast.
            m_player.SubComponent<EntityAbilityResource>().ModifyResource(-100);
            int iMana = m_player.SubComponent<EntityAbilityResource>().iCurrentMana;
            m_player.TryApplyEffectGroup(Special(new GainAbilityResourceEffectData()), m_player, m_player);
            Assert.Equal(iMana + 10, m_player.SubComponent<EntityAbilityResource>().iCurrentMana);

            EntityEffectGroup burn = HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f);
            EntityEffectGroup frost = HeadlessWorld.CreateDamageOverTimeEffectGroup("Frost", 10f, Damage.DamageType.Cold, 2f);
            m_enemy.TryApplyEffectGroup(burn, m_player, m_player);
            m_enemy.TryApplyEffectGroup(frost, m_player, m_player);
            // A group is known by the damage type it has dealt: the removal waits for a tick.
            RunInputFrames(35);
            RemoveEffectGroupEffectData remove = new RemoveEffectGroupEffectData();
            remove.liRemoveEffectGroupsThatApplyDamageOfDamageType.Add(Damage.DamageType.Heat);
            m_enemy.TryApplyEffectGroup(Special(remove), m_player, m_player);
            RunInputFrames(2);
            Assert.Equal((false, true), (m_enemy.bHasEffectGroup(burn), m_enemy.bHasEffectGroup(frost)));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A group holding one special effect that acts when the group starts; given a duration,
        /// the effect is continuous, so it lasts until the group ends.
        /// </summary>
        private static EntityEffectGroup Special(EntitySpecialEffectData _effect, float _fDuration = 0f)
        {
            SpecialEffectGroupEntry entry = HeadlessWorld.CreateEffectEntry<SpecialEffectGroupEntry, EntitySpecialEffectData>(EntityEffectDataEnums.EffectType.Special,
                _fDuration > 0f ? EntityEffectDataEnums.EffectTiming.Continuous : EntityEffectDataEnums.EffectTiming.OnStart);
            SetField(entry, "m_effect", _effect);
            return HeadlessWorld.CreateEffectGroup(_effect.GetType().Name, EntityEffectDataEnums.DurationType.Temporary, _fDuration, entry);
        }

        /// <summary>
        /// An area that stops after its first activation, started with two hostiles inside,
        /// hurts one of them and stops cleanly.
        /// </summary>
        [Fact]
        public void AreaStoppingAfterFirstActivationHurtsOneOfTwoHostilesInside()
        {
            CreateWorld((Affiliation.PlayerAlly, new Vector3(1.5f, 0f, 5f)));
            m_player.transform.position = new Vector3(-1.5f, 0f, 5f);
            RunInputFrames(2);
            m_liDamage.Clear();
            AbilityBase nova = HeadlessWorld.CreateAreaAbility<AbilityBase>("Nova", AbilityBase.AbilityType.EntityAbility, 5f, 2.5f, 0.25f);
            HeadlessWorld.Get<AbilityAreaData>(HeadlessWorld.Get<object>(nova, "m_areaData"), "m_areaData").bStopAfterFirstActivation = true;

            Assert.True(HeadlessWorld.UseAbility(m_enemy, nova));
            RunInputFrames(30);

            Assert.Single(m_liDamage);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A channelled ability whose continuous area stops after its first activation
        /// finishes its channel cleanly; the stopped area no longer hears the ability finish.
        /// </summary>
        [Fact]
        public void ContinuousAreaStoppedEarlyIgnoresLaterAbilityFinish()
        {
            CreateWorld();
            m_player.transform.position = new Vector3(-1.5f, 0f, 5f);
            RunInputFrames(2);
            m_liDamage.Clear();
            AbilityBase beam = HeadlessWorld.CreateAreaAbility<AbilityBase>("Beam", AbilityBase.AbilityType.EntityAbility, 5f, 2.5f, 0.25f);
            beam.ActivationData.m_eActivationType = AbilityBase.ActivationType.InstantContinuous;
            beam.ActivationData.m_bIsChanneled = true;
            beam.ActivationData.m_fChannelTime = 0.5f;
            AbilityAreaData area = HeadlessWorld.Get<AbilityAreaData>(HeadlessWorld.Get<object>(beam, "m_areaData"), "m_areaData");
            area.eDuration = AbilityAreaData.Duration.Continuous;
            area.bStopAfterFirstActivation = true;

            Assert.True(HeadlessWorld.UseAbility(m_enemy, beam));
            RunInputFrames(60);

            Assert.Equal((m_player, 5f, m_enemy), Assert.Single(m_liDamage));
            Assert.Empty(m_liLoggedExceptions);
        }
    }
}
