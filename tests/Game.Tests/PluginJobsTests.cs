using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ECM.Components;
using ELLEDEX.AI.BehaviorTree;
using ELLEDEX.Entities;
using ELLEDEX.Entities.AI;
using ELLEDEX.Entities.Controls;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using Pathfinding;
using Pathfinding.RVO;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store plug-in stand-ins doing their jobs for the game's own code: Behavior Designer trees running the
    /// game's tasks, Rewired input reaching the game's input handlers, A* paths for AgentPath and Easy Character
    /// Movement moving an entity's body.
    /// </summary>
    public class PluginJobsTests : GameTestBase
    {
        private readonly List<PlayerEntityInputHandler> m_liInputHandlers = new List<PlayerEntityInputHandler>();

        /// <summary>Unhooks the input handlers from RewiredControllerManager's static event, as their owner does.</summary>
        public override void Dispose()
        {
            foreach (PlayerEntityInputHandler handler in m_liInputHandlers)
            {
                // A handler left on the static event would keep reacting in later tests, so each
                // one is unhooked before the base clean-up.
                CallInternal(handler, "OnDispose");
            }
            base.Dispose();
        }

        // ------------------------------------------------------------ Behavior Designer

        [Fact]
        public void TreeRunsGameConditionalsInOrderAndStartsOverWhenOneFails()
        {
            BehaviorTree tree = new GameObject("Agent").AddComponent<BehaviorTree>();
            CountRuns probe = new CountRuns();
            // The probe runs only when both conditionals before it succeed, so its count is the
            // number of frames the whole sequence passed.
            tree.SetTasks(new CanSetDestinationPoint(), new BehaviorConditionalTasks.HasValidTarget(), probe);
            tree.EnableBehavior();

            EngineLoop.RunFrames(2);
            Assert.Equal(0, probe.iRuns);

            tree.SetVariableValue("m_bReachedDestinationPoint", true);
            // Reaching the destination point alone is not enough: without a target the second
            // conditional still fails.
            EngineLoop.RunFrames(2);
            Assert.Equal(0, probe.iRuns);

            tree.SetVariableValue("m_targetEntity", AddEntity(new GameObject("Target")));
            // One run per frame: after the probe succeeds the tree starts over on the next frame,
            // so three frames give three runs.
            EngineLoop.RunFrames(3);
            Assert.Equal(3, probe.iRuns);

            tree.SetVariableValue("m_bReachedDestinationPoint", false);
            // Clearing the flag makes the first conditional fail again, so the count stays at 3.
            EngineLoop.RunFrames(2);
            Assert.Equal(3, probe.iRuns);
        }

        /// <summary>
        /// An action that always succeeds and counts how often it is updated.
        /// </summary>
        private sealed class CountRuns : BehaviorDesigner.Runtime.Tasks.Action
        {
            public int iRuns;

            public override TaskStatus OnUpdate()
            {
                iRuns++;
                return TaskStatus.Success;
            }
        }

        // ------------------------------------------------------------ Rewired

        [Theory]
        [InlineData(false, 0f)]
        [InlineData(true, 0.8f)]
        public void LookAxisCountsOnlyWhileJoystickIsTheLastUsedDevice(bool _bJoystick, float _fExpectedLookX)
        {
            (Player player, PlayerEntityControls controls, EntityInputHandler input) = CreatePlayerInput();
            if (_bJoystick)
            {
                Joystick joystick = new Joystick(0, "Pad");
                player.controllers.AddController(joystick);
                // Pressing a button makes the joystick the last used device. Without it the 0.8
                // look axis is dropped and the look input stays 0.
                joystick.SetButton(0, true);
            }

            player.SetAxis(controls.m_lookDirectionHorizontal.iActionId, 0.8f);
            ReInput.Tick();

            Assert.Equal(_fExpectedLookX, input.v2LookDirectionInput.x);
        }

        /// <summary>
        /// Player 0's input handler (as PlayerEntityController makes it) joined to an entity's EntityInputHandler.
        /// The controller is left unbuilt: the handler only reads its spell handler and cursor controller, which
        /// the movement and look inputs do not use.
        /// </summary>
        private (Player, PlayerEntityControls, EntityInputHandler) CreatePlayerInput()
        {
            CreateMainCamera();
            new GameObject("Input").AddComponent<RewiredControllerManager>();
            Player player = ReInput.players.GetPlayer(0);

            PlayerEntityControls controls = ScriptableObject.CreateInstance<PlayerEntityControls>();
            int iActionId = 0;
            foreach (FieldInfo field in typeof(PlayerEntityControls).GetFields())
            {
                // Every public field gets its own action id, counting from 1 (first field 1,
                // second 2, and so on), so no two inputs share an id. SetValue throws if a public
                // field is not a RewiredInputDelegateData.
                field.SetValue(controls, new RewiredInputDelegateData(++iActionId, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive));
            }

            // Built without running any constructor, so everything in it stays at its default. The
            // movement and look inputs never read it.
            PlayerEntityController controller = (PlayerEntityController)RuntimeHelpers.GetUninitializedObject(typeof(PlayerEntityController));
            PlayerEntityInputHandler handler = new PlayerEntityInputHandler(player, controls, controller);
            // Kept so Dispose can unhook it.
            m_liInputHandlers.Add(handler);

            GameObject goHero = new GameObject("Hero");
            EntityInputHandler input = goHero.AddComponent<EntityInputHandler>();
            AddEntity(goHero, input);
            CallInternal(handler, "SetEntityInputHandler", input);
            return (player, controls, input);
        }

        // ------------------------------------------------------------ A* Pathfinding

        [Fact]
        public void AgentPathReportsFailureAndStandsStillWhenTheWayIsClosed()
        {
            GridGraph grid = CreateGrid();
            // Blocks column x = 2 (world x = 0) for every z, cutting the grid in two. The agent at
            // cell (0, 0) and the target at cell (4, 0) then have no way between them.
            for (int z = 0; z < 5; z++)
            {
                grid.GetNode(2, z).Walkable = false;
            }
            AgentPath agentPath = CreateAgentPath(new Vector3(-2f, 0f, -2f));
            int iFailures = 0;
            agentPath.PathCalculationFailedEvent += () => iFailures++;
            Vector3 v3Target = new Vector3(2f, 0f, -2f);

            agentPath.GetMovementDeltaTowardsTarget(v3Target, 3f, 3f, Time.fixedDeltaTime);
            // The first call only asks for a path. The step lets the request finish and report its
            // failure.
            EngineLoop.Step();

            Assert.Equal(1, iFailures);
            Assert.Null(agentPath.Path);
            // With no path the agent gets no movement at all, not a step straight at the target.
            Assert.Equal(Vector3.zero, agentPath.GetMovementDeltaTowardsTarget(v3Target, 3f, 3f, Time.fixedDeltaTime));
        }

        /// <summary>A 5 x 5 grid of 1 m cells around the origin: cell (x, z) lies at (x - 2, 0, z - 2).</summary>
        private static GridGraph CreateGrid()
        {
            new GameObject("Pathfinding").AddComponent<AstarPath>();
            GridGraph grid = (GridGraph)AstarPath.active.data.AddGraph(typeof(GridGraph));
            grid.center = Vector3.zero;
            grid.SetDimensions(5, 5, 1f);
            // Nodes exist only after Scan, so the test changes walkability after this call.
            grid.Scan();
            return grid;
        }

        private static AgentPath CreateAgentPath(Vector3 _v3Position)
        {
            GameObject goAgent = new GameObject("Agent");
            goAgent.transform.position = _v3Position;
            Seeker seeker = goAgent.AddComponent<Seeker>();
            goAgent.AddComponent<RVOController>();
            AgentPath agentPath = AddConfigured<AgentPath>(goAgent, _path => SetField(_path, "m_seeker", seeker));
            agentPath.SetEntity(AddEntity(goAgent));
            return agentPath;
        }

        // ------------------------------------------------------------ Easy Character Movement

        [Fact]
        public void EntityIsPulledTowardsAttractorThroughCharacterMovement()
        {
            CreateMainCamera();
            new GameObject("Constants").AddComponent<GameConstants>();
            PhysicsConstants physicsConstants = ScriptableObject.CreateInstance<PhysicsConstants>();
            // One multiplier of 1 and a maximum external force of 100, well above the attractor's
            // strength of 10.
            SetField(physicsConstants, "m_liExternalForceMultiplier", new List<float> { 1f });
            SetField(physicsConstants, "m_fMaxExternalForce", 100f);

            GameObject goCreature = new GameObject("Creature");
            CharacterMovement movement = goCreature.AddComponent<CharacterMovement>();
            EntityInputHandler input = goCreature.AddComponent<EntityInputHandler>();
            EntityCharacterController characterController = AddConfigured<EntityCharacterController>(goCreature, _controller =>
            {
                SetField(_controller, "m_characterMovement", movement);
                SetField(_controller, "m_physicsConstants", physicsConstants);
            });
            EntityCollisionHandler collisionHandler = AddConfigured<EntityCollisionHandler>(goCreature, _handler => SetField(_handler, "m_physicsConstants", physicsConstants));
            Entity entity = AddEntity(goCreature, input, characterController, collisionHandler);
            entity.SetSceneOfEntityLoadedState(true);
            new GameObject("Entities").AddComponent<EntityManager>().AddEntityToActiveList(entity);

            GameObject goAttractor = new GameObject("Attractor");
            goAttractor.transform.position = new Vector3(5f, 0f, 0f);
            characterController.AddExternalAttractor(goAttractor.transform, 10f);
            EngineLoop.RunFrames(30);

            Vector3 v3Position = goCreature.transform.position;
            // After 30 frames the creature is on its way to the attractor at x = 5 but well short
            // of it. The pull is along x only, so z stays 0.
            Assert.InRange(v3Position.x, 0.5f, 2f);
            Assert.Equal(0f, v3Position.z);
            Assert.True(movement.velocity.x > 0f);
        }

        // ------------------------------------------------------------ shared set-up

        private static void CreateMainCamera()
        {
            GameObject goCamera = new GameObject("Main Camera");
            // Camera.main finds cameras by the MainCamera tag. The name alone is not enough.
            goCamera.tag = "MainCamera";
            goCamera.AddComponent<Camera>();
        }

        private static void CallInternal(object _target, string _strMethod, params object[] _arArgs)
        {
            // The name must match exactly one non-public instance method of the target's runtime
            // type.
            _target.GetType().GetMethod(_strMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_target, _arArgs);
        }

        /// <summary>An Entity with the given parts and the keyword handler its Awake reads.</summary>
        private static Entity AddEntity(GameObject _go, params EntitySubComponent[] _arParts)
        {
            // The keyword handler is always added after the given parts, since Entity's Awake
            // reads it.
            List<EntitySubComponent> liParts = new List<EntitySubComponent>(_arParts) { _go.AddComponent<EntityKeywordHandler>() };
            return AddConfigured<Entity>(_go, _entity => SetField(_entity, "m_arSubComponents", liParts.ToArray()));
        }
    }
}
