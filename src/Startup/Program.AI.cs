using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using Pathfinding;
using UnityEngine;
using static ELLEDEX.AI.Behaviors.AIAction;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		/// <summary>
		/// Player 0 steps into the open; a hunter spawns beyond a wall, notices the player, grows
		/// alert, then aggro, walks round the wall over the grid, spits at the player whenever its
		/// spit is ready and bites. The player runs off into a room east of the level, whose
		/// trigger centres the grids on the room and scans them, until the hunter loses sight of it
		/// and calms down; the hunter and the wall go, and the player walks back into the level's
		/// own room, whose trigger puts the grids back.
		/// </summary>
		static partial void RunAI()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);

			// Off into the open, away from the enemy beside the player.
			Walk(0f, -1f, 60);
			Walk(0f, 0f, 30);

			Vector3 v3WallCenter = player.transform.position + new Vector3(-2.75f, 0f, 0f);
			Vector3 v3WallSize = new Vector3(1f, 2f, 4f);
			GameObject goWall = HeadlessWorld.CreateWall(v3WallCenter, v3WallSize);
			AbilityBase spit = HeadlessWorld.CreateSpitAbility("HunterSpit", 3f);
			Entity hunter = HeadlessWorld.SpawnAgent(HeadlessWorld.CreateHunterDataSheet("Hunter", HeadlessWorld.CreateSightAction(spit, 1.5f)), player.transform.position + new Vector3(-5.5f, 0f, 0f), Vector3.right);
			EntityAIAgent agent = hunter.SubComponent<EntityAIAgent>();
			Vector3 v3LastPosition = hunter.transform.position;
			Vector3? v3PathEnd = null;
			Entity lastTarget = null;
			Console.WriteLine($"ai: {hunter.name} at {v3LastPosition} is {agent.AIAgentStateMachine.eCurrentState}, a wall between it and {player.name} at {player.transform.position}");
			Action<AIAgentStates> onStateChanged = _eState => Console.WriteLine($"ai: {hunter.name} is {_eState} at {hunter.transform.position}");
			agent.OnAggroStateChanged += onStateChanged;
			EntityAbilityHandler.AbilityActivatedEvent onCast = _data => Console.WriteLine($"ai: {hunter.name} casts {_data.Ability.name} at {agent.EntityTarget?.name} from {hunter.transform.position}");
			EntityAbilityHandler hunterAbilities = hunter.SubComponent<EntityAbilityHandler>();
			hunterAbilities.OnActivatedAbility += onCast;
			Action onGridAdjusted = () =>
			{
				GridGraph grid = AstarPath.active.data.gridGraph;
				Console.WriteLine($"pathfinding: {player.name} enters a room at {player.transform.position}; the grids are centred on {grid.center} with {grid.width}x{grid.depth} nodes and scanned");
			};
			TriggerAdjustPathfindingGrid.s_onPathfindingGridAdjustedEvent += onGridAdjusted;
			TriggerAdjustPathfindingGrid eastRoom = HeadlessWorld.CreatePathfindingTrigger(new Vector3(22.5f, 0f, 0f), new Vector3(35f, 4f, 40f));

			// Walks frame by frame, printing what the hunter does.
			void WalkWatching(float _fMoveHorizontal, float _fMoveVertical, int _iFrames)
			{
				for (int i = 0; i < _iFrames; i++)
				{
					Walk(_fMoveHorizontal, _fMoveVertical, 1);
					// A path is worked out every frame; one is printed when it leads somewhere else.
					Path path = agent.AgentPath.Path;
					if (path != null && (v3PathEnd == null || Vector3.Distance(path.vectorPath[path.vectorPath.Count - 1], v3PathEnd.Value) > 2f))
					{
						v3PathEnd = path.vectorPath[path.vectorPath.Count - 1];
						Console.WriteLine($"ai: {hunter.name} paths to {v3PathEnd} via {string.Join(" ", path.vectorPath.ConvertAll(_v3 => $"({_v3.x:0.#},{_v3.z:0.#})"))}");
					}
					if (agent.EntityTarget != lastTarget)
					{
						lastTarget = agent.EntityTarget;
						Console.WriteLine($"ai: {hunter.name} " + (lastTarget != null ? $"targets {lastTarget.name}" : "has no target"));
					}
					if (i % 30 == 29 && Vector3.Distance(v3LastPosition, hunter.transform.position) > 0.1f)
					{
						v3LastPosition = hunter.transform.position;
						Console.WriteLine($"ai: {hunter.name} moves to {v3LastPosition}");
					}
				}
			}

			WalkWatching(0f, 0f, 420);
			Console.WriteLine($"ai: {player.name} runs off from {player.transform.position}");
			WalkWatching(1f, 0f, 270);
			WalkWatching(0f, 0f, 150);
			Console.WriteLine($"ai: {player.name} at {player.transform.position}, {hunter.name} at {hunter.transform.position}");
			// The level's room is made now the player is out of it, so it is entered on the way back.
			TriggerAdjustPathfindingGrid levelRoom = HeadlessWorld.CreatePathfindingTrigger(Vector3.zero, new Vector3(40f, 4f, 40f));

			// The hunter and the wall go; the player walks back. The entity object is pooled for
			// later spawns, so it is no longer listened to.
			hunter.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Despawn));
			agent.OnAggroStateChanged -= onStateChanged;
			hunterAbilities.OnActivatedAbility -= onCast;
			UnityEngine.Object.Destroy(goWall);
			HeadlessWorld.BlockGridNodes(v3WallCenter, v3WallSize, false);
			Walk(-1f, 0f, 270);
			Walk(0f, 1f, 60);
			Walk(0f, 0f, 30);
			// The rooms go, so the later parts keep the level's grids.
			TriggerAdjustPathfindingGrid.s_onPathfindingGridAdjustedEvent -= onGridAdjusted;
			UnityEngine.Object.Destroy(eastRoom.gameObject);
			UnityEngine.Object.Destroy(levelRoom.gameObject);
			Console.WriteLine($"ai: {player.name} is back at {player.transform.position} with {player.DataSheetInstance.fHealth} health");
		}
	}
}
