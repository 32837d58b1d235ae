/*
 * Counts enemy defeats toward a task goal. StartInternal caches the entities of player controllers
 * 0 and 1, listens for BeforeEntityDefeatedEvent and hooks the failure conditions to each cached
 * entity. Each defeat must pass affiliation, scene-unload and restriction filters. It then counts
 * if no conditions are configured at all, if the completion conditions hold against either player,
 * or if the player conditions hold for either player. Completion or failure raises the matching
 * event and disposes the task, its listener and both condition lists.
 */
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.TaskSystem;
using UnityEngine;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using ELLEDEX.Entities.PossessionSystem;

namespace ELLEDEX.Entities.Tasks
{
	[CreateAssetMenu(fileName = "EntityTask_Defeat_", menuName = "Tasks/EntityTask/DefeatEntityTask")]
	public class DefeatEntityTask_SO : EntityTaskBase_SO
	{
		public enum DefeatRestriction { None, CausedByPlayer, CausedBySelf }

		#region Fields
		[SerializeField]
		protected EntityDataConditionList m_playerEntityCondition = new(false);
		[SerializeField]
		private DefeatRestriction m_eDefeatRestriction;

		/// <summary>
		/// Captured once in StartInternal; player two stays null when there is no second
		/// controller.
		/// </summary>
		private Entity m_playerOneEntity;
		private Entity m_playerTwoEntity;

		private bool bPlayerOneConditionsMet => m_playerEntityCondition.bHasConditions && m_playerEntityCondition.bUpdateConditionStates(m_playerOneEntity, m_playerOneEntity);
		/// <summary>
		/// Checks player two for null first, so the list is not evaluated without a second player.
		/// </summary>
		private bool bPlayerTwoConditionsMet => m_playerTwoEntity != null && m_playerEntityCondition.bHasConditions && m_playerEntityCondition.bUpdateConditionStates(m_playerTwoEntity, m_playerTwoEntity);
		#endregion Fields

		#region Methods
		#region Init
		protected override void StartInternal()
		{
			PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0);
			m_playerOneEntity = playerController.CurrentPossessedEntity;

			playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(1);
			if (playerController != null)
			{
				m_playerTwoEntity = playerController.CurrentPossessedEntity;
			}

			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);

			InitializeConditions();
		}
		#endregion Init

		#region Functions
		private void BeforeEntityDefeated(BeforeEntityDefeatedEvent _event)
		{
			// don't count enemies defeated from other factions
			if (_event.m_entitySender.DataSheet.eAffiliation != EntityDataEnums.Affiliation.Enemy)
			{
				return;
			}

			// don't count when the entity was defeated outside play (e.g. when next chapter is loaded and old chapter entities destroyed)
			if (_event.m_destroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded)
			{
				return;
			}

			if (!bFitsDefeatRestrictions(_event))
			{
				return;
			}

			// With neither list configured, every defeat that passed the filters counts.
			bool bCompletionWithoutAnyRestriction = !m_completionCondition.bHasConditions && !m_playerEntityCondition.bHasConditions;

			// bCompletionConditionMet is false when no completion conditions exist. The second
			// check runs only if the first fails, and m_playerTwoEntity may be null there.
			bool bAnyCompletionConditionMet = bCompletionConditionMet(_event.m_entitySender, m_playerOneEntity) || bCompletionConditionMet(_event.m_entitySender, m_playerTwoEntity);
			bool bPlayerConditionsMet = bPlayerOneConditionsMet || bPlayerTwoConditionsMet;

			if (bCompletionWithoutAnyRestriction || bAnyCompletionConditionMet || bPlayerConditionsMet)
			{
				IncreaseTaskCounter();
			}
		}

		private bool bCompletionConditionMet(Entity _checkTarget, Entity _checkSource) => m_completionCondition.bHasConditions && m_completionCondition.bUpdateConditionStates(_checkTarget, _checkSource);

		/// <summary>
		/// KillZone defeats never count. For damage and special effects, CausedByPlayer needs an
		/// owner that is, or is controlled by, a player, and CausedBySelf needs the defeated entity
		/// to be the effect's original owner. Any other reason passes.
		/// </summary>
		private bool bFitsDefeatRestrictions(BeforeEntityDefeatedEvent _event)
		{
			switch (_event.m_destroyData.m_eDestroyReason)
			{
				case EntityDestroyData.DestroyReason.DamageOrHitpointEffect:
					if (m_eDefeatRestriction == DefeatRestriction.CausedByPlayer)
					{
						if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner == null || !_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer)
						{
							return false;
						}
					}
					else if (m_eDefeatRestriction == DefeatRestriction.CausedBySelf)
					{
						if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner == null || _event.m_entitySender != _event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner)
						{
							return false;
						}
					}
					break;
				case EntityDestroyData.DestroyReason.KillZone:
					return false;
				case EntityDestroyData.DestroyReason.SpecialEffect:
					if (m_eDefeatRestriction == DefeatRestriction.CausedByPlayer)
					{
						if (_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner == null || !_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer)
						{
							return false;
						}
					}
					else if (m_eDefeatRestriction == DefeatRestriction.CausedBySelf && _event.m_entitySender != _event.m_destroyData.m_entitySpecialEffectImplementation.EntityOriginalOwner)
					{
						return false;
					}
					break;
			}

			return true;
		}


		private void InitializeConditions()
		{
			if (m_failureCondition.bHasConditions)
			{
				m_failureCondition.bInitializeConditionsEventBased(m_playerOneEntity, new(OnFailureConditionChanged));
				if (m_playerTwoEntity != null)
				{
					m_failureCondition.bInitializeConditionsEventBased(m_playerTwoEntity, new(OnFailureConditionChanged));
				}
			}
		}

		/// <summary>
		/// The update event fires before the completion check, so listeners also see the final
		/// count. On completion the listener is removed before both condition lists are disposed.
		/// </summary>
		private void IncreaseTaskCounter()
		{
			m_iCurrentAmount++;
			OnTaskUpdated?.Invoke(this);
			if (bIsCompleted())
			{
				OnTaskCompleted?.Invoke(this);
				Dispose();
				m_completionCondition.Dispose();
				m_failureCondition?.Dispose();
			}
		}

		/// <summary>
		/// Only a met result fails the task; a false callback changes nothing.
		/// </summary>
		private void OnFailureConditionChanged(ELLEDEX.DataConditions.GenericDataConditionList<ELLEDEX.Entities.DataConditions.IEntityDataCondition, Entity> _conditionList, bool _bConditionsMet)
		{
			if (_bConditionsMet)
			{
				OnTaskFailed?.Invoke(this);
				Dispose();
				m_completionCondition.Dispose();
				m_failureCondition.Dispose();
			}
		}
		#endregion Functions

		#region Interface
		public override void Dispose()
		{
			base.Dispose();
			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
		}
		#endregion Interface
		#endregion Methods
	}
}
