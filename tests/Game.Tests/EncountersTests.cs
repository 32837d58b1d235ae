using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using ELLEDEX.AI.BehaviorTree;
using ELLEDEX.Consumables;
using ELLEDEX.DataConditions;
using ELLEDEX.Encounter;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.GenericSceneObjects;
using ELLEDEX.Interactables;
using ELLEDEX.Interactables.DataConditions;
using ELLEDEX.Startup;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;
using EncounterObject = ELLEDEX.Encounter.Encounter;
using InteractionType = ELLEDEX.Interactables.Interactable.InteractionType;

namespace Game.Tests
{
    public class EncountersTests : GameTestBase
    {
        /// <summary>
        /// The start's world after its first frames, player 0 given its interaction component.
        /// </summary>
        private static Entity CreateWorldWithPlayer()
        {
            return StartWorld();
        }

        /// <summary>
        /// Walking player 0 into a lever's range makes it the player's interactable; the interact
        /// input then activates it, and its activation event pays currency.
        /// </summary>
        [Fact]
        public void InteractInputInRangeActivatesInteractableAndRunsItsEvents()
        {
            Entity player = CreateWorldWithPlayer();
            List<PlayerResourceModifiedEvent> liPaid = new List<PlayerResourceModifiedEvent>();
            UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerResourceModifiedEvent>(_event => liPaid.Add(_event));
            Interactable lever = HeadlessWorld.CreateInteractable("Lever", new Vector3(-3f, 0f, 0f), InteractionType.DirectOnly, false, HeadlessWorld.CreateModifyResourceEvent(100));
            RunInputFrames(1);

            Walk("MoveHorizontal", -1f, 40);
            RunInputFrames(2);
            Assert.Same(lever, EntityInteractionComponent.Player1Interactable);
            Press("Interact");

            Assert.True(lever.bInteractableActive);
            Assert.Same(player, lever.InteractingEntity);
            PlayerResourceModifiedEvent paid = Assert.Single(liPaid);
            Assert.Equal(100, paid.m_iAmountChanged);
            Assert.Equal(100, paid.m_iNewValue);
        }

        /// <summary>
        /// Out of range the press fails (the fail event gets the player id) and the interactable
        /// stays inactive.
        /// </summary>
        [Fact]
        public void InteractInputOutOfRangeFails()
        {
            CreateWorldWithPlayer();
            Interactable lever = HeadlessWorld.CreateInteractable("Lever", new Vector3(-6f, 0f, 0f), InteractionType.DirectOnly, false);
            List<int> liFailed = new List<int>();
            EntityInteractionComponent.OnFailInteraction += liFailed.Add;
            RunInputFrames(2);

            Press("Interact");

            Assert.Equal(new[] { 0 }, liFailed);
            Assert.False(lever.bInteractableActive);
        }

        /// <summary>
        /// A single interaction interactable disables itself after the first press and ignores
        /// the second, though it has a deactivation state (toggling is in the remote test below).
        /// </summary>
        [Fact]
        public void SingleInteractionIgnoresSecondPress()
        {
            CreateWorldWithPlayer();
            Interactable lever = HeadlessWorld.CreateInteractable("Lever", Vector3.zero, InteractionType.DirectOnly, true);
            SetField(lever, "m_bSingleInteraction", true);
            RunInputFrames(3);

            Press("Interact");
            Assert.True(lever.bInteractableActive);
            Press("Interact");

            Assert.True(lever.bInteractableActive);
        }

        /// <summary>
        /// A trigger interactable starts when the player steps in, without input, and deactivates
        /// when the player leaves.
        /// </summary>
        [Fact]
        public void TriggerInteractableFollowsPlayerInsideIt()
        {
            CreateWorldWithPlayer();
            Interactable pad = HeadlessWorld.CreateInteractable("Pad", new Vector3(-3f, 0f, 0f), InteractionType.Trigger, true);
            RunInputFrames(1);

            Walk("MoveHorizontal", -1f, 40);
            Assert.True(pad.bInteractableActive);

            Walk("MoveHorizontal", 1f, 60);
            Assert.False(pad.bInteractableActive);
        }

        /// <summary>
        /// A remote interactable linked to a lever follows it: activated with it, running its
        /// activation event, and deactivated with it, running its deactivation event.
        /// </summary>
        [Fact]
        public void RemoteInteractableFollowsLinkedInteractable()
        {
            CreateWorldWithPlayer();
            GameObject goBarrier = new GameObject("Barrier");
            Interactable lever = HeadlessWorld.CreateInteractable("Lever", Vector3.zero, InteractionType.DirectOnly, true);
            Interactable gate = HeadlessWorld.CreateRemoteInteractable("Gate", new Vector3(0f, 0f, -4f), CheckType.AND, new[] { lever },
                new GenericGameEventBase[] { HeadlessWorld.CreateSetActiveEvent(goBarrier, false) }, HeadlessWorld.CreateSetActiveEvent(goBarrier, true));
            RunInputFrames(3);

            Press("Interact");
            Assert.True(gate.bInteractableActive);
            Assert.False(goBarrier.activeSelf);

            Press("Interact");
            Assert.False(gate.bInteractableActive);
            Assert.True(goBarrier.activeSelf);
        }

        /// <summary>
        /// With two linked levers and one activated, a remote checking OR starts and one
        /// checking AND waits for the other.
        /// </summary>
        [Theory]
        [InlineData(CheckType.OR, true)]
        [InlineData(CheckType.AND, false)]
        public void RemoteCheckTypeDecidesWhetherOneLinkedInteractableIsEnough(CheckType _eCheckType, bool _bActive)
        {
            Entity player = CreateWorldWithPlayer();
            Interactable leverA = HeadlessWorld.CreateInteractable("LeverA", new Vector3(-8f, 0f, 0f), InteractionType.DirectOnly, true);
            Interactable leverB = HeadlessWorld.CreateInteractable("LeverB", new Vector3(8f, 0f, 0f), InteractionType.DirectOnly, true);
            Interactable gate = HeadlessWorld.CreateRemoteInteractable("Gate", new Vector3(0f, 0f, -8f), _eCheckType, new[] { leverA, leverB },
                new GenericGameEventBase[0]);
            RunInputFrames(2);

            leverA.StartInteraction(player);
            RunInputFrames(1);

            Assert.Equal(_bActive, gate.bInteractableActive);
        }

        /// <summary>
        /// An effect based interactable starts when an effect group meeting its effect handler's
        /// conditions is applied to it: damage does, a group without damage does not. The
        /// interacting entity is the group's owner.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DamageConditionOfEffectHandlerStartsInteractable(bool _bDamage)
        {
            Entity player = CreateWorldWithPlayer();
            Interactable crystal = HeadlessWorld.CreateInteractable("Crystal", new Vector3(0f, 0f, -4f), InteractionType.EffectBased, false);
            HeadlessWorld.AddEffectHandler(crystal, new AffectedByDamageCondition());
            RunInputFrames(2);

            ELLEDEX.Entities.Effects.EffectGroup.EntityEffectGroup strike = HeadlessWorld.CreateDamageEffectGroup("Strike", 10f);
            if (!_bDamage)
            {
                strike.liEffects.Clear();
            }
            crystal.InteractableEffectHandler.TryApplyEffectGroup(strike, player, player);
            RunInputFrames(1);

            Assert.Equal(_bDamage, crystal.bInteractableActive);
            Assert.Same(_bDamage ? player : null, crystal.InteractingEntity);
        }

        /// <summary>
        /// An interactable with a charge time completes only if the interact input is held for
        /// that long: released earlier, the charge is cancelled.
        /// </summary>
        [Fact]
        public void SimpleInteractableReleasedBeforeChargeTimeDoesNotComplete()
        {
            Entity player = CreateWorldWithPlayer();
            SimpleInteractable interactable = AddConfigured<SimpleInteractable>(new GameObject("Shrine"), _interactable => SetField(_interactable, "m_fInteractionChargeTime", 1f));
            bool bFinished = false;

            interactable.IOnInteractionDown(player, () => bFinished = true);
            RunInputFrames(20);
            interactable.IOnInteractionUp();
            RunInputFrames(80);

            Assert.False(bFinished);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A player entering a trigger starts its game event timeline: each entry's event runs at
        /// its time, once; leaving and entering again does not start it anew.
        /// </summary>
        [Fact]
        public void TriggerEnteredByPlayerRunsTimelineEntriesAtTheirTimesOnce()
        {
            CreateWorldWithPlayer();
            List<(int iAmount, float fTime)> liPaid = new List<(int, float)>();
            UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerResourceModifiedEvent>(_event => liPaid.Add((_event.m_iAmountChanged, Time.time)));
            System.Type entryType = typeof(GameEventTimeline).GetNestedType("GameEventEntry", BindingFlags.NonPublic);
            System.Array arTimeline = System.Array.CreateInstance(entryType, 2);
            for (int i = 0; i < 2; i++)
            {
                object entry = System.Activator.CreateInstance(entryType, true);
                SetField(entry, "m_fInvokeTime", i * 1f);
                SetField(entry, "m_gameEvent", HeadlessWorld.CreateModifyResourceEvent(10 + i * 10));
                arTimeline.SetValue(entry, i);
            }
            GenericTrigger trigger = HeadlessWorld.CreatePlayerTrigger("TimelineTrigger", null, new Vector3(2f, 2f, 2f));
            trigger.transform.position = new Vector3(-3f, 0f, 0f);
            GameEventTimeline timeline = AddConfigured<GameEventTimeline>(trigger.gameObject, _timeline => SetField(_timeline, "m_arTimeline", arTimeline));
            AddConfigured<GameEventTimelineTrigger>(trigger.gameObject, _timelineTrigger =>
            {
                SetField(_timelineTrigger, "m_trigger", trigger);
                SetField(_timelineTrigger, "m_timeline", timeline);
            });

            Walk("MoveHorizontal", -1f, 40);
            RunInputFrames(80);
            Walk("MoveHorizontal", 1f, 60);
            Walk("MoveHorizontal", -1f, 60);
            RunInputFrames(80);

            Assert.Equal(new[] { 10, 20 }, liPaid.ConvertAll(_paid => _paid.iAmount));
            Assert.InRange(liPaid[1].fTime - liPaid[0].fTime, 0.98f, 1.04f);
            Assert.False(timeline.bIsPlaying);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A combat encounter stays inactive until a player enters its trigger; then it starts,
        /// its start events spawn its enemies, and it completes, paying its reward, only once the
        /// damage the player deals has defeated every one of them.
        /// </summary>
        [Fact]
        public void EncounterStartsOnTriggerAndCompletesWhenItsEnemiesAreDefeated()
        {
            Entity player = CreateWorldWithPlayer();
            List<EncounterEvent> liEvents = new List<EncounterEvent>();
            UnityEventManager<EncounterEvent>.Instance.AddListener<EncounterStartedEvent>(liEvents.Add);
            UnityEventManager<EncounterEvent>.Instance.AddListener<EncounterCompletedEvent>(liEvents.Add);
            EntityDataSheet enemyDataSheet = HeadlessWorld.CreateDataSheet("EncounterEnemy", EntityDataEnums.Affiliation.Enemy, 20f, true);
            EncounterObject encounter = HeadlessWorld.CreateCombatEncounter("Encounter", new Vector3(4f, 0f, 0f), new Vector3(2f, 2f, 4f), enemyDataSheet, 50,
                new[] { new Vector3(0f, 0f, -5f), new Vector3(2f, 0f, -5f) }, out SingleEntitySpawner[] arSpawners);
            RunInputFrames(5);
            Assert.Equal(EncounterObject.EncounterState.Inactive, encounter.eEncounterState);
            Assert.All(arSpawners, _spawner => Assert.Null(_spawner.SpawnedEntity));

            Walk("MoveHorizontal", 1f, 50);
            Assert.Equal(EncounterObject.EncounterState.Active, encounter.eEncounterState);
            Assert.IsType<EncounterStartedEvent>(Assert.Single(liEvents));
            Entity[] arEnemies = { arSpawners[0].SpawnedEntity, arSpawners[1].SpawnedEntity };
            Assert.All(arEnemies, _enemy => Assert.Same(enemyDataSheet, _enemy.DataSheet));

            ELLEDEX.Entities.Effects.EffectGroup.EntityEffectGroup strike = HeadlessWorld.CreateDamageEffectGroup("Strike", 50f);
            arEnemies[0].TryApplyEffectGroup(strike, player, player);
            RunInputFrames(5);
            Assert.True(arSpawners[0].bEntityDefeated);
            Assert.Equal(EncounterObject.EncounterState.Active, encounter.eEncounterState);

            int iCurrency = PlayerEntityController.StaticPlayerResources.iCurrency;
            arEnemies[1].TryApplyEffectGroup(strike, player, player);
            RunInputFrames(5);
            Assert.Equal(EncounterObject.EncounterState.Completed, encounter.eEncounterState);
            Assert.Equal(2, liEvents.Count);
            Assert.True(Assert.IsType<EncounterCompletedEvent>(liEvents[1]).m_bSuccessful);
            Assert.Equal(iCurrency + 50, PlayerEntityController.StaticPlayerResources.iCurrency);
        }

        /// <summary>
        /// Final boss phase 2: the encounter's tree (InitializeFinalBossPhase2, SetDestinationPoint,
        /// UpdateFollowPoint, UpdateBossReachedDestination) leads the follow point round the arena
        /// from point to point, and the boss, whose own tree walks to the follow point, goes after
        /// it; the encounter completes when the boss is defeated, and its tree stops.
        /// </summary>
        [Fact]
        public void FinalBossPhase2MovesBossAlongArenaPointsUntilDefeated()
        {
            Entity player = CreateWorldWithPlayer();
            Vector3 v3Center = new Vector3(0f, 0f, -8f);
            EntityDataSheet bossDataSheet = HeadlessWorld.CreateDataSheet("Boss", EntityDataEnums.Affiliation.Enemy, 50f, true);
            // The boss's own tree: its tasks know the boss by the variable InitializeTreeVariables fills.
            SharedEntity Boss() => new SharedEntity { Name = "m_entity" };
            HeadlessWorld.Get<EntityAIData>(bossDataSheet, "m_entityAIData").ExternalBehaviorTree.SetTasks(new InitializeTreeVariables(),
                HeadlessWorld.Set(new SetScriptedTargetPosition(), "m_bossEntity", Boss()), HeadlessWorld.Set(new MoveTowardsScriptedTarget(), "m_bossEntity", Boss()));
            EncounterObject encounter = HeadlessWorld.CreateCombatEncounter("BossEncounter", Vector3.zero, new Vector3(2f, 2f, 2f), bossDataSheet, 0,
                new[] { v3Center + new Vector3(3f, 0f, 0f) }, out SingleEntitySpawner[] arSpawners);

            Transform Point(Vector3 _v3Position)
            {
                GameObject go = new GameObject("Point");
                go.transform.position = _v3Position;
                return go.transform;
            }
            Transform[] arPoints = System.Array.ConvertAll(new[] { Vector3.right, Vector3.forward, Vector3.left, Vector3.back }, _v3 => Point(v3Center + 3f * _v3));
            FinalBossPhase2SceneData sceneData = new FinalBossPhase2SceneData();
            SetField(sceneData, "m_tArenaCenter", Point(v3Center));
            SetField(sceneData, "m_tDestinationPoint", Point(v3Center));
            SetField(sceneData, "m_tFollowPoint", Point(v3Center));
            SetField(sceneData, "m_arBossMovementPoints", arPoints);
            ExternalBehavior phase2 = HeadlessWorld.CreateAsset<ExternalBehavior>("Phase2");
            SetDestinationPoint setDestination = new SetDestinationPoint();
            SetField(setDestination, "m_iMinDestinationPointGenerationOffset", 1);
            SetField(setDestination, "m_iMaxDestinationPointGenerationOffset", 2);
            phase2.SetTasks(new InitializeFinalBossPhase2(), setDestination, new UpdateFollowPoint(), new UpdateBossReachedDestination());
            object behaviour = HeadlessWorld.Get<object>(encounter, "m_encounterBehaviour");
            BehaviorTree tree = encounter.gameObject.AddComponent<BehaviorTree>();
            SetField(behaviour, "m_behaviorTree", tree);
            SetField(behaviour, "m_encounterBehavior", phase2);
            SetField(behaviour, "m_bossEntitySpawner", arSpawners[0]);
            SetField(behaviour, "m_encounterSceneData", sceneData);

            HashSet<Transform> hashReached = new HashSet<Transform>();
            for (int i = 0; i < 400; i++)
            {
                RunInputFrames(1);
                Entity boss = arSpawners[0].SpawnedEntity;
                hashReached.UnionWith(System.Array.FindAll(arPoints, _tPoint => boss != null && Vector3.Distance(boss.transform.position, _tPoint.position) < 0.3f));
            }
            Assert.True(tree.IsRunning);
            Assert.True(hashReached.Count >= 3, $"boss reached {hashReached.Count} arena points");

            arSpawners[0].SpawnedEntity.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 50f), player, player);
            RunInputFrames(5);
            Assert.Equal(EncounterObject.EncounterState.Completed, encounter.eEncounterState);
            Assert.False(tree.IsRunning);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A consumable given to player 0 is used by its input once; used up, further presses cast
        /// nothing until a combat encounter completes, which refills it.
        /// </summary>
        [Fact]
        public void ConsumableIsUsedOnceAndRefilledWhenAnEncounterCompletes()
        {
            Entity player = CreateWorldWithPlayer();
            HeadlessWorld.AddAbilities(0f);
            Consumable potion = HeadlessWorld.CreateAsset<Consumable>("Potion");
            SetField(potion, "m_consumableAbility", HeadlessWorld.CreateAreaAbility<AbilityBase>("PotionBlast", AbilityBase.AbilityType.UtilitySpell, 5f, 2f, 0.25f));
            Assert.True(potion.bAddUnlockable());
            int iCasts = 0;
            player.SubComponent<EntityAbilityHandler>().OnActivatedAbility += _data => iCasts++;
            EncounterObject encounter = HeadlessWorld.CreateCombatEncounter("Encounter", new Vector3(-3f, 0f, 0f), new Vector3(2f, 2f, 2f), null, 0, new Vector3[0], out _);

            Press("UseConsumable");
            RunInputFrames(30);
            Press("UseConsumable");
            RunInputFrames(30);
            Assert.Equal(1, iCasts);

            Walk("MoveHorizontal", -1f, 40);
            Assert.Equal(EncounterObject.EncounterState.Completed, encounter.eEncounterState);
            Press("UseConsumable");
            RunInputFrames(30);
            Assert.Equal(2, iCasts);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// An empty combat encounter a step left of player 0 whose ability handler casts a sphere
        /// area hurting players for 10 around the encounter when it reaches _eStateToInvokeAbility;
        /// with _fChargeTime above zero the ability charges that long first.
        /// </summary>
        private static EncounterObject CreateEncounterWithAbility(EncounterObject.EncounterState _eStateToInvokeAbility, float _fChargeTime)
        {
            HeadlessWorld.AddAbilities(0f);
            AbilityBase blast = HeadlessWorld.CreateAreaAbility<AbilityBase>("EncounterBlast", AbilityBase.AbilityType.EntityAbility, 10f, 2.5f, 0.25f);
            if (_fChargeTime > 0f)
            {
                blast.ActivationData.m_eActivationType = AbilityBase.ActivationType.ChargedActivation;
                blast.ActivationData.m_fChargeTime = _fChargeTime;
            }
            EncounterObject encounter = HeadlessWorld.CreateCombatEncounter("Encounter", new Vector3(-3f, 0f, 0f), new Vector3(2f, 2f, 2f), null, 0, new Vector3[0], out _);
            SetField(encounter, "m_bHasAbilityHandler", true);
            SetField(encounter, "m_abilityToCast", blast);
            SetField(encounter, "m_tTargetTransform", encounter.transform);
            SetField(encounter, "m_encounterAffiliation", EntityDataEnums.Affiliation.Enemy);
            SetField(encounter, "m_eStateToInvokeAbility", _eStateToInvokeAbility);
            return encounter;
        }

        /// <summary>
        /// An encounter set to cast its ability on completion keeps its ability handler after it
        /// completes, so the charged ability finishes charging and its area hurts the player
        /// standing in the encounter.
        /// </summary>
        [Fact]
        public void EncounterAbilityInvokedOnCompletionIsCast()
        {
            Entity player = CreateWorldWithPlayer();
            EncounterObject encounter = CreateEncounterWithAbility(EncounterObject.EncounterState.Completed, 0.5f);

            Walk("MoveHorizontal", -1f, 40);
            Assert.Equal(EncounterObject.EncounterState.Completed, encounter.eEncounterState);
            RunInputFrames(60);

            Assert.Equal(90f, player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A secret encounter while secret map markers are hidden skips its map marker when it
        /// starts, but still casts the ability set for its active state.
        /// </summary>
        [Fact]
        public void HiddenSecretEncounterStillCastsAbilityWhenItStarts()
        {
            Entity player = CreateWorldWithPlayer();
            EncounterObject encounter = CreateEncounterWithAbility(EncounterObject.EncounterState.Active, 0f);
            SetField(encounter, "m_eEncounterType", EncounterObject.EncounterType.Secret);
            SetField(encounter, "m_eActiveMapMarker", ELLEDEX.World.MapMarkerType.Undiscovered);
            Assert.False(ELLEDEX.GameConstants.GameConstants.Instance.MapMarkerConstants.SecretMapMarkerActive);

            Walk("MoveHorizontal", -1f, 40);
            RunInputFrames(30);

            Assert.Equal(EncounterObject.EncounterState.Completed, encounter.eEncounterState);
            Assert.Equal(90f, player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }
    }
}
