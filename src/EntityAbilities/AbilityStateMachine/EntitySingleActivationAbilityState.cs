/*
 * Runs the activation of a single-use ability. Entry checks range, spawns preview and on-target
 * effects, applies the aiming modifier to aimed instant abilities and picks a room or scripted
 * target. It then pays the cost, except for charged abilities, which paid while charging. It
 * activates at once unless an aimed instant ability is still waiting for aiming to finish; in that
 * case the update activates it once the handler's flag is set.
 */
using LB_ObjectPooling;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.InputUtils;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
	public class EntitySingleActivationAbilityState : SingleActivationAbilityState<EntityAbilityHandler>
	{
		/// <summary>
		/// The entry offset is kept so that a deferred activation in OnUpdateState uses the same
		/// offset.
		/// </summary>
		protected float m_fStarTimeOffset;
		/// <summary>
		/// The room target captured on entry, which serves as the centre for the random point.
		/// </summary>
		private Vector3 m_v3InitialRoomTargetPosition;
		
		public EntitySingleActivationAbilityState(EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine)
		{
		}
		
		public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
		{
			if (!bIsTargetInRange(_abilityUsageData, true))
				return;
			
			m_fStarTimeOffset = _fStartTimeOffset;
			
			TrySpawnAreaPreviewVFX(_abilityUsageData);
			TrySpawnOnTargetVFX(_abilityUsageData);
			TryApplyMovementModifier(_abilityUsageData);

			_abilityUsageData.m_bEnteredAnyActivationState = true;

			if (_abilityUsageData.ActivationData.m_bSimulatePowerchargeLevel)
				m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetInteger(EntityAnimatorParameters.s_iPowerChargeLevelAnimParam, _abilityUsageData.ActivationData.m_iSimulatedPowerchargeLevel);

			// Room targeting moves the target to a random point around the handler's current room
			// target, while scripted targeting takes a random target from the provider.
			if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room)
			{
				m_v3InitialRoomTargetPosition = m_abilityHandler.IGetRoomTargetPosition();
				m_abilityStateMachine.SetRoomTargetToRandomPoint(m_v3InitialRoomTargetPosition, _abilityUsageData);
			}
			
			else if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Scripted)
			{
				m_abilityHandler.ISetRoomTargetPosition(ScriptedAbilityTargetProvider.Instance.GetRandomAbilityTarget().position);
			}
			
			// Failing to pay the cost interrupts with OutOfResource. If the cost is paid but the
			// ability cannot resolve yet, nothing happens here and OnUpdateState activates it
			// later.
			if (bCanActivateOnEnterState(_abilityUsageData))
			{
				if (bCanResolveAbility(_abilityUsageData))
				{
					ActivateAbility(_abilityUsageData, _fStartTimeOffset);
					
					ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, RewiredControllerManager.Instance.RumbleConstants.AbilityActivationRumble, -1);
				}
			}

			else
			{
				m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);	
			}
		}

		private void TrySpawnOnTargetVFX(AbilityUsageData _abilityUsageData)
		{
			if (_abilityUsageData.TargetingData.bIsAimed && _abilityUsageData.ActivationData.bIsInstantAbility)
				_abilityUsageData.m_vfxOnTargetInstance = SpawnParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, m_abilityHandler.tGetAbilityTarget(), true);
		}
		
		/// <summary>
		/// Charged abilities always pass here; any other ability must successfully drain
		/// m_iActivationCost.
		/// </summary>
		protected override bool bCanActivateOnEnterState(AbilityUsageData _abilityUsageData)
		{
			// Charged Abilities do not check for activation costs here, but in the AbilityState PowerChargeAbilityState
			if (_abilityUsageData.ActivationData.bIsChargedAbility)
				return true;

			return m_abilityHandler.bTryDrainResource(_abilityUsageData.ActivationData.m_iActivationCost);
		}

		/// <summary>
		/// The ability can resolve now unless it is aimed, instant and still being aimed.
		/// </summary>
		private bool bCanResolveAbility(AbilityUsageData _abilityUsageData)
		{
			return !_abilityUsageData.TargetingData.bIsAimed || !_abilityUsageData.ActivationData.bIsInstantAbility || m_abilityHandler.bFinishedAimingOrPowerCharging;
		}

		protected override void ActivateAbility(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
		{
			SpawnUseAbilityParticleSystem(_abilityUsageData.GetActivationOnSelfVfxByPowerlevel(), null, m_abilityHandler.Entity.tUseAbilityVfxAnchor);
			
			// The self effect for the current power level is spawned before the base activation.
			base.ActivateAbility(_abilityUsageData, _fStartTimeOffset);
		}

		public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
		{
			TryRemoveMovementModifier(_abilityUsageData);
			base.OnExitState(_abilityUsageData, _eFinishAbilityMode);
		}

		public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _dDeltaTime)
		{
			// An aimed ability activates here, using the stored entry offset, while the handler
			// reports aiming finished.
			if (_abilityUsageData.TargetingData.bIsAimed && m_abilityHandler.bFinishedAimingOrPowerCharging)
			{
				ActivateAbility(_abilityUsageData, m_fStarTimeOffset);
			}
		}

		/// <summary>
		/// The target transform is ignored; the entity spawns the effect at its own anchor.
		/// </summary>
		protected override AutoRecycleParticleSystem SpawnUseAbilityParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
		{
			return m_abilityHandler.Entity.SpawnUseAbilityVfx(_prefab, _bParented);
		}

		/// <summary>
		/// Uses the same condition as TryRemoveMovementModifier, so the add and the remove stay
		/// paired.
		/// </summary>
		private void TryApplyMovementModifier(AbilityUsageData _abilityUsageData)
		{
			if (_abilityUsageData.TargetingData.bIsAimed && _abilityUsageData.ActivationData.bIsInstantAbility)
				m_abilityHandler.Entity.SubComponent<EntityCharacterController>().AddMovementModifier(_abilityUsageData.MovementData.m_eAimingMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomAimingMoveSpeed);
		}

		private void TryRemoveMovementModifier(AbilityUsageData _abilityUsageData)
		{
			if (_abilityUsageData.TargetingData.bIsAimed && _abilityUsageData.ActivationData.bIsInstantAbility)
				m_abilityHandler.Entity.SubComponent<EntityCharacterController>().RemoveMovementModifier(_abilityUsageData.MovementData.m_eAimingMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomAimingMoveSpeed);
		}
	}
}
