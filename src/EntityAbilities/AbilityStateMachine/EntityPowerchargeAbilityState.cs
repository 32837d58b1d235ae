/*
 * Runs the charge-up phase of a charged ability for one entity. Entry checks range, starts a
 * rumble ramp as long as the summed charge times, applies movement modifiers, raises a start-cast
 * event and spawns the charge effects and sounds. Each update adds to one cast timer and publishes
 * progress. When that timer reaches the current threshold and the cost can be paid, the update
 * drains the cost, raises the power level and swaps the level effects and rumble. Once the
 * handler's bFinishedAimingOrPowerCharging flag is set, control passes to the single activation
 * state, and exit undoes the modifiers, effects, sound and rumbles.
 */
using LB_ObjectPooling;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.InputUtils;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
	public class EntityPowerchargeAbilityState : GenericAbilityStateBase<EntityAbilityHandler>
	{
		/// <summary>
		/// Both event objects are built once here and reused; their fields are overwritten before
		/// each trigger.
		/// </summary>
		private EntityStartCastingEvent m_startCastingEvent;
		private EntityUpdateCastEvent m_updateCastEvent;
		/// <summary>
		/// Seconds since entry. It is never reset when a power level is gained, so each level
		/// threshold in m_fChargeTime is compared against the total elapsed time.
		/// </summary>
		private float m_fCurrentCastTime;
		
		/// <summary>
		/// Null while no loop is playing, in which case TryUpdateChargeLoopPitch does nothing.
		/// </summary>
		protected AutoRecycleAudioSource m_sfxCharge;
		private AutoRecycleParticleSystem m_vfxCharge;
		/// <summary>
		/// The effect of the most recently entered level; it is recycled before the next level
		/// spawns its own and again on exit.
		/// </summary>
		private AutoRecycleParticleSystem m_vfxEnterPowerlevel;
		/// <summary>
		/// Started only when Maximum is reached, and stopped and cleared in OnExitState.
		/// </summary>
		private RumbleRuntimeData m_maxPowerlevelLoopRumble;
		/// <summary>
		/// The ramp started on entry; it is stopped early when Maximum is reached, or on exit.
		/// </summary>
		private RumbleRuntimeData m_chargeRamp;

		/// <summary>
		/// The elapsed-time threshold for the next power level.
		/// </summary>
		private float m_fChargeTime;
		/// <summary>
		/// Progress from 0 to 1 toward m_fMaxChargeTime; it drives the cast bar and the loop pitch.
		/// </summary>
		private float m_fChargeProgress;

		public override AbilityStateType eStateType => AbilityStateType.Powercharge;

		public EntityPowerchargeAbilityState(EntityAbilityHandler _entityAbilityHandler, GenericAbilityStateMachine<EntityAbilityHandler> _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine)
		{
			m_startCastingEvent = new EntityStartCastingEvent(_entityAbilityHandler.Entity, false);
			m_updateCastEvent = new EntityUpdateCastEvent(_entityAbilityHandler.Entity, false);
		}
		
		public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
		{
			// An out-of-range target returns before any rumble, modifier, effect or event is
			// started.
			if (!bIsTargetInRange(_abilityUsageData, true))
				return;
			
			// The ramp lasts for the whole charge, for example 0.5 + 0.5 + 1 = 2 seconds.
			m_chargeRamp = ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, RewiredControllerManager.Instance.RumbleConstants.ChargeAbilityRumble, fGetTotalChargeTime(_abilityUsageData));
			
			EntityAnimation entityAnimation = m_abilityHandler.Entity.SubComponent<EntityAnimation>();
			// Resets the animator to the uncharged level before any level is gained.
			entityAnimation.SetInteger(EntityAnimatorParameters.s_iPowerChargeLevelAnimParam, 0);
			
			m_fCurrentCastTime = 0.0f;
			m_abilityHandler.bFinishedAimingOrPowerCharging = false;
			m_fChargeProgress = 0.0f;
			
			// The first threshold has no activation multiplier or potency modifier, unlike the
			// thresholds set at each level-up.
			m_fChargeTime = _abilityUsageData.fGetChargeTimeByPowerlevel();
			
			EntityCharacterController entityCharacterController = m_abilityHandler.Entity.SubComponent<EntityCharacterController>();
			// OnExitState removes this modifier with the same two arguments, so the pair must stay
			// in step.
			entityCharacterController.AddMovementModifier(_abilityUsageData.MovementData.m_eChargeMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomChargeMoveSpeed);

			TryAddStationaryMovementModifierOnStateEnter(_abilityUsageData, entityCharacterController);
			
			entityAnimation.SetBool(EntityAnimatorParameters.s_iIsChargingAnimParam, true);
			
			// A hard-locked target that has gone interrupts the ability before the cast event and
			// the effects start.
			if (bLostTarget(_abilityUsageData))
			{
				m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
				return;
			}

			m_startCastingEvent.m_abilityIcon = _abilityUsageData.Ability.Icon;
			m_startCastingEvent.m_bShowChargeBar = _abilityUsageData.ActivationData.m_bShowChargeBar;
			m_updateCastEvent.m_bShowChargeBar = _abilityUsageData.ActivationData.m_bShowChargeBar;
			UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_startCastingEvent);

			// Stored on the usage data rather than in this state, so OnExitState recycles it
			// through that reference.
			_abilityUsageData.m_vfxOnTargetInstance = SpawnParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, m_abilityHandler.tGetAbilityTarget(), true);
			m_vfxCharge = SpawnUseAbilityParticleSystem(_abilityUsageData.ActivationData.m_vfxChargeOnSelf, m_abilityHandler.Entity.tUseAbilityVfxAnchor, false);
			m_abilityStateMachine.PlayOneShotSfx(_abilityUsageData.ActivationData.m_sfxChargeOnEnter, _abilityUsageData.IAbilityGetter as ScriptableObject, _abilityUsageData.ActivationData.m_audio3dSettings);
			// Kept so that its pitch can rise with progress and so that it can be stopped on exit.
			m_sfxCharge = m_abilityStateMachine.PlayLoopSfx(_abilityUsageData.ActivationData.m_sfxChargeLoop, _abilityUsageData.IAbilityGetter as ScriptableObject, _abilityUsageData.ActivationData.m_audio3dSettings);
		}

		public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
		{
			// Unlike entry, this range check passes false as its second argument.
			if (bLostTarget(_abilityUsageData) || !bIsTargetInRange(_abilityUsageData, false))
			{
				m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
				return;
			}
			
			// The charge effect was spawned unparented, so it is moved to the anchor every frame;
			// the null-conditional covers the case where no effect was spawned.
			UpdatePositionOfTransform(m_vfxCharge?.transform, m_abilityHandler.Entity.tUseAbilityVfxAnchor);
			m_fCurrentCastTime += _fDeltaTime;
			// For example, 0.5 seconds of a 2-second max charge time gives 0.25. A max charge time
			// of 0 is floored at 0.001, so progress clamps to 1 at once.
			m_fChargeProgress = Mathf.Min(1.0f, m_fCurrentCastTime / Mathf.Max(0.001f, _abilityUsageData.ActivationData.m_fMaxChargeTime));
			m_updateCastEvent.m_fProgress = m_fChargeProgress;
			UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_updateCastEvent);
			TryUpdateChargeLoopPitch(_abilityUsageData);

			// Order matters here: the preview, rumble, cost and level effect are all looked up at
			// the old level before IncreasePowerLevel. Going from None, for instance, plays
			// EnterMinimumPowerLevelRumble and drains the cost of the level being entered.
			if (bCanEnterNextPowerLevel(_abilityUsageData))
			{
				TryRecycleAreaPreviewVFX(_abilityUsageData);
				
				ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, GetRumbleData(_abilityUsageData), -1);

				// The result is ignored because bCanEnterNextPowerLevel has just checked the same
				// cost.
				m_abilityHandler.bTryDrainResource(_abilityUsageData.iGetActivationCostByPowerlevel());

				RecycleParticleSystem(_abilityUsageData.GetEnterPowerlevelVfx(), ref m_vfxEnterPowerlevel);

				_abilityUsageData.IncreasePowerLevel();
				
				m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetInteger(EntityAnimatorParameters.s_iPowerChargeLevelAnimParam, (int) _abilityUsageData.eCurrentPowerLevel);

				// Because the level has already risen, GetRumbleData now returns
				// MaxPowerLevelReachedRumble, which replaces the ramp.
				if (_abilityUsageData.eCurrentPowerLevel == AbilityUsageData.AbilityPowerlevel.Maximum)
				{
					ControllerRumble.Instance.StopRumble(m_chargeRamp);
					m_maxPowerlevelLoopRumble = ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, GetRumbleData(_abilityUsageData), -1);
				}
				
				TrySpawnAreaPreviewVFX(_abilityUsageData);
				m_abilityStateMachine.PlayOneShotSfx(_abilityUsageData.GetEnterPowerlevelSfx(), _abilityUsageData.IAbilityGetter as ScriptableObject, _abilityUsageData.ActivationData.m_audio3dSettings);
				
				m_vfxEnterPowerlevel = SpawnUseAbilityParticleSystem(_abilityUsageData.GetEnterPowerlevelVfx(), m_abilityHandler.Entity.tUseAbilityVfxAnchor);
				// For example, a level charge time of 1 with a multiplier of 1 and a potency
				// modifier of 0.8 gives a threshold of 0.8, checked against the cumulative cast
				// time.
				m_fChargeTime = _abilityUsageData.fGetChargeTimeByPowerlevel() * (_abilityUsageData.fActivationMultiplier * _abilityUsageData.m_abilityPotency.fChargeTimeModifier);

				// If the cost of the next level cannot be paid, only the interrupt effects play.
				// The state keeps running, and bCanEnterNextPowerLevel stops further level-ups.
				if (_abilityUsageData.eCurrentPowerLevel != AbilityUsageData.AbilityPowerlevel.Maximum && !m_abilityHandler.bHasEnoughResourceForAbility(_abilityUsageData.iGetActivationCostByPowerlevel()))
				{
					m_abilityStateMachine.PlayInterruptFx(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);
				}
			}

			// The flag is set outside this class; the hand-off starts the activation state with a
			// zero time offset.
			if (m_abilityHandler.bFinishedAimingOrPowerCharging)
				m_abilityStateMachine.EnterState(m_abilityStateMachine.SingleActivationAbilityState, 0.0f);
		}

		private void TryUpdateChargeLoopPitch(AbilityUsageData _abilityUsageData)
		{
			if (m_sfxCharge == null)
				return;
			
			if (!_abilityUsageData.ActivationData.m_bIncreaseChargeLoopPitch)
				return;
			
			// For example, a base pitch of 1 and a max pitch of 1.5 at progress 0.5 give a pitch
			// of 1.25.
			m_sfxCharge.AudioSource.pitch = Mathf.Lerp(_abilityUsageData.ActivationData.m_sfxChargeLoop.m_settings.m_fPitch, _abilityUsageData.ActivationData.m_fMaxChargePitch, m_fChargeProgress);
		}

		/// <summary>
		/// Besides answering, this sets bMaxReachablePowerLevel when the next cost cannot be paid
		/// or Maximum has been reached; OnExitState clears that flag again.
		/// </summary>
		private bool bCanEnterNextPowerLevel(AbilityUsageData _abilityUsageData)
		{
			if (!m_abilityHandler.bHasEnoughResourceForAbility(_abilityUsageData.iGetActivationCostByPowerlevel()))
			{
				m_abilityHandler.bMaxReachablePowerLevel = true;
				return false;
			}
			
			if (m_fCurrentCastTime >= m_fChargeTime && _abilityUsageData.eCurrentPowerLevel != AbilityUsageData.AbilityPowerlevel.Maximum)
				return true;

			if (_abilityUsageData.eCurrentPowerLevel == AbilityUsageData.AbilityPowerlevel.Maximum)
				m_abilityHandler.bMaxReachablePowerLevel = true;

			return false;
		}

		public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
		{
			// Clears both handler flags so that the next use of the ability starts fresh.
			m_abilityHandler.bMaxReachablePowerLevel = false;
			m_abilityHandler.bFinishedAimingOrPowerCharging = false;

			m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iIsChargingAnimParam, false);
			
			EntityCharacterController entityCharacterController = m_abilityHandler.Entity.SubComponent<EntityCharacterController>();
			entityCharacterController.RemoveMovementModifier(_abilityUsageData.MovementData.m_eChargeMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomChargeMoveSpeed);
			
			TryRemoveStationaryMovementModifierOnStaterExit(entityCharacterController);
			
			RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxChargeOnSelf, ref m_vfxCharge);
			RecycleParticleSystem(_abilityUsageData.GetEnterPowerlevelVfx(), ref m_vfxEnterPowerlevel);
			RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, ref _abilityUsageData.m_vfxOnTargetInstance, true, false);
			m_abilityStateMachine.TryStopLoopSfx(ref m_sfxCharge);

			// The preview is stopped unless a trajectory ability leaves with mode None. In that
			// case it is detached and keeps its world position, so it outlives this state.
			if (!_abilityUsageData.TargetingData.bIsTrajectory || _eFinishAbilityMode != EntityAbilityHandler.FinishUsingAbilityMode.None)
				_abilityUsageData.TryStopAreaPreview();
			
			else if (_abilityUsageData.m_vfxAreaPreviewInstance != null)
				_abilityUsageData.m_vfxAreaPreviewInstance.transform.SetParent(null, true);

			// Each rumble is stopped and cleared on exit, so a later exit does not stop it twice.
			if (m_chargeRamp is not null)
			{
				ControllerRumble.Instance.StopRumble(m_chargeRamp);
				m_chargeRamp = null;
			}
			
			if (m_maxPowerlevelLoopRumble is not null)
			{
				ControllerRumble.Instance.StopRumble(m_maxPowerlevelLoopRumble);
				m_maxPowerlevelLoopRumble = null;
			}
		}

		private void TryRecycleAreaPreviewVFX(AbilityUsageData _abilityUsageData)
		{
			// Uses Unity's object truth test, which is false for null or destroyed instances.
			if (_abilityUsageData.m_vfxAreaPreviewInstance)
				RecycleParticleSystem(_abilityUsageData.GetAreaDataByPowerlevel().VfxAreaPreview, ref _abilityUsageData.m_vfxAreaPreviewInstance, true, false);
		}

		protected void TrySpawnAreaPreviewVFX(AbilityUsageData _abilityUsageData)
		{
			AbilityAreaData abilityAreaData = _abilityUsageData.GetAreaDataByPowerlevel();
			// The preview comes from the area data of the current level, so it has to be spawned
			// after the level changes.
			if (abilityAreaData.VfxAreaPreview != null)
				_abilityUsageData.m_vfxAreaPreviewInstance = SpawnParticleSystem(abilityAreaData.VfxAreaPreview, tGetAreaPreviewTarget());
		}

		/// <summary>
		/// By default the preview follows the entity's cursor; subclasses can override the anchor.
		/// </summary>
		protected virtual Transform tGetAreaPreviewTarget()
		{
			return m_abilityHandler.Entity.EntityCursor.transform;
		}

		/// <summary>
		/// The target counts as lost only under hard lock, with target switching blocked while
		/// casting, and with no snap target on the cursor.
		/// </summary>
		private bool bLostTarget(AbilityUsageData _abilityUsageData)
		{
			return _abilityUsageData.TargetingData.bTargetLockModeIsHardLock && _abilityUsageData.TargetingData.m_bBlockTargetSwitchWhileCasting && m_abilityHandler.Entity.EntityCursor.CurrentSnapTargetEntity == null;
		}

		/// <summary>
		/// The target transform is ignored; the entity spawns the effect at its own ability anchor,
		/// and only the parenting flag is passed on.
		/// </summary>
		protected override AutoRecycleParticleSystem SpawnUseAbilityParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
		{
			return m_abilityHandler.Entity.SpawnUseAbilityVfx(_prefab, _bParented);
		}

		/// <summary>
		/// Maps the current level to the rumble for entering the next one. Before
		/// IncreasePowerLevel this gives the level-up rumble, and after reaching Maximum it gives
		/// the max loop.
		/// </summary>
		protected override RumbleData GetRumbleData(AbilityUsageData _abilityUsageData)
		{
			return _abilityUsageData.eCurrentPowerLevel switch
			{
				AbilityUsageData.AbilityPowerlevel.None => RewiredControllerManager.Instance.RumbleConstants.EnterMinimumPowerLevelRumble,
				AbilityUsageData.AbilityPowerlevel.Minimum => RewiredControllerManager.Instance.RumbleConstants.EnterMediumPowerLevelRumble,
				AbilityUsageData.AbilityPowerlevel.Medium => RewiredControllerManager.Instance.RumbleConstants.EnterMaximumPowerLevelRumble,
				AbilityUsageData.AbilityPowerlevel.Maximum => RewiredControllerManager.Instance.RumbleConstants.MaxPowerLevelReachedRumble,
				_ => null
			};
		}

		/// <summary>
		/// The sum of the three configured charge stages; it is used only as the length of the ramp
		/// rumble.
		/// </summary>
		private float fGetTotalChargeTime(AbilityUsageData _abilityUsageData)
		{
			return _abilityUsageData.ActivationData.m_fChargeTime + _abilityUsageData.ActivationData.m_fMediumChargeTime + _abilityUsageData.ActivationData.m_fMaxChargeTime;
		}
	}
}
