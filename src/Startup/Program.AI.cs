using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using Pathfinding;
using Rewired;
using UnityEngine;
using static ELLEDEX.AI.Behaviors.AIAction;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		/// <summary>
		/// Player 0 steps into the open; a hunter spawns beyond a wall, notices the player, grows
		/// alert, then aggro, walks round the wall over the grid and bites. The player runs off
		/// until the hunter loses sight of it and calms down; the hunter and the wall go, and the
		/// player walks back.
		/// </summary>
		static partial void RunAI()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);
			Player rePlayer = ReInput.players.GetPlayer(0);
			Entity hunter = null;
			EntityAIAgent agent = null;
			Vector3? v3PathEnd = null;
			Vector3 v3LastPosition = Vector3.zero;
			Entity lastTarget = null;

			void Walk(int _iFrames, float _fMoveHorizontal, float _fMoveVertical)
			{
				for (int i = 0; i < _iFrames; i++)
				{
					rePlayer.SetAxis("MoveHorizontal", _fMoveHorizontal);
					rePlayer.SetAxis("MoveVertical", _fMoveVertical);
					ReInput.Tick();
					EngineLoop.Step();
					if (hunter == null)
					{
						continue;
					}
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

			// Off into the open, away from the enemy beside the player.
			Walk(60, 0f, -1f);
			Walk(30, 0f, 0f);

			Vector3 v3WallCenter = player.transform.position + new Vector3(-2.75f, 0f, 0f);
			Vector3 v3WallSize = new Vector3(1f, 2f, 4f);
			GameObject goWall = HeadlessWorld.CreateWall(v3WallCenter, v3WallSize);
			hunter = HeadlessWorld.SpawnAgent(HeadlessWorld.CreateHunterDataSheet("Hunter"), player.transform.position + new Vector3(-5.5f, 0f, 0f), Vector3.right);
			agent = hunter.SubComponent<EntityAIAgent>();
			v3LastPosition = hunter.transform.position;
			Console.WriteLine($"ai: {hunter.name} at {v3LastPosition} is {agent.AIAgentStateMachine.eCurrentState}, a wall between it and {player.name} at {player.transform.position}");
			Action<AIAgentStates> onStateChanged = _eState => Console.WriteLine($"ai: {hunter.name} is {_eState} at {hunter.transform.position}");
			agent.OnAggroStateChanged += onStateChanged;

			Walk(420, 0f, 0f);
			Console.WriteLine($"ai: {player.name} runs off from {player.transform.position}");
			Walk(180, 1f, 0f);
			Walk(150, 0f, 0f);
			Console.WriteLine($"ai: {player.name} at {player.transform.position}, {hunter.name} at {hunter.transform.position}");

			// The hunter and the wall go; the player walks back. The entity object is pooled for
			// later spawns, so it is no longer listened to and turns no more than the prefab's.
			hunter.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Despawn));
			agent.OnAggroStateChanged -= onStateChanged;
			HeadlessWorld.Set(hunter.SubComponent<EntityCharacterController>(), "m_bUpdateRotation", false);
			hunter = null;
			UnityEngine.Object.Destroy(goWall);
			HeadlessWorld.BlockGridNodes(v3WallCenter, v3WallSize, false);
			Walk(180, -1f, 0f);
			Walk(60, 0f, 1f);
			Walk(30, 0f, 0f);
			Console.WriteLine($"ai: {player.name} is back at {player.transform.position} with {player.DataSheetInstance.fHealth} health");
		}
	}
}
