/*
 * Counts destroyed enemies toward a task goal. StartInternal caches the entities of player
 * controllers 0 and 1, listens for BeforeEntityDestroyedEvent and hooks the failure conditions to
 * each cached entity. A destruction counts only after the affiliation, scene-unload and
 * restriction filters pass and bUpdateConditionStates reports the completion conditions met for
 * the destroyed entity against either player. Completion or failure raises the matching event and
 * disposes the task, its listener and both condition lists.
 */
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.TaskSystem;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.Entities.Tasks
{
	[CreateAssetMenu(fileName = "EntityTask_Destory_", menuName = "Tasks/EntityTask/DestroyEntityTask")]
	public class DestroyEntityTask_SO : EntityTaskBase_SO
	{
		public enum DestroyRestriction { None, CausedByPlayer, CausedBySelf }

		#region Fields
		/// <summary>
		/// FormerlySerializedAs lets assets saved under the old name m_eDefeatRestriction load
		/// their value into this field.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("m_eDefeatRestriction")]
		private DestroyRestriction m_eDestroyRestriction;

		private Entity m_playerOneEntity;
		private Entity m_playerTwoEntity;
		#endregion Fields


		#region Methods
		protected override void StartInternal()
		{
			PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0);
			m_playerOneEntity = playerController.CurrentPossessedEntity;

			playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(1);
			if (playerController != null)
			{
				m_playerTwoEntity = playerController.CurrentPossessedEntity;
			}

			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDestroyedEvent>(OnBeforeEntityDestroyed);

			InitializeConditions();
		}

		private void OnBeforeEntityDestroyed(BeforeEntityDestroyedEvent _event)
		{
			// Only enemy destructions count, and those caused by a scene unloading are ignored so
			// that leftover entities do not advance the task.
			if (_event.m_entitySender.DataSheet.eAffiliation != EntityDataEnums.Affiliation.Enemy)
			{
				return;
			}

			if (_event.m_destroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded)
			{
				return;
			}

			if (!bFitsDestroyRestrictions(_event))
			{
				return;
			}

			// matches completion condition for either player
			bool bMatchesCompletionCondition = m_completionCondition.bUpdateConditionStates(_event.m_entitySender, m_playerOneEntity) || m_completionCondition.bUpdateConditionStates(_event.m_entitySender, m_playerTwoEntity);

			if (bMatchesCompletionCondition)
			{
				OnCompletionConditionChanged();
			}
		}

		/// <summary>
		/// KillZone never counts. For damage and special effects, CausedByPlayer needs an owner
		/// that is, or is controlled by, a player, and CausedBySelf needs the destroyed entity to
		/// be the effect's original owner. Any other reason passes.
		/// </summary>
		private bool bFitsDestroyRestrictions(BeforeEntityDestroyedEvent _event)
		{
			switch (_event.m_destroyData.m_eDestroyReason)
			{
				case EntityDestroyData.DestroyReason.DamageOrHitpointEffect:
					if (m_eDestroyRestriction == DestroyRestriction.CausedByPlayer)
					{
						if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner == null || !_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer)
						{
							return false;
						}
					}
					else if (m_eDestroyRestriction == DestroyRestriction.CausedBySelf && _event.m_entitySender != _event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner)
					{
						return false;
					}
					break;
				case EntityDestroyData.DestroyReason.KillZone:
					return false;
				case EntityDestroyData.DestroyReason.SpecialEffect:
					if (m_eDestroyRestriction == DestroyRestriction.CausedByPlayer)
					{
						if (_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner == null || !_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer)
						{
							return false;
						}
					}
					else if (m_eDestroyRestriction == DestroyRestriction.CausedBySelf && _event.m_entitySender != _event.m_destroyData.m_entitySpecialEffectImplementation.EntityOriginalOwner)
					{
						return false;
					}
					break;
			}

			return true;
		}


		/// <summary>
		/// Failure conditions are registered once per cached player entity and skipped entirely
		/// when the list is empty.
		/// </summary>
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
		/// Runs once per qualifying destruction: it raises the count, notifies listeners, and
		/// completes the task when bIsCompleted holds.
		/// </summary>
		private void OnCompletionConditionChanged()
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
		private void OnFailureConditionChanged(ELLEDEX.DataConditions.GenericDataConditionList<IEntityDataCondition, Entity> _conditionList, bool _bConditionsMet)
		{
			if (_bConditionsMet)
			{
				OnTaskFailed?.Invoke(this);
				Dispose();
				m_completionCondition.Dispose();
				m_failureCondition.Dispose();
			}
		}
		#endregion Methods

		#region Interface
		public override void Dispose()
		{
			base.Dispose();
			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDestroyedEvent>(OnBeforeEntityDestroyed);
		}
		#endregion Interface
	}
}
