using System.Collections.Generic;
using ELLEDEX.AI.Behaviors;
using ELLEDEX.AI.BehaviorTree;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.EntityAbilities;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;

namespace ELLEDEX.Startup
{
	public static partial class HeadlessWorld
	{
		/// <summary>
		/// A condition of the game comparing a disposition with a duration.
		/// </summary>
		public static T CreateDispositionCondition<T>(float _fDuration) where T : EntityDataConditionBase<Disposition, float>, new()
		{
			T condition = new T();
			Set(condition, "m_eTComparer", Disposition.Hostile);
			return Set(condition, "m_eTCompareValue", _fDuration);
		}

		private static void SetAIConditions(EntityDataConditionList _list, params IEntityDataCondition[] _arConditions)
		{
			Set(_list, "m_liDataConditions", new List<IEntityDataCondition>(_arConditions));
		}

		/// <summary>
		/// The behaviour tree of a hunting agent, from the game's own tasks run in order: while AI
		/// is on and the entity can act, pick a target, and while it has one, work out where to go,
		/// then cast its first AI action at the target when that is ready, usable in its state,
		/// its conditions met and no ability in use, else walk there over the grid. The cast
		/// branch aborts the walk as soon as one of its conditionals changes.
		/// </summary>
		public static ExternalBehavior CreateHuntTree(string _strName)
		{
			ExternalBehavior tree = CreateAsset<ExternalBehavior>(_strName);
			tree.SetTasks(
				new InitializeTreeVariables(),
				new BehaviorConditionalTasks.IsAIEnabled(),
				new BehaviorConditionalTasks.AllowedToAct(),
				new GetTarget(),
				new BehaviorConditionalTasks.HasValidTarget { m_targetEntity = new SharedEntity { Name = "m_abilityTargetEntity" } },
				new CalculateAgentTargetPosition(),
				new Selector
				{
					Children =
					{
						new Sequence
						{
							abortType = AbortType.LowerPriority,
							Children =
							{
								new BehaviorConditionalTasks.IsAbilityReady(),
								new BehaviorConditionalTasks.IsAbilityUsableInAgentState(),
								new BehaviorConditionalTasks.IsAbilityConditionOfIndexMet(),
								new BehaviorConditionalTasks.IsAllowedToCast(),
								new UseEntityAbility(),
							},
						},
						new MoveTowardsEntityTargetPosition(),
					},
				});
			return tree;
		}

		/// <summary>
		/// An AI action casting the ability when aggro, once a hostile was in the agent's own
		/// sight for half a second, every _fCooldown seconds (the first a second after each change
		/// of the agent's state).
		/// </summary>
		public static AIAction CreateSightAction(IAbilityGetter _ability, float _fCooldown)
		{
			DispositionInLineOfSightForDurationCondition condition = CreateDispositionCondition<DispositionInLineOfSightForDurationCondition>(0.5f);
			Set(condition, "m_eTargetCheck", TargetCheck.Owner);
			AIAction action = new AIAction();
			SetAIConditions(action.ConditionList, condition);
			Set(action, "p_ability", _ability);
			Set(action, "m_fMinAbilityCooldown", _fCooldown);
			Set(action, "m_fMaxAbilityCooldown", _fCooldown);
			Set(action, "m_fMinInitialAbilityCooldown", 1f);
			return Set(action, "m_fMaxInitialAbilityCooldown", 1f);
		}

		/// <summary>
		/// An entity ability an agent casts where it faces: CreateProjectileSpell's projectile,
		/// whose area hits for _fDamage.
		/// </summary>
		public static AbilityBase CreateSpitAbility(string _strName, float _fDamage)
		{
			AbilityBase ability = CreateAreaAbility<AbilityBase>(_strName, AbilityBase.AbilityType.EntityAbility, _fDamage, 1f, 0.25f);
			ability.TargetingData.m_eTravelType = AbilityBase.TravelType.Missile;
			ability.TargetingData.m_projectileData = CreateProjectileData(_strName + "Projectile", 10f, 1f);
			return ability;
		}

		/// <summary>
		/// AI data of a hunter: idle, it targets nothing; a hostile in sight for a moment makes it
		/// alert (it faces the hostile), a second more in sight or aggro range makes it aggro (it
		/// chases); no hostile in sight for 1.5 s makes it idle again. Its four action slots, as
		/// the asset holds them, are empty.
		/// </summary>
		public static EntityAIData CreateHunterAIData(string _strName)
		{
			EntityAIData aiData = CreateAsset<EntityAIData>(_strName);
			for (int i = 0; i < 4; i++)
			{
				aiData.liAIActions.Add(new AIAction());
			}
			Set(aiData, "m_externalBehaviorTree", CreateHuntTree(_strName + "Tree"));
			Set(aiData, "m_idleBehaviourPreset", CreateBehaviourPreset(_strName + "Idle", AITargeting.TargetingBehavior.NoTarget, 0f));
			Set(aiData, "m_alertBehaviourPreset", CreateBehaviourPreset(_strName + "Alert", AITargeting.TargetingBehavior.ClosestInLoS, 0f));
			Set(aiData, "m_aggroBehaviourPreset", CreateBehaviourPreset(_strName + "Aggro", AITargeting.TargetingBehavior.ClosestInLoS, 0.25f));
			SetAIConditions(aiData.EnterAlertConditions, CreateDispositionCondition<DispositionInLineOfSightForDurationCondition>(0.1f));
			SetAIConditions(aiData.EnterAggroConditions, CreateDispositionCondition<DispositionInLoSOrAggroRangeForDurationCondition>(1f));
			SetAIConditions(aiData.EnterIdleConditions, CreateDispositionCondition<DispositionNotInLineOfSightForDurationCondition>(1.5f));
			Set(aiData, "m_fLineOfSightRange", 6f);
			Set(aiData, "m_iLineOfSightAngle", 90);
			return Set(aiData, "m_fAggroRange", 2f);
		}

		/// <summary>
		/// An enemy with the hunter's AI, slower than the player (2.5 m/s), that bites (5 damage)
		/// what hostile it touches; _action, when given, fills its first action slot.
		/// </summary>
		public static EntityDataSheet CreateHunterDataSheet(string _strName, AIAction _action = null)
		{
			EntityDataSheet dataSheet = CreateDataSheet(_strName, Affiliation.Enemy, 30f, true);
			EntityAIData aiData = CreateHunterAIData(_strName + "AIData");
			if (_action != null)
			{
				aiData.liAIActions[0] = _action;
			}
			Set(dataSheet, "m_entityAIData", aiData);
			Set(Get<EntityMovementPattern>(dataSheet, "p_movementPattern"), "m_fMovementSpeed", 2.5f);
			dataSheet.liContactEffectGroupData.Add(CreateContactEffect(CreateDamageEffectGroup(_strName + "Bite", 5f)));
			return dataSheet;
		}

		/// <summary>
		/// Spawns an agent of the data sheet at the position facing _v3Forward, running a frame for
		/// the spawn.
		/// </summary>
		public static Entity SpawnAgent(EntityDataSheet _dataSheet, Vector3 _v3Position, Vector3 _v3Forward)
		{
			SingleEntitySpawner spawner = CreateEntitySpawner(_dataSheet, _v3Position);
			spawner.transform.rotation = Quaternion.LookRotation(_v3Forward);
			EngineLoop.Step();
			return spawner.SpawnedEntity;
		}

		/// <summary>
		/// A room's pathfinding trigger: a box trigger of _v3Size standing on the floor around
		/// _v3Center. Player 0's entity entering it centres the grid graphs on _v3Center, sizes
		/// them to the box and scans them again.
		/// </summary>
		public static TriggerAdjustPathfindingGrid CreatePathfindingTrigger(Vector3 _v3Center, Vector3 _v3Size)
		{
			GameObject go = CreateSceneObject("PathfindingTrigger", _v3Center);
			BoxCollider collider = go.AddComponent<BoxCollider>();
			collider.isTrigger = true;
			collider.size = _v3Size;
			collider.center = Vector3.up * (_v3Size.y * 0.5f);
			TriggerAdjustPathfindingGrid trigger = Add<TriggerAdjustPathfindingGrid>(go);
			go.SetActive(true);
			return trigger;
		}

		/// <summary>
		/// A wall standing on the floor; the grid nodes within a metre of it become unwalkable, so
		/// paths keep agents off it.
		/// </summary>
		public static GameObject CreateWall(Vector3 _v3Center, Vector3 _v3Size)
		{
			GameObject go = new GameObject("Wall");
			go.transform.position = _v3Center + Vector3.up * (_v3Size.y * 0.5f);
			go.AddComponent<BoxCollider>().size = _v3Size;
			BlockGridNodes(_v3Center, _v3Size, true);
			return go;
		}

		/// <summary>
		/// Makes the grid nodes within a metre of the box (centre and size on the floor)
		/// unwalkable, or with _bBlock false walkable again.
		/// </summary>
		public static void BlockGridNodes(Vector3 _v3Center, Vector3 _v3Size, bool _bBlock)
		{
			foreach (NavGraph graph in AstarPath.active.data.graphs)
			{
				if (!(graph is GridGraph grid))
				{
					continue;
				}
				foreach (GridNode node in grid.nodes)
				{
					Vector3 v3Offset = node.position - _v3Center;
					if (Mathf.Abs(v3Offset.x) < _v3Size.x * 0.5f + 1f && Mathf.Abs(v3Offset.z) < _v3Size.z * 0.5f + 1f)
					{
						node.Walkable = !_bBlock;
					}
				}
			}
		}
	}
}
