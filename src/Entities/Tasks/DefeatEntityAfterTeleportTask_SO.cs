/*
 * A task that counts enemy defeats happening within a time window after either player's entity was
 * teleported by an effect. StartInternal captures the entities possessed by player controllers 0
 * and 1, listens for BeforeEntityDefeatedEvent, and subscribes to their teleport events. Each
 * teleport sets m_bTeleported and starts a coroutine that clears the flag after
 * m_fDefeatSinceTeleportTime seconds. Defeats that pass the filters while the flag is set raise
 * the counter; on completion the task disposes itself, which removes every listener.
 */
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.TaskSystem;
using System.Collections;
using UnityEngine;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Entities.Tasks
{
	[CreateAssetMenu(fileName = "EntityTask_DefeatAfterTeleport_", menuName = "Tasks/EntityTask/DefeatEntityAfterTeleportTask")]
	public class DefeatEntityAfterTeleportTask_SO : TaskBase_SO
	{
		/// <summary>
		/// Example with the default 6: after a teleport at time 20, a qualifying defeat at 25
		/// counts, but one at 26.5 does not unless another teleport happened in between.
		/// </summary>
		[SerializeField][Tooltip("The time where defeating an entity counts towards the challenge since the last teleport.")] private float m_fDefeatSinceTeleportTime = 6f;
		[SerializeField] private DefeatEntityTask_SO.DefeatRestriction m_eDefeatRestriction = default;

		IEnumerator			coroTeleportReset;

		private Entity		m_playerOneEntity;
		private Entity		m_playerTwoEntity;

		private bool		m_bTeleported;

		protected override void StartInternal()
		{
			var playerController = EntityPossessionManager.Instance.GetPlayerController(0);
			m_playerOneEntity = playerController.CurrentPossessedEntity;
			playerController = EntityPossessionManager.Instance.GetPlayerController(1);
			// Player two is optional; when controller 1 is absent only player one's teleports are
			// tracked.
			if (playerController != null)
				m_playerTwoEntity = playerController.CurrentPossessedEntity;

			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
			InitializeConditions();
		}

		private void	BeforeEntityDefeated(BeforeEntityDefeatedEvent _event)
		{
			if (_event.m_entitySender.DataSheet.eAffiliation != EntityDataEnums.Affiliation.Enemy)
				return;
			// Defeats caused by a scene unload are never counted.
			if (_event.m_destroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded)
				return;
			if (!bFitsDefeatRestrictions(_event))
				return;
			if (m_bTeleported)
				IncreaseTaskCounter();
		}

		private bool bFitsDefeatRestrictions(BeforeEntityDefeatedEvent _event)
		{
			// Destroy reasons not listed in this switch pass with no restriction check, while
			// KillZone defeats never count.
			switch (_event.m_destroyData.m_eDestroyReason)
			{
				case EntityDestroyData.DestroyReason.DamageOrHitpointEffect:
					if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedByPlayer)
					{
						if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner == null || !_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer)
							return false;
					}
					else if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedBySelf)
					{
						// CausedBySelf requires the defeated entity to be the original owner of
						// the damage or hitpoint effect that destroyed it.
						if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner == null || _event.m_entitySender != _event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner)
							return false;
					}
					break;
				case EntityDestroyData.DestroyReason.KillZone:
					return false;
				case EntityDestroyData.DestroyReason.SpecialEffect:
					if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedByPlayer)
					{
						if (_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner == null || !_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer)
							return false;
					}
					else if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedBySelf)
					{
						// Same self-defeat rule as the damage case, applied to the special
						// effect's original owner.
						if (_event.m_entitySender != _event.m_destroyData.m_entitySpecialEffectImplementation.EntityOriginalOwner)
							return false;
					}
					break;
			}

			return true;
		}

		#region Effect Conditions

		private void InitializeConditions()
		{
			m_playerOneEntity.OnEntityTeleportedByEffect += OnEntityTeleportedByEffect;
			if (m_playerTwoEntity != null)
				m_playerTwoEntity.OnEntityTeleportedByEffect += OnEntityTeleportedByEffect;
		}

		private void OnEntityTeleportedByEffect()
		{
			m_bTeleported = true;
			// The coroutine is stored in coroTeleportReset so Dispose can stop it if the task ends
			// during the window.
			Coroutiner.StartCoroutineRef(ref coroTeleportReset, coroResetTeleported());
		}

		private IEnumerator	coroResetTeleported()
		{
			yield return new WaitForSeconds(m_fDefeatSinceTeleportTime);
			m_bTeleported = false;
		}

		#endregion

		private void IncreaseTaskCounter()
		{
			m_iCurrentAmount++;
			OnTaskUpdated?.Invoke(this);

			// Completion fires OnTaskCompleted and then Dispose, so defeats after that point are
			// no longer heard.
			if (bIsCompleted())
			{
				OnTaskCompleted?.Invoke(this);
				Dispose();
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			// Stops any pending reset coroutine, then unsubscribes from the defeat event and from
			// the teleport events on the entities captured in StartInternal.
			if (coroTeleportReset != null)
				Coroutiner.StopCoroutineRef(ref coroTeleportReset);
			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
			m_playerOneEntity.OnEntityTeleportedByEffect -= OnEntityTeleportedByEffect;
			if (m_playerTwoEntity != null)
				m_playerTwoEntity.OnEntityTeleportedByEffect -= OnEntityTeleportedByEffect;
		}
	}
}
