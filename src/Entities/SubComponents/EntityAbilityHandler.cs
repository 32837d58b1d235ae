/*
 * Turns an entity's chosen ability into cast sequences and the objects they spawn.
 * SetAbilityGetter picks a getter, caches the ability at the current chain index and fills one
 * reusable AbilityUsageData. bStartCastSequence then hands that data to an
 * EntityAbilityStateMachine, which SetMainComponent builds and OnUpdate ticks. The state machine
 * calls back through the I-prefixed methods to activate abilities, move the chain index and report
 * finishes, and through three constructor callbacks when a sequence ends or a cooldown elapses.
 * Lifecycle hooks (damage, defeat, data sheet change, unpossession, input blocking) all interrupt
 * through IInterruptAbility, and resource checks forward to the originally possessed entity while
 * a player possesses this one.
 */
using LB_ObjectPooling.Unity;
using WelroRix.Unity;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.AbilityStateMachine;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using WelroRix.Unity.EventManager;
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Unity.OdinInspector;
using WelroRix.Singletons;
using Rewired;
using UnityEngine.SceneManagement;

namespace ELLEDEX.Entities.SubComponents
{
	/// <summary>
	/// Entity sub-component that serves both as the ability handler the state machine calls back
	/// into and as an input receiver, so adding an input blocker can cut an ability short.
	/// </summary>
	public class EntityAbilityHandler : EntitySubComponent, IAbilityHandler, IEntityInputReceiver
	{
		[SerializeField] private AbilityConstants m_abilityConstants;
		#region public vars
		public AbilityConstants AbilityConstants => m_abilityConstants;
		/// <summary>
		/// Forwards to the state machine, so it throws a NullReferenceException before
		/// SetMainComponent creates it or after OnDestroy nulls it. The same holds for the
		/// forwarded events and state properties below.
		/// </summary>
		public bool bUsingAbility => m_abilityStateMachine.bUsingAbility;
		#region  Animator IK
		private bool m_bFinishedAiming;
		public bool bFinishedAimingOrPowerCharging
		{
			get => m_bFinishedAiming;
			set
			{
				// The animator is written only on a real change, so the repeated sets from
				// UpdateAbilityAnimatorValues and CastSequenceFinishedCallback don't resend the
				// same value.
				if (m_bFinishedAiming != value)
				{
					m_bFinishedAiming = value;
					m_entityAnimation.SetBool(EntityAnimatorParameters.s_iFinishedAimingOrNotAimedAnimParam, m_bFinishedAiming);
				}
			}
		}
		#endregion
		public bool bMaxReachablePowerLevel;
		/// <summary>
		/// A standalone object, not a child of the entity. It serves as the target for Room and
		/// Scripted targeting and for airborne self-targeting, is moved through
		/// ISetRoomTargetPosition, and is destroyed in OnDestroy.
		/// </summary>
		public Transform tRoomTarget { get; private set; }
		#endregion
		#region private vars
		private EntityAbilityStateMachine m_abilityStateMachine;
		private IAbilityGetter m_selectedAbilityGetter;
		/// <summary>
		/// Captured when a cast sequence starts. BeforeCastSequenceFinishedCallback compares it
		/// with m_selectedAbilityGetter to tell whether the selection changed during the sequence.
		/// </summary>
		private IAbilityGetter m_currentCastSequenceAbilityGetter;
		[DebugWatch]
		private AbilityBase m_selectedAbility;
		private EntityArtifacts m_entityArtifacts;
		private EntityAbilityResource m_abilityResource;
		/// <summary>
		/// Each source counts once, and the state stays on while any source remains. For example,
		/// two chill effects added and one removed still leave the entity chilled, but adding the
		/// same source twice and removing it once clears it.
		/// </summary>
		private HashSet<object> m_hashChilledSources = new HashSet<object>();
		private HashSet<object> m_hashAgileSources = new HashSet<object>();
		/// <summary>
		/// Static, so one subscriber receives finishes from every entity. It is raised at most once
		/// per activation because IOnAbilityFinished clears the entered-activation flag.
		/// </summary>
		public static Action<AbilityBase, Entity> s_abilityFinishedStatTrackingEvent;
		#endregion

		#region Event

		#region Entity Ability State Machine
		public event GenericAbilityStateMachine<EntityAbilityHandler>.StartedCastChainEvent OnStartedCastSequence
		{
			add => m_abilityStateMachine.OnStartedCastSequence += value;
			remove => m_abilityStateMachine.OnStartedCastSequence -= value;
		}
		public event GenericAbilityStateMachine<EntityAbilityHandler>.StartedAbilityEvent OnStartedAbility
		{
			add => m_abilityStateMachine.OnStartedAbility += value;
			remove => m_abilityStateMachine.OnStartedAbility -= value;
		}
		public event GenericAbilityStateMachine<EntityAbilityHandler>.StateChangedEvent OnAbilityStateChanged
		{
			add => m_abilityStateMachine.OnStateChanged += value;
			remove => m_abilityStateMachine.OnStateChanged -= value;
		}
		public event EntityAbilityStateMachine.SpellRecoveryUpdateEvent OnSpellRecoveryUpdate
		{
			add => m_abilityStateMachine.OnSpellRecoveryUpdate += value;
			remove => m_abilityStateMachine.OnSpellRecoveryUpdate -= value;
		}
		#endregion

		/// <summary>
		/// These three events are raised by the handler itself, not by the state machine, and
		/// OnDestroy drops all their subscribers.
		/// </summary>
		public event AbilityActivatedEvent OnActivatedAbility;
		public event GenericAbilityStateMachine<EntityAbilityHandler>.FinishedAbilityEvent OnFinishedAbility;
		public event GenericAbilityStateMachine<EntityAbilityHandler>.BeforeCastSequenceFinishedEvent OnBeforeCastSequenceFinished;
		#endregion

		#region Internal Class Methods
		/// <summary>
		/// The error is logged as a warning only. The caller still gets the result, which is true
		/// only when no ability is running and none is selected.
		/// </summary>
		internal override bool bValidateRecyclingState()
		{
			bool bHasNoAbility = m_selectedAbility == null;
			if (bUsingAbility || !bHasNoAbility)
			{
				Debug.LogError("Failed to validate recycling state of ability handler of entity " + m_entity.name + " failed. " +
					string.Format("bUsingAbility: {0}, selected ability: {1}. UH OH", bUsingAbility, m_selectedAbility));
			}
			return !bUsingAbility && bHasNoAbility;
		}
		/// <summary>
		/// Clears the selection so a later bValidateRecyclingState can pass, and disposes the
		/// shared usage data.
		/// </summary>
		internal override void OnBeforeRecycle()
		{
			m_selectedAbility = null;
			m_selectedAbilityUsageData.Dispose();
		}
		internal override void OnUpdate(float _fDeltaTime)
		{
			// The state machine advances first, so a sequence it ends this frame has already been
			// reset before the timer would add time.
			m_abilityStateMachine.Update(_fDeltaTime);
			UpdateCastingTimer(_fDeltaTime);
		}
		#endregion
		#region Casting
		/// <summary>
		/// Unlike bFinishedAimingOrPowerCharging, this setter writes the animator on every
		/// assignment, even when the value is unchanged.
		/// </summary>
		public bool bInCastSequence
		{
			get => m_bInCastSequence;
			set
			{
				m_bInCastSequence = value;
				m_entityAnimation.SetBool(EntityAnimatorParameters.s_iInCastSequenceAnimParam, m_bInCastSequence);
			}
		}
		/// <summary>
		/// Grows only while a cast sequence is active. For example, two frames of 0.016 give 0.032.
		/// It returns to zero on a slotted selection, on a chain index change or reset, and when a
		/// sequence finishes.
		/// </summary>
		public float fTimeCastingAbility { get; private set; }
		private bool m_bInCastSequence;
		private EntityAnimation m_entityAnimation;
		private void UpdateCastingTimer(float _fDeltaTime)
		{
			if (!m_bInCastSequence) return;

			fTimeCastingAbility += _fDeltaTime;
		}
		private void ResetCastingTimer()
		{
			fTimeCastingAbility = 0f;
		}
		#endregion
		#region Monobehaviour Methods
		/// <summary>
		/// Must run before anything touches m_abilityStateMachine. The artifact listener is added
		/// only for entities that have artifacts and a player id of 0 or more, and OnDestroy
		/// removes it under the same condition.
		/// </summary>
		public override void SetMainComponent(Entity _mainComponent)
		{
			base.SetMainComponent(_mainComponent);
			_mainComponent.SubComponent<EntityInputHandler>().AddInputReceiver(this);
			m_entityArtifacts = _mainComponent.SubComponent<EntityArtifacts>();
			m_abilityResource = _mainComponent.SubComponent<EntityAbilityResource>();
			m_entityAnimation = _mainComponent.SubComponent<EntityAnimation>();
			if (m_entityArtifacts != null && m_entity.iPlayerId >= 0)
			{
				MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.AddListener<PlayerArtifactsChangedEvent>(OnArtifactsChanged);
			}
			m_abilityStateMachine = new EntityAbilityStateMachine(this, m_entity.transform, m_abilityConstants,
				BeforeCastSequenceFinishedCallback, CastSequenceFinishedCallback, OnCooldownFinished);
		}

		public override void OnEntityInitialized()
		{
			// Only player entities get the damage-based interruption hook.
			if (m_entity.bIsPlayerEntity)
			{
				m_entity.SubComponent<EntityHealth>().OnBeforeTakeDamage += OnBeforePlayerTakesDamage;
			}

			// A reused entity keeps its existing room target and only renames it. A new one is
			// moved into this object's scene rather than whichever scene happens to be active.
			if (tRoomTarget == null)
			{
				tRoomTarget = new GameObject("entityroomTarget_" + m_entity.DataSheet.strDebugName).transform;
				SceneManager.MoveGameObjectToScene(tRoomTarget.gameObject, gameObject.scene);
			}
			else
			{
				tRoomTarget.name = "entityroomTarget_" + m_entity.DataSheet.strDebugName;
			}

			// The shared usage data is owned by this entity both as current and original owner
			// until OnBeforeDestroyEntity clears both.
			m_selectedAbilityUsageData.SetEntityOwner(m_entity);
			m_selectedAbilityUsageData.SetOriginalEntityOwner(m_entity);
		}

		public EntityDataEnums.Affiliation eGetOwnerAffiliation()
		{
			return m_entity.DataSheetInstance.eAffiliation;
		}

		public float fGetOwnerDeltaTime()
		{
			return m_entity.fDeltaTime;
		}

		internal override void OnUnpossessEntity()
		{
			// An unpossessed entity that is already destroyed is interrupted as destroyed, which
			// bypasses the non-interruptible guard. Otherwise it counts as incapacitated.
			IInterruptAbility(m_entity.bDestroyed ? FinishUsingAbilityMode.InterruptedEntityDestroyed : FinishUsingAbilityMode.InterruptedIncapacitated);
		}

		public override void OnEntityDefeated(EntityDestroyData _entityDestroyData)
		{
			if (m_entity.bCanCastOnDefeatAbility())
			{
				// The single-argument call binds to the intrinsic overload, so the on-defeat
				// ability starts at chain index 0 without a spell slot.
				SetAbilityGetter(m_entity.DataSheetInstance.OnDefeatAbility);
				bStartCastSequence();
			}
		}

		public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
		{
			// The interrupt runs while the usage data still names this entity as owner. The owners
			// are cleared only afterwards.
			IInterruptAbility(FinishUsingAbilityMode.InterruptedEntityDestroyed);
			m_selectedAbilityUsageData.SetEntityOwner(null);
			m_selectedAbilityUsageData.SetOriginalEntityOwner(null);
		}

		private void OnDestroy()
		{
			if (tRoomTarget != null)
			{
				Destroy(tRoomTarget.gameObject);
			}
			// The singleton is checked first because it can already be gone when this object is
			// destroyed.
			if (MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance != null && m_entityArtifacts != null && m_entity.iPlayerId >= 0)
			{
				MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.RemoveListener<PlayerArtifactsChangedEvent>(OnArtifactsChanged);
			}
			OnActivatedAbility = null;
			OnFinishedAbility = null;
			OnBeforeCastSequenceFinished = null;
			// Disposed last, after every subscriber list here has been emptied.
			m_abilityStateMachine.Dispose();
			m_abilityStateMachine = null;
		}
		#endregion
		#region Entity Data Sheet
		public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance,
			EntityDataSheetInstance _cachedDataSheetInstance, bool _bRevertToOriginal)
		{
			// Any data sheet swap counts as incapacitation, which a non-interruptible ability
			// resists through bPreventInterruption.
			IInterruptAbility(FinishUsingAbilityMode.InterruptedIncapacitated);
		}
		#endregion
		#region Entity Health
		private void OnBeforePlayerTakesDamage(EntityTakeDamageEvent _takeDamageEvent)
		{
			// Health and shield damage each need their own constant enabled. For example, 0 health
			// damage and 5 shield damage with the shield flag off leaves the ability running.
			if ((_takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Health) > 0 && m_abilityConstants.bPlayerInterruptOnDamageTaken)
				|| (_takeDamageEvent.fGetDamageToHealthType(EntityHealth.HealthType.Shield) > 0) && m_abilityConstants.bPlayerInterruptOnShieldDamageTaken)
			{
				if (bUsingAbility)
				{
					IInterruptAbility(FinishUsingAbilityMode.InterruptedDamageTaken);
				}
			}
		}

		#endregion
		#region Ability Handler

		/// <summary>
		/// Use this for spells with ability slots.
		/// </summary> 
		public void SetAbilityGetter(IAbilityGetter _abilityGetter, SpellSelectionPreset.SpellSlot _eSlot = SpellSelectionPreset.SpellSlot.None)
		{
			// Every new selection starts at chain index 0. Unlike the intrinsic path, the slotted
			// path also resets the casting timer.
			m_selectedAbilityGetter = _abilityGetter;
			SetSelectedAbility(0, _eSlot);
		}

		/// <summary>
		/// Base method for spells with ability slots.
		/// </summary> 
		private void SetSelectedAbility(int _iChainIndex, SpellSelectionPreset.SpellSlot _eSlot)
		{
			ResetCastingTimer();
			// A null getter yields a null ability, which bCanUseAbility treats as nothing to cast.
			m_selectedAbility = m_selectedAbilityGetter?.GetAbilityBase(_iChainIndex);
			m_selectedAbilityUsageData.SetAbilityGetter(m_selectedAbilityGetter, m_entityArtifacts, _iChainIndex, _eSlot);
			// The multiplier is recomputed from the current chilled and agile state so the new
			// selection starts at the right activation speed.
			m_selectedAbilityUsageData.UpdateActivationMultiplier(fGetAbilityActivationMultiplier());
		}

		/// <summary>
		/// Use this for intrinsic abilities.
		/// </summary> 
		public void SetAbilityGetter(IAbilityGetter _abilityGetter)
		{
			// A call with only a getter resolves here, because C# prefers the candidate that needs
			// no default argument. This path leaves the casting timer running.
			m_selectedAbilityGetter = _abilityGetter;
			SetSelectedAbility(0);
		}

		/// <summary>
		/// Base method for intrinsic abilities.
		/// </summary>
		private void SetSelectedAbility(int _iChainIndex)
		{
			// Same steps as the slotted version, without a slot and without the timer reset.
			// IOnAbilityFinished uses it to rewind to index 0.
			m_selectedAbility = m_selectedAbilityGetter?.GetAbilityBase(_iChainIndex);
			m_selectedAbilityUsageData.SetAbilityGetter(m_selectedAbilityGetter, m_entityArtifacts, _iChainIndex);
			m_selectedAbilityUsageData.UpdateActivationMultiplier(fGetAbilityActivationMultiplier());
		}

		public void ModifyChilledState(bool _bAdd, object _chilledSource)
		{
			if (_bAdd)
			{
				m_hashChilledSources.Add(_chilledSource);
			}
			else
			{
				m_hashChilledSources.Remove(_chilledSource);
			}
			// The activation multiplier is pushed into the selected usage data right away, so a
			// change takes effect without reselecting.
			m_bIsChilled = m_hashChilledSources.Count > 0;
			m_selectedAbilityUsageData.UpdateActivationMultiplier(fGetAbilityActivationMultiplier());
		}
		public void ModifyAgileState(bool _bAdd, object _swiftSource)
		{
			if (_bAdd)
			{
				m_hashAgileSources.Add(_swiftSource);
			}
			else
			{
				m_hashAgileSources.Remove(_swiftSource);
			}
			m_bIsAgile = m_hashAgileSources.Count > 0;
			m_selectedAbilityUsageData.UpdateActivationMultiplier(fGetAbilityActivationMultiplier());
		}
		private bool m_bIsChilled;
		private bool m_bIsAgile;
		/// <summary>
		/// Makes bTryDrainResource succeed without draining anything. bHasEnoughResourceForAbility
		/// does not read it.
		/// </summary>
		public bool m_bHasInfiniteMana;

		/// <summary>
		/// Chilled and agile cancel each other. Only agile gives the agile constant, only chilled
		/// gives the chilled constant, and both or neither give 1.
		/// </summary>
		public float fGetAbilityActivationMultiplier()
		{
			if (m_bIsAgile && m_bIsChilled)
			{
				return 1f;
			}
			if (m_bIsAgile)
			{
				return m_abilityConstants.fAgileAbilityActivationMultiplier;
			}
			if (m_bIsChilled)
			{
				return m_abilityConstants.fChilledAbilityActivationMultiplier;
			}
			return 1f;
		}
		#endregion

		public bool bStartCastSequence(Func<bool> _canUseNextChainAbilityCallback = null)
		{
			// Set before the availability check, so a start refused because of a cooldown leaves
			// the flag on. OnCooldownFinished then retries once the cooldown ends.
			bInCastSequence = true;
			if (bCanUseAbility())
			{
				m_currentCastSequenceAbilityGetter = m_selectedAbilityGetter;
				// Stored on the shared usage data for the state machine to read. Null is allowed.
				m_selectedAbilityUsageData.m_canUseNextChainAbilityCallback = _canUseNextChainAbilityCallback;
				if (m_entity.iPlayerId >= 0)
				{
					DebugHelper.Log($"Player {m_entity.iPlayerId} starts cast sequence with {(m_currentCastSequenceAbilityGetter as ScriptableObject)?.name}");
				}
				// The handler's own reusable usage data instance is passed in. The return value is
				// whatever the state machine reports.
				return m_abilityStateMachine.bStartNewCastChain(m_selectedAbilityUsageData);
			}
			return false;
		}

		public void UpdateAbilityAnimatorValues(AbilityUsageData _abilityUsageData)
		{
			#region ability activation state
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iInstantActivationAnimParam, _abilityUsageData.ActivationData.m_eActivationType == AbilityBase.ActivationType.InstantActivation);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iChargeAnimParam, _abilityUsageData.ActivationData.bIsChargedAbility);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iContinuousAbilityAnimParam, _abilityUsageData.ActivationData.bIsContinuousAbility);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iAbilityRecoveryAnimParam, _abilityUsageData.ActivationData.m_fRecoveryTime > 0);
			#endregion
			m_entityAnimation.SetInteger(EntityAnimatorParameters.s_iChainIndexAnimParam, _abilityUsageData.iChainIndex);

			// Aiming and IK count as finished from the start when the ability is neither aimed nor
			// power-charged.
			bFinishedAimingOrPowerCharging = !_abilityUsageData.TargetingData.bIsAimed && !_abilityUsageData.ActivationData.bIsPowerChargedAbility;

			#region Movement Speed Modifiers
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iAimStationaryMovementAnimParam, _abilityUsageData.MovementData.m_eAimingMoveSpeedModifier == EntityCharacterController.MovementModifier.Stationary);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iChargeStationaryMovementAnimParam, _abilityUsageData.MovementData.m_eChargeMoveSpeedModifier == EntityCharacterController.MovementModifier.Stationary);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iContinuousStationaryMovementAnimParam, _abilityUsageData.MovementData.m_eContinuousMoveSpeedModifier == EntityCharacterController.MovementModifier.Stationary);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iRecoveryStationaryMovementAnimParam, _abilityUsageData.MovementData.m_eRecoveryMoveSpeedModifier == EntityCharacterController.MovementModifier.Stationary);
			#endregion

			#region Masked Recovery
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iUseMaskedRecoveryTransitionAnimParam, _abilityUsageData.m_bUseMaskedRecoveryTransition);
			#endregion

		}

		#region Ability Activation

		public delegate void AbilityActivatedEvent(AbilityUsageData _abilityUsageData);
		/// <summary>
		/// Subscribers run only after the spawn. For area abilities, the usage data already
		/// references the new area object by then.
		/// </summary>
		public void IActivateAbility(AbilityUsageData _abilityUsageData)
		{
			ActivateAbilityByTravelType(_abilityUsageData);
			OnActivatedAbility?.Invoke(_abilityUsageData);
		}

		private void ActivateAbilityByTravelType(AbilityUsageData _abilityUsageData)
		{
			// Trajectory takes precedence over projectile, and an ability that is neither spawns
			// an ability area.
			if (_abilityUsageData.TargetingData.bIsTrajectory)
			{
				SpawnTrajectory(_abilityUsageData);
				return;
			}
			else if (_abilityUsageData.TargetingData.bIsProjectile)
			{

				SpawnProjectile(_abilityUsageData);
				return;
			}
			SpawnAbilityArea(_abilityUsageData);
		}

		public void InterruptRecovery()
		{
			// The state machine is forced out of recovery before the animator trigger fires, so
			// both agree.
			m_abilityStateMachine.ForceFinishRecovery();
			m_entityAnimation.SetTrigger(EntityAnimatorParameters.s_iInterruptRecoveryAnimParam);
		}

		public enum FinishUsingAbilityMode { None, FinishedAbility, InterruptedManually, InterruptedIncapacitated, InterruptedEntityDestroyed, InterruptedEntityDefeated, InterruptedOutOfResource, InterruptedTargetLoss, InterruptedDamageTaken, InterruptedBySpecialEffect }
		public void IInterruptAbility(FinishUsingAbilityMode _eFinishMode)
		{
			// Once the entity is defeated, every mode other than InterruptedEntityDefeated is
			// ignored, including destroyed and manual.
			if (m_entity.bDefeated && _eFinishMode != FinishUsingAbilityMode.InterruptedEntityDefeated)
			{
				return;
			}
			if (bUsingAbility && bPreventInterruption(_eFinishMode))
			{
				return;
			}
			// Controller rumble fires for every mode except manual, destroyed and finished,
			// including None.
			switch (_eFinishMode)
			{
				case FinishUsingAbilityMode.InterruptedManually:
				case FinishUsingAbilityMode.InterruptedEntityDestroyed:
				case FinishUsingAbilityMode.FinishedAbility:
					break;
				default:
					{
						ControllerRumble.Instance.StartControllerRumble(Entity.iPlayerId, MonoBehaviourSingleton<RewiredControllerManager>.Instance.RumbleConstants.OnAbilityInterruptedRumble, -1f);
					}
					break;
			}
			// stop any further casting
			bInCastSequence = false;
			// The cast flag is always cleared, but a recovering ability is finished only for
			// defeat or destruction. For example, damage taken during recovery stops further
			// casting and lets the recovery play out.
			if (bUsingAbility && (!m_abilityStateMachine.bRecovering // don't interrupt if we start recovery on an ability.
				|| (_eFinishMode == FinishUsingAbilityMode.InterruptedEntityDefeated || _eFinishMode == FinishUsingAbilityMode.InterruptedEntityDestroyed)))
			{
				if (AbilityDataInUse.IAbilityGetter.bIsConsumable)
				{
					m_entity.SubComponent<EntityVisualComponent>().Visuals?.DespawnConsumableVisual();
				}
				// Finishes with a delay of 0.
				m_abilityStateMachine.FinishUsingAbility(_eFinishMode, 0f);
			}
		}

		private bool bPreventInterruption(FinishUsingAbilityMode _eFinishMode)
		{
			// Only abilities flagged as non-interruptible resist. Even then, manual, defeat,
			// destruction, finished and None still get through.
			if (!AbilityDataInUse.Ability.bNotInterruptable)
			{
				return false;
			}
			switch (_eFinishMode)
			{
				case FinishUsingAbilityMode.InterruptedIncapacitated:
				case FinishUsingAbilityMode.InterruptedOutOfResource:
				case FinishUsingAbilityMode.InterruptedTargetLoss:
				case FinishUsingAbilityMode.InterruptedDamageTaken:
				case FinishUsingAbilityMode.InterruptedBySpecialEffect:
					return true;
			}
			return false;
		}
		/// <summary>
		/// The state machine's current usage data, which is distinct from
		/// m_selectedAbilityUsageData below. tGetAbilityTarget() and bTryDrainResource-free checks
		/// read the selected one.
		/// </summary>
		public AbilityUsageData AbilityDataInUse => m_abilityStateMachine.AbilityUsageData;
		[DebugWatch]
		private AbilityUsageData m_selectedAbilityUsageData = new AbilityUsageData();
		#endregion

		public void IOnAbilityFinished(AbilityUsageData _abilityUsageData, FinishUsingAbilityMode _eFinishAbilityMode)
		{
			// A manual interrupt that should not trigger recovery clears the recovery flag in the
			// animator.
			if (_eFinishAbilityMode == FinishUsingAbilityMode.InterruptedManually && !m_abilityStateMachine.bShouldManualInterruptInvokeRecovery())
			{
				m_entityAnimation.SetBool(EntityAnimatorParameters.s_iAbilityRecoveryAnimParam, false);
			}
			if (_abilityUsageData.m_bEnteredAnyActivationState)
			{
				s_abilityFinishedStatTrackingEvent?.Invoke(
					_abilityUsageData.Ability,
					m_entity
				);
				_abilityUsageData.m_bEnteredAnyActivationState = false;
			}
			OnFinishedAbility?.Invoke(_abilityUsageData, _eFinishAbilityMode);
			// Rewinds the selection to index 0 unless the ability finished normally with its chain
			// still going. For example, step 1 of a three-step chain completing normally keeps the
			// selection so step 2 follows.
			if (_eFinishAbilityMode != FinishUsingAbilityMode.FinishedAbility || bActiveCastChainFinished)
			{
				SetSelectedAbility(0);
			}
		}
		public void IIncrementAbilityChainIndex(AbilityUsageData _abilityUsageData)
		{
			// Every chain index change restarts the casting timer.
			ResetCastingTimer();
			_abilityUsageData.IncrementChainIndex(m_entityArtifacts);
		}
		public void IResetChainIndex(AbilityUsageData _abilityUsageData)
		{
			ResetCastingTimer();
			_abilityUsageData.ResetChainIndex(m_entityArtifacts);
		}
		#region State Machine Callbacks
		private void OnCooldownFinished()
		{
			// Restarts only a sequence still marked active and not already running, such as a held
			// cast or a start refused by the cooldown.
			if (bInCastSequence && !m_abilityStateMachine.bUsingAbility)
			{
				bStartCastSequence();
			}
		}
		private void BeforeCastSequenceFinishedCallback(FinishUsingAbilityMode _eFinishAbilityMode, AbilityUsageData _abilityUsageData)
		{
			// For incapacitation or manual interrupts, the sequence ends only when the ability
			// isn't hold-to-cast and the selection is unchanged. Otherwise the flag stays on and
			// OnCooldownFinished can start the newly selected ability.
			if(_eFinishAbilityMode == FinishUsingAbilityMode.InterruptedIncapacitated || _eFinishAbilityMode == FinishUsingAbilityMode.InterruptedManually) 
			{
				// continue casting if we have switched away from the held ability.
				if (!_abilityUsageData.ActivationData.m_bHoldToCast && m_selectedAbilityGetter == m_currentCastSequenceAbilityGetter)
				{
					bInCastSequence = false;
				}
			}
			// Player entities drop any consumable visual at the end of every sequence, whatever
			// the finish mode.
			if (m_entity.bIsPlayerEntity)
			{
				m_entity.SubComponent<EntityVisualComponent>().Visuals?.DespawnConsumableVisual();
			}
			OnBeforeCastSequenceFinished?.Invoke(_eFinishAbilityMode, _abilityUsageData);
		}
		private void CastSequenceFinishedCallback()
		{
			// Resets the timer and the ability animator parameters. The chain index parameter
			// keeps its last value.
			ResetCastingTimer();

			#region Animator
			m_entityAnimation.SetInteger(EntityAnimatorParameters.s_iPowerChargeLevelAnimParam, 0);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iChargeAnimParam, false);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iContinuousAbilityAnimParam, false);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iAbilityRecoveryAnimParam, false);
			m_entityAnimation.SetBool(EntityAnimatorParameters.s_iInstantActivationAnimParam, false);
			bFinishedAimingOrPowerCharging = false;
			#endregion
		}
		#endregion

		#region Ability Use
		private bool bCanUseAbility()
		{
			// Besides the entity state and selection, the ability needs no cooldown, no running
			// ability and the getter not in spell recovery.
			if (m_entity.bDestroyed || m_selectedAbility == null)
			{
				return false;
			}
			return !m_abilityStateMachine.bOnCooldown && !m_abilityStateMachine.bUsingAbility && !m_abilityStateMachine.bIsSpellInRecovery(m_selectedAbilityGetter);
		}
		public bool bFinishedCharging => m_abilityStateMachine.ChargeAbilityState.bFinishedCharging;
		public bool bHasAnyPowerlevel => m_abilityStateMachine.AbilityUsageData.eCurrentPowerLevel != AbilityUsageData.AbilityPowerlevel.None;
		/// <summary>
		/// Null-safe when the state machine has no usage data yet, unlike bHasAnyPowerlevel.
		/// </summary>
		public bool bActiveCastChainFinished => m_abilityStateMachine.AbilityUsageData != null && m_abilityStateMachine.AbilityUsageData.bActiveCastChainFinished;
		public bool bRecovering => m_abilityStateMachine.bRecovering;
		public AbilityStateType eCurrentAbilityStateType => m_abilityStateMachine.CurrentState.eStateType;
		#endregion
		#region Event Callbacks
		private void OnArtifactsChanged(PlayerArtifactsChangedEvent _event)
		{
			m_abilityStateMachine.OnEntityArtifactsChanged(_event, m_entityArtifacts);
		}
		#endregion
		/// <summary>
		/// Always resolves for the selected usage data, not for the data currently running in the
		/// state machine.
		/// </summary>
		public Transform tGetAbilityTarget()
		{
			return tGetAbilityTarget(m_selectedAbilityUsageData);
		}
		private Transform tGetAbilityTarget(AbilityUsageData _abilityUsageData)
		{
			Transform targetTransform;
			switch (_abilityUsageData.TargetingData.m_eTargetingType)
			{
				case AbilityBase.TargetingType.Self:
					targetTransform = tGetSelfAbilityTarget(_abilityUsageData);
					break;
				case AbilityBase.TargetingType.Target:
					// With area-on-center, this is the snap target's visual center when one exists
					// and the cursor otherwise. Without it, the cursor.
					targetTransform = _abilityUsageData.TargetingData.m_bAreaOnTargetCenter ? m_entity.EntityCursor.CurrentSnapTargetEntity != null ? m_entity.EntityCursor.CurrentSnapTargetEntity.tVisualCenterAnchor : m_entity.EntityCursor.transform : m_entity.EntityCursor.transform;
					break;
				// Room and Scripted share tRoomTarget, placed through ISetRoomTargetPosition or by
				// airborne self-targeting.
				case AbilityBase.TargetingType.Room:
					targetTransform = tRoomTarget;
					break;
				case AbilityBase.TargetingType.Scripted:
					targetTransform = tRoomTarget;
					break;
				default:
					targetTransform = m_entity.EntityCursor.transform;
					break;
			}
			return targetTransform;
		}

		private Transform tGetSelfAbilityTarget(AbilityUsageData _abilityUsageData)
		{
			// An airborne entity that ignores its height offset moves the shared room target to a
			// freshly raycast floor point. This also changes where Room-targeted abilities land.
			if (m_entity.bIsAirborne && _abilityUsageData.TargetingData.m_bIgnoreAirbornePosOffset)
			{
				EntityCollisionHandler collisionHandler = m_entity.SubComponent<EntityCollisionHandler>();
				collisionHandler.RequestUpdateOfFloorHitInfo();
				tRoomTarget.position = collisionHandler.FloorHitData.m_v3RaycastHitPosition;
				return tRoomTarget;
			}

			if (!_abilityUsageData.TargetingData.m_bAreaOnTargetCenter)
			{
				return m_entity.transform;
			}
			return m_entity.tVisualCenterAnchor;
		}

		#region Projectile
		/// <summary>
		/// Both owner queries return this entity.
		/// </summary>
		public Entity GetOriginalOwner()
		{
			return m_entity;
		}

		public Entity GetOwnerEntity()
		{
			return m_entity;
		}

		public Entity GetTargetEntity()
		{
			return m_entity.EntityCursor?.CurrentSnapTargetEntity;
		}
		public Vector3 IGetRoomTargetPosition()
		{
			return tRoomTarget.position;
		}

		public void ISetRoomTargetPosition(Vector3 _v3TargetPosition)
		{
			tRoomTarget.position = _v3TargetPosition;
		}
		private void SpawnTrajectory(AbilityUsageData _abilityUsageData)
		{
			TrajectoryObject trajectoryObject = MonoBehaviourSingleton<TrajectoryObjectManager>.Instance.SpawnTrajectory(new TrajectorySpawnData(this, m_entity.tUseAbilityVfxAnchor, _abilityUsageData,
				m_abilityConstants.AbilityAreaPrefab, m_entity.SubComponent<EntityCollisionHandler>().transform, m_entityArtifacts), OnTrajectoryOwnerChanged);
			// The trajectory is tied to this entity's destruction until OnTrajectoryOwnerChanged
			// releases it.
			m_entity.AddDestroyDependency(trajectoryObject);
		}
		internal void OnTrajectoryOwnerChanged(TrajectoryObject _trajectoryObject)
		{
			// Unsubscribes itself, so each owner change releases the dependency once.
			_trajectoryObject.OnTrajectoryOwnerChanged -= OnTrajectoryOwnerChanged;
			m_entity.RemoveDestroyDependency(_trajectoryObject);
		}

		private void SpawnProjectile(AbilityUsageData _abilityUsageData)
		{
			List<Projectile> aProjectile = Projectile.SpawnProjectile(this, _abilityUsageData, m_entity.tUseAbilityVfxAnchor, OnProjectileOwnerChanged,
				 m_entity.SubComponent<EntityCollisionHandler>().transform, m_entityArtifacts);
			for (int iProjectile = 0; iProjectile < aProjectile.Count; iProjectile++)
			{
				// Null entries in the spawned list are skipped.
				if (aProjectile[iProjectile] != null)
				{
					m_entity.AddDestroyDependency(aProjectile[iProjectile]);
				}
			}
		}
		public void OnProjectileOwnerChanged(Projectile _projectile)
		{
			_projectile.OnProjectileOwnerChanged -= OnProjectileOwnerChanged;
			m_entity.RemoveDestroyDependency(_projectile);
		}
		/// <summary>
		/// Returns null when there is no target transform and writes a fallback direction instead.
		/// For example, a player with no snap target gets cursor minus VFX anchor with y set to 0,
		/// while an AI gets its flattened forward.
		/// </summary>
		public Transform tGetProjectileTarget(AbilityUsageData _abilityUsageData, ref Vector3 r_v3NoTargetDirection)
		{
			switch (_abilityUsageData.TargetingData.m_eTargetingType)
			{
				case AbilityBase.TargetingType.Self:
				case AbilityBase.TargetingType.Aimed:
					{
						r_v3NoTargetDirection = m_entity.transform.forward;
						return null;
					}
				case AbilityBase.TargetingType.Target:
					if (m_entity.EntityCursor.CurrentSnapTargetEntity == null)
					{
						if (m_entity.bIsPlayerEntityOrControlledByPlayer)
						{
							r_v3NoTargetDirection = m_entity.EntityCursor.transform.position - m_entity.tUseAbilityVfxAnchor.position;
							r_v3NoTargetDirection.y = 0;
						}
						else
						{
							r_v3NoTargetDirection = m_entity.transform.forward;
							r_v3NoTargetDirection.y = 0;
						}
					}
					// When a snap target exists, the fallback direction is left as passed in.
					return m_entity.EntityCursor.CurrentSnapTargetEntity?.tVisualCenterAnchor;
				case AbilityBase.TargetingType.Room:
				case AbilityBase.TargetingType.Scripted:
					return tRoomTarget;
				default:
					return m_entity.EntityCursor.transform;
			}
		}
		public Transform tGetProjectileReflectTarget()
		{
			return m_entity.tVisualCenterAnchor;
		}
		#endregion
		#region Area
		private void SpawnAbilityArea(AbilityUsageData _abilityUsageData)
		{
			// Position comes from the target of the selected usage data, and rotation comes from
			// GetAbilityAreaRotation.
			Transform tTarget = tGetAbilityTarget();
			AbilityAreaObject abilityAreaObject = UnityObjectPooler.Spawn(m_abilityConstants.AbilityAreaPrefab, tTarget.position, GetAbilityAreaRotation(_abilityUsageData, tTarget));
			abilityAreaObject.SetDataAndActivate(this, _abilityUsageData, m_entityArtifacts);
			// The usage data keeps a reference to the spawned area object.
			_abilityUsageData.SetAbilityAreaObject(abilityAreaObject);
		}
		private Quaternion GetAbilityAreaRotation(AbilityUsageData _abilityUsageData, Transform _tAbilityTarget)
		{
			// Self-targeted areas copy the entity's rotation.
			if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Self)
			{
				return m_entity.transform.rotation;
			}
			Vector3 v3AreaTarget = _tAbilityTarget.position - m_entity.tAbilityTargetAnchor.position;
			v3AreaTarget.y = 0;
			// A target straight above or below the anchor flattens to zero, which LookRotation
			// can't use, so the anchor's forward is used instead.
			if (v3AreaTarget == Vector3.zero)
			{
				v3AreaTarget = m_entity.tAbilityTargetAnchor.forward;
			}
			return Quaternion.LookRotation(v3AreaTarget, Vector3.up);
		}
		#endregion
		#region Resources
		public bool bTryDrainResource(int _iDrainAmount)
		{
			// Infinite mana succeeds before any resource check or forwarding.
			if (m_bHasInfiniteMana) return true;
			if (bHasEnoughResourceForAbility(_iDrainAmount))
			{
				// A cost of 0 or less succeeds without modifying anything. With no resource
				// component, the drain silently does nothing.
				if (_iDrainAmount > 0)
				{
					if (bIsOverridePossessedByPlayer)
					{
						// While possessed by a player, the cost is charged to the original player
						// entity, which can refuse it.
						return m_entity.PlayerEntityController.OriginalPossessedEntity.SubComponent<EntityAbilityHandler>().bTryDrainResource(_iDrainAmount);
					}
					else
					{
						m_abilityResource?.ModifyResource(-_iDrainAmount, true);
					}
				}
				return true;
			}
			return false;
		}
		public bool bHasEnoughResourceForAbility(int _iResourceCost)
		{
			if (bIsOverridePossessedByPlayer)
			{
				return m_entity.PlayerEntityController.OriginalPossessedEntity.SubComponent<EntityAbilityHandler>().bHasEnoughResourceForAbility(_iResourceCost);
			}
			// Without a resource component there is always enough. Otherwise the cost must be 0 or
			// covered by mana. For example, a cost of 3 with 2 mana fails.
			return m_abilityResource == null ? true : _iResourceCost == 0 || m_abilityResource.iCurrentMana >= _iResourceCost;
		}
		/// <summary>
		/// True for a non-player entity whose controller has an original possessed entity.
		/// </summary>
		private bool bIsOverridePossessedByPlayer => !m_entity.bIsPlayerEntity && m_entity.PlayerEntityController != null && m_entity.PlayerEntityController.OriginalPossessedEntity != null;
		#endregion
		#region Input Receivers
		public void IAddInputBlocker(UnityEngine.Object _blocker)
		{
			// Any blocker added while an ability runs interrupts it as incapacitation. Removing a
			// blocker or resetting inputs does nothing.
			if (bUsingAbility)
			{
				IInterruptAbility(FinishUsingAbilityMode.InterruptedIncapacitated);
			}
		}
		public void IRemoveInputBlocker(UnityEngine.Object _blocker) { }

		public void IResetInputs() { }
		#endregion
	}
}
