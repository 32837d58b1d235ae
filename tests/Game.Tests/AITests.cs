using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using ELLEDEX.AI.BehaviorTree;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Startup;
using Pathfinding;
using UnityEngine;
using Xunit;
using static ELLEDEX.AI.Behaviors.AIAction;
using static ELLEDEX.Entities.EntityDataEnums;

namespace Game.Tests
{
    /// <summary>
    /// A hunter (the game's agent, its state machine and behaviour tree tasks) in the start's
    /// world: player 0 at the origin, a wall at x -2.75 (4 m long on z), the hunter at x -5.5
    /// facing the player.
    /// </summary>
    public class AITests : GameTestBase
    {
        private static readonly Vector3 s_v3Wall = new Vector3(-2.75f, 0f, 0f);

        private Entity m_player;
        private Entity m_hunter;
        private EntityAIAgent m_agent;
        private readonly List<(AIAgentStates eState, Vector3 v3Position)> m_liStates = new List<(AIAgentStates, Vector3)>();

        private void CreateHunt(Affiliation _eAffiliation = Affiliation.Enemy)
        {
            m_player = StartWorld();
            HeadlessWorld.CreateWall(s_v3Wall, new Vector3(1f, 2f, 4f));
            EntityDataSheet dataSheet = HeadlessWorld.CreateHunterDataSheet("Hunter");
            SetField(dataSheet, "m_eAffiliation", _eAffiliation);
            m_hunter = HeadlessWorld.SpawnAgent(dataSheet, new Vector3(-5.5f, 0f, 0f), Vector3.right);
            m_agent = m_hunter.SubComponent<EntityAIAgent>();
            m_agent.OnAggroStateChanged += _eState => m_liStates.Add((_eState, m_hunter.transform.position));
        }

        /// <summary>
        /// Idle, the hunter sees the hostile player in its line of sight: it grows alert, turns
        /// its target to the player and stands (the alert preset seeks no destination), and after
        /// a second more in sight turns aggro.
        /// </summary>
        [Fact]
        public void HunterNoticesPlayerGrowsAlertThenAggro()
        {
            CreateHunt();
            Assert.Equal(AIAgentStates.Idle, m_agent.AIAgentStateMachine.eCurrentState);
            Assert.Null(m_agent.EntityTarget);

            EngineLoop.RunFrames(150);

            Assert.Equal(new[] { AIAgentStates.Alert, AIAgentStates.Aggro }, m_liStates.ConvertAll(_state => _state.eState));
            Assert.True(Vector3.Distance(m_liStates[1].v3Position, new Vector3(-5.5f, 0f, 0f)) < 0.1f, "alert hunter walked");
            Assert.Same(m_player, m_agent.EntityTarget);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Aggro, the hunter walks the A* path round the wall (the grid's nodes by the wall are
        /// unwalkable) to the player and bites it on contact. The player stands a little off the
        /// origin: there it would be on the corner of four nodes, the hunter would pick one of them
        /// at random every retargeting, and with the wall centred on z 0 north and south detours
        /// are equally long, so it could turn back and forth at the wall's end for seconds.
        /// </summary>
        [Fact]
        public void HunterWalksPathRoundWallToPlayerAndBites()
        {
            CreateHunt();
            m_player.SubComponent<EntityCharacterController>().CharacterMovement.Teleport(new Vector3(0.25f, 0f, 0.25f), Quaternion.identity);
            EngineLoop.RunFrames(90);
            Assert.Equal(AIAgentStates.Aggro, m_agent.AIAgentStateMachine.eCurrentState);
            EngineLoop.RunFrames(2);
            Path path = m_agent.AgentPath.Path;
            Assert.NotNull(path);
            Assert.Contains(path.vectorPath, _v3 => Mathf.Abs(_v3.z) > 3f);
            Assert.All(path.vectorPath, _v3 => Assert.True(AstarPath.active.data.gridGraph.GetNode(_v3).Walkable));

            EngineLoop.RunFrames(360);

            Assert.True(Vector3.Distance(m_hunter.transform.position, m_player.transform.position) < 1.2f, $"hunter at {m_hunter.transform.position}");
            Assert.Equal(95f, m_player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// When the player gets out of its line of sight, the hunter drops the target at its next
        /// retargeting and stops; it stays aggro until no hostile was in sight for 1.5 s, then
        /// turns idle.
        /// </summary>
        [Fact]
        public void HunterLosesPlayerOutOfSightStopsThenIdles()
        {
            CreateHunt();
            EngineLoop.RunFrames(450);
            Assert.Same(m_player, m_agent.EntityTarget);

            m_player.SubComponent<EntityCharacterController>().CharacterMovement.Teleport(new Vector3(15f, 0f, 0f), Quaternion.identity);
            EngineLoop.RunFrames(30);
            Assert.Null(m_agent.EntityTarget);
            Vector3 v3Stopped = m_hunter.transform.position;
            EngineLoop.RunFrames(30);
            Assert.True(Vector3.Distance(v3Stopped, m_hunter.transform.position) < 0.1f, "hunter walks on without a target");
            Assert.Equal(AIAgentStates.Aggro, m_agent.AIAgentStateMachine.eCurrentState);

            EngineLoop.RunFrames(60);
            Assert.Equal(AIAgentStates.Idle, m_agent.AIAgentStateMachine.eCurrentState);
            Assert.Null(m_agent.EntityTarget);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Combat state: the start's enemy in front of player 0, on screen and in the player's
        /// sight, puts the player in combat; a wall between them ends it, and so does the enemy
        /// leaving the screen.
        /// </summary>
        [Fact]
        public void EnemyInPlayerSightMeansCombatUntilAWallOrTheScreenEdgeHidesIt()
        {
            StartWorld(out SingleEntitySpawner enemySpawner);
            Assert.True(EntityManager.Instance.bPlayerInCombat);

            GameObject goWall = HeadlessWorld.CreateWall(new Vector3(0f, 0f, 2.5f), new Vector3(4f, 2f, 1f));
            goWall.layer = HeadlessWorld.c_iWallLayer;
            EngineLoop.RunFrames(2);
            Assert.False(EntityManager.Instance.bPlayerInCombat);

            Object.Destroy(goWall);
            EngineLoop.RunFrames(2);
            Assert.True(EntityManager.Instance.bPlayerInCombat);
            enemySpawner.SpawnedEntity.SubComponent<EntityCharacterController>().CharacterMovement.Teleport(new Vector3(30f, 0f, 5f), Quaternion.identity);
            EngineLoop.RunFrames(2);
            Assert.False(EntityManager.Instance.bPlayerInCombat);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// The sight conditions count only hostiles: a hunter on the player's side sees the player
        /// and stays idle without a target.
        /// </summary>
        [Fact]
        public void FriendlyHunterIgnoresPlayerInSight()
        {
            CreateHunt(Affiliation.PlayerAlly);
            EngineLoop.RunFrames(150);

            Assert.Contains(m_agent.Entity.SubComponent<EntityLineOfSightComponent>().liEntitiesInLoS, _handler => _handler.Entity == m_player);
            Assert.Empty(m_liStates);
            Assert.Null(m_agent.EntityTarget);
            Assert.True(Vector3.Distance(m_hunter.transform.position, new Vector3(-5.5f, 0f, 0f)) < 0.1f);
        }

        /// <summary>
        /// The hunter's spit in its last action slot, the slots before it left empty: the spit
        /// cools down and gets ready as it would in the first slot, and an empty slot never does.
        /// </summary>
        [Fact]
        public void AbilityAfterEmptyActionSlotsCoolsDownAndGetsReady()
        {
            StartWorld();
            EntityDataSheet dataSheet = HeadlessWorld.CreateHunterDataSheet("Hunter");
            dataSheet.EntityAIData.liAIActions[3] = HeadlessWorld.CreateSightAction(HeadlessWorld.CreateSpitAbility("HunterSpit", 3f), 1.5f);
            // Facing away from the player, it stays idle, so its cooldowns are not reset.
            EntityAIAgent agent = HeadlessWorld.SpawnAgent(dataSheet, new Vector3(-5.5f, 0f, 0f), Vector3.left).SubComponent<EntityAIAgent>();

            EngineLoop.RunFrames(90);

            Assert.Equal(AIAgentStates.Idle, agent.AIAgentStateMachine.eCurrentState);
            Assert.True(agent.AgentCooldowns.bIsAbilityReady(3));
            Assert.False(agent.AgentCooldowns.bIsAbilityReady(0));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// One ability-ready condition checked for two idle hunters answers for each: the hunter
        /// whose spit cooldown was just reset is not ready, the other is.
        /// </summary>
        [Fact]
        public void AbilityReadyConditionAnswersForEachHunterChecked()
        {
            StartWorld();
            EntityDataSheet dataSheet = HeadlessWorld.CreateHunterDataSheet("Hunter", HeadlessWorld.CreateSightAction(HeadlessWorld.CreateSpitAbility("HunterSpit", 3f), 1.5f));
            Entity ready = HeadlessWorld.SpawnAgent(dataSheet, new Vector3(-5.5f, 0f, 0f), Vector3.left);
            Entity cooling = HeadlessWorld.SpawnAgent(dataSheet, new Vector3(-5.5f, 0f, 3f), Vector3.left);
            EngineLoop.RunFrames(90);
            cooling.SubComponent<EntityAIAgent>().AgentCooldowns.ResetAbilityCooldown(0);
            AIAgentAbilityReady condition = new AIAgentAbilityReady();

            Assert.True(condition.bUpdateConditionMetState(ready));
            Assert.False(condition.bUpdateConditionMetState(cooling));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// The abilities-ready condition follows its comparer: for the start's enemy, whose one
        /// attack is ready, Is is met and IsNot is not.
        /// </summary>
        [Fact]
        public void AbilitiesReadyConditionWithIsNotIsUnmetWhenTheAbilityIsReady()
        {
            StartWorld(out SingleEntitySpawner enemySpawner);
            Entity enemy = enemySpawner.SpawnedEntity;
            Assert.True(enemy.SubComponent<EntityAIAgent>().AgentCooldowns.bIsAbilityReady(0));
            AIAgentAbilitiesReady isReady = new AIAgentAbilitiesReady();
            SetField(isReady, "m_eTComparer", IsComparer.Is);
            SetField(isReady, "m_eTCompareValue", new[] { 0 });
            AIAgentAbilitiesReady isNotReady = new AIAgentAbilitiesReady();
            SetField(isNotReady, "m_eTComparer", IsComparer.IsNot);
            SetField(isNotReady, "m_eTCompareValue", new[] { 0 });

            Assert.True(isReady.bUpdateConditionMetState(enemy));
            Assert.False(isNotReady.bUpdateConditionMetState(enemy));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// The start's enemy running a hide task, a pillar on the wall layer in its reach and the
        /// player as the one to hide from: it walks to the pillar's edge away from the player, at
        /// (-4.4, 0, 9.5), until it is within 2 m of it.
        /// </summary>
        [Fact]
        public void HideBehindObstacleWalksTheEnemyToTheObstaclesFarSide()
        {
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            Entity enemy = enemySpawner.SpawnedEntity;
            GameObject goPillar = new GameObject("Pillar");
            goPillar.layer = HeadlessWorld.c_iWallLayer;
            goPillar.transform.position = new Vector3(-4f, 1f, 9f);
            goPillar.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            HideBehindObstacle hide = new HideBehindObstacle
            {
                m_sharedEntity = new SharedEntity { Value = enemy },
                m_tTargetTransform = new SharedTransform { Value = player.transform },
            };
            SetField(hide, "m_fObstacleCheckRadius", 8f);
            SetField(hide, "m_iMaxHideAmount", 1);
            SetField(hide, "m_obstacleMask", (LayerMask)(1 << HeadlessWorld.c_iWallLayer));
            ExternalBehavior tree = HeadlessWorld.CreateAsset<ExternalBehavior>("HideTree");
            tree.SetTasks(hide);
            enemy.SubComponent<EntityAIAgent>().SetExternalBehavior(tree);
            Vector3 v3HideSpot = new Vector3(-4.4f, 0f, 9.5f);

            EngineLoop.RunFrames(180);

            Assert.True(Vector3.Distance(enemy.transform.position, v3HideSpot) < 2f, $"enemy at {enemy.transform.position}");
            Assert.Empty(m_liLoggedExceptions);
        }
    }
}
