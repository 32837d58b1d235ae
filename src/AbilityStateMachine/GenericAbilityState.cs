/*
 * Runs an ability's cast sequence as a state machine. A generic machine owns one reused instance
 * each of the idle, charge, single-activation, continuous and recovery states, and an abstract
 * state base gives those states shared helpers for effects, stationary-casting movement locks,
 * rumble and range checks. bStartNewCastChain scales timings by potency, checks eCanStartAbility,
 * caches a copy of the usage data and enters the first ability state. FinishUsingAbility then
 * routes through recovery or straight to OnRecoveryFinished, which either starts the next chained
 * ability or returns to idle through FinishCastSequence. Each transition goes through EnterState,
 * and Update advances the cooldown timer and ticks the current state.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using UnityEngine;

namespace ELLEDEX.AbilityStateMachine
{
	/// <summary>
	/// Base of every ability state. It holds the handler and machine the state reports to, and
	/// tracks what this instance added on enter so that exit removes exactly that.
	/// </summary>
	public abstract class GenericAbilityStateBase<TAbilityHandler>
		where TAbilityHandler : class, IAbilityHandler
	{
		protected TAbilityHandler				m_abilityHandler;
		protected GenericAbilityStateMachine<TAbilityHandler>
												m_abilityStateMachine;
		/// <summary>
		/// True while this instance holds the Stationary modifier. The add and remove helpers and
		/// OnPlayerTargetingDataChanged keep it in sync, so the modifier is never added twice or
		/// removed when not held.
		/// </summary>
		private bool							m_bAddedStationaryMovementModifier = false;
		/// <summary>
		/// True between subscribing in TryAddStationaryMovementModifierOnStateEnter and
		/// unsubscribing on exit, so RemoveListener runs once per subscription.
		/// </summary>
		private bool							m_bAddedTargetingDataChangedEventListener = false;

		/// <summary>
		/// Static, so it is shared by every state of every machine. bGetStationaryCastingSetting
		/// uses it when the owner's player reports joystick input.
		/// </summary>
		public static bool s_bStationaryCasting = true; //for code access
		/// <summary>
		/// Static and shared like s_bStationaryCasting; bGetStationaryCastingSetting uses it when
		/// the owner's player does not report joystick input.
		/// </summary>
		public static bool s_bStationaryCastingMK = false; //for code access

		public abstract AbilityStateType		eStateType							{ get; }

		/// <summary>
		/// EnterState calls this with the machine's cached usage data and the offset it was given:
		/// 0 for idle and fresh chains, the caller's offset when chaining or entering recovery.
		/// </summary>
		public abstract void OnEnterState(EntityAbilities.AbilityUsageData _abilityUsageData, float _fStartTimeOffset);
		public abstract void OnUpdateState(EntityAbilities.AbilityUsageData _abilityUsageData, float _fDeltaTime);
		/// <summary>
		/// The mode is None on ordinary transitions, and the finish reason when the state is left
		/// by FinishUsingAbility, OnRecoveryFinished or FinishCastSequence.
		/// </summary>
		public abstract void OnExitState(EntityAbilities.AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode);

		#region Logic
		#region General Helper Methods
		protected GenericAbilityStateBase(TAbilityHandler _IAbilityHandler, GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine)
		{
			m_abilityHandler	= _IAbilityHandler;
			m_abilityStateMachine = _abilityStateMachine;
		}

		/// <summary>
		/// Virtual hook for the use-ability effect. By default it forwards to the shared static
		/// spawner, so subclasses can swap the effect without touching the spawning code.
		/// </summary>
		protected virtual AutoRecycleParticleSystem SpawnUseAbilityParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
		{
			return SpawnParticleSystem(_prefab, _tTarget, _bParented);
		}

		/// <summary>
		/// Copies position only, not rotation. It is a no-op when the transform to move is null,
		/// but _tReference must be non-null.
		/// </summary>
		protected virtual void UpdatePositionOfTransform(Transform _tUpdateTransform, Transform _tReference)
		{
			if (_tUpdateTransform != null)
			{
				_tUpdateTransform.position = _tReference.position;
			}
		}

		protected static AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
		{
			return GameplayVFXHelper.SpawnParticleSystem(_prefab, _tTarget, _bParented);
		}

		/// <summary>
		/// The particle reference is passed by ref so the helper can change the caller's variable.
		/// </summary>
		protected static void RecycleParticleSystem(AutoRecycleParticleSystem _prefab, ref AutoRecycleParticleSystem r_particleSystem, bool _bUnparent = false)
		{
			GameplayVFXHelper.RecycleParticleSystem(ref r_particleSystem, _bUnparent);
		}

		protected static void RecycleParticleSystem(AutoRecycleParticleSystem _prefab, ref AutoRecycleParticleSystem r_particleSystem, bool _bClear, bool _bUnparent = false)
		{
			GameplayVFXHelper.RecycleParticleSystem(ref r_particleSystem, _bClear, _bUnparent);
		}
		#endregion

		#region Stationary Casting
		/// <summary>
		/// Locks movement only when the setting for the owner's input device is on and the ability
		/// does not opt out. For player-controlled entities it also subscribes to targeting
		/// changes, so the lock follows manual hard lock while the state is active. Entities
		/// without a PlayerEntityController get neither the lock nor the listener.
		/// </summary>
		protected void TryAddStationaryMovementModifierOnStateEnter(EntityAbilities.AbilityUsageData _abilityUsageData, EntityCharacterController _entityCharacterController)
		{
			if (!bGetStationaryCastingSetting() || _abilityUsageData.Ability.MovementData.bIgnoreStationaryCastingSetting)
			{
				return;
			}

			if (_entityCharacterController.Entity.PlayerEntityController != null)
			{
				// The listener is added even when hard lock is currently on, so turning hard lock
				// off later can still add the lock.
				UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerTargetingDataChangedEvent>(OnPlayerTargetingDataChanged);
				m_bAddedTargetingDataChangedEventListener = true;

				if (_entityCharacterController.Entity.PlayerEntityController.CursorController.bManualHardLock == false &&
					m_bAddedStationaryMovementModifier == false)
				{
					AddStationaryMovementModifier(_entityCharacterController);
				}
			}
		}

		/// <summary>
		/// Owners with a negative iPlayerId always get false. Example: player 0 on joystick gets
		/// s_bStationaryCasting (true by default); the same player without joystick input gets
		/// s_bStationaryCastingMK (false by default).
		/// </summary>
		private bool bGetStationaryCastingSetting()
		{
			if (m_abilityHandler.GetOriginalOwner().iPlayerId >= 0)
			{
				if (RewiredControllerManager.Instance.bJoystickInput(m_abilityHandler.GetOriginalOwner().iPlayerId) == true)
				{
					return s_bStationaryCasting;
				}
				else
				{
					return s_bStationaryCastingMK;
				}
			}

			return false;
		}

		/// <summary>
		/// Each part is undone only if it was added, so this can be called on every exit. If it is
		/// skipped, the listener stays subscribed and keeps changing the owner's modifiers after
		/// the state has ended.
		/// </summary>
		protected void TryRemoveStationaryMovementModifierOnStaterExit(EntityCharacterController _entityCharacterController)
		{
			if (m_bAddedTargetingDataChangedEventListener == true)
			{
				UnityEventManager<PlayerEntityEvent>.Instance.RemoveListener<PlayerTargetingDataChangedEvent>(OnPlayerTargetingDataChanged);
				m_bAddedTargetingDataChangedEventListener = false;
			}

			if (m_bAddedStationaryMovementModifier == true)
			{
				RemoveStationaryMovementModifier(_entityCharacterController);
			}
		}

		private void AddStationaryMovementModifier(EntityCharacterController _entityCharacterController)
		{
			_entityCharacterController.AddMovementModifier(EntityCharacterController.MovementModifier.Stationary);
			m_bAddedStationaryMovementModifier = true;
		}

		private void RemoveStationaryMovementModifier(EntityCharacterController _entityCharacterController)
		{
			_entityCharacterController.RemoveMovementModifier(EntityCharacterController.MovementModifier.Stationary);
			m_bAddedStationaryMovementModifier = false;
		}

		/// <summary>
		/// Events from other players are ignored. The id compared here comes from GetOwnerEntity,
		/// while the setting check uses GetOriginalOwner.
		/// </summary>
		private void OnPlayerTargetingDataChanged(PlayerTargetingDataChangedEvent _event)
		{
			if (_event.m_iRePlayer != m_abilityHandler.GetOwnerEntity().iPlayerId)
			{
				return;
			}

			// Turning hard lock on drops the lock, and turning it off restores it. The flag
			// prevents duplicates in both directions.
			if (_event.m_targetingData.bManualHardLock == true)
			{
				if (m_bAddedStationaryMovementModifier == true)
				{
					m_abilityHandler.GetOwnerEntity().SubComponent<EntityCharacterController>()
						.RemoveMovementModifier(EntityCharacterController.MovementModifier.Stationary);
					m_bAddedStationaryMovementModifier = false;
				}
			}
			else
			{
				if (m_bAddedStationaryMovementModifier == false)
				{
					m_abilityHandler.GetOwnerEntity().SubComponent<EntityCharacterController>()
						.AddMovementModifier(EntityCharacterController.MovementModifier.Stationary);
					m_bAddedStationaryMovementModifier = true;
				}
			}
		}
		#endregion

		#region Rumble
		/// <summary>
		/// The default throws, so any state that asks for rumble data must override this.
		/// </summary>
		protected virtual RumbleData GetRumbleData(EntityAbilities.AbilityUsageData _abilityUsageData)
		{
			throw new System.NotImplementedException("GetRumbleData was not properly overwritten!");
		}
		#endregion

		#region Logic
		/// <param name="_bInterruptOutOfRange"> If false, this method only returns whether the target is in range or not, otherwise it interrupts the ability. </param>
		protected bool bIsTargetInRange(EntityAbilities.AbilityUsageData _abilityUsageData, bool _bInterruptOutOfRange)
		{
			// The target counts as in range when there is no max range, no owner, or no target, so
			// only a known target beyond the range fails.
			if (!_abilityUsageData.TargetingData.m_bHasMaxRange)
			{
				return true;
			}
			if (_abilityUsageData.OwnerEntity == null)
			{
				return true;
			}

			Entity targetEntity = _abilityUsageData.OwnerEntity.SubComponent<EntityAbilityHandler>().GetTargetEntity();
			if (targetEntity == null)
			{
				return true;
			}

			// Heights are zeroed so range is measured on the XZ plane. Example: a target 3 and 4
			// units away horizontally and 10 units higher gives 25, which passes with max range 5.
			Vector3 v3TargetPosXz = targetEntity.tVisualCenterAnchor.transform.position;
			v3TargetPosXz.y = 0.0f;

			Vector3 v3StasterPosXz = _abilityUsageData.OwnerEntity.tVisualCenterAnchor.transform.position;
			v3StasterPosXz.y = 0.0f;

			// Squared lengths are compared to avoid a square root. A distance exactly equal to the
			// range counts as in range.
			bool bTargetStillInRange = (v3TargetPosXz - v3StasterPosXz).sqrMagnitude <= (_abilityUsageData.TargetingData.m_fMaxRange * _abilityUsageData.TargetingData.m_fMaxRange);
			if (!bTargetStillInRange && _bInterruptOutOfRange)
			{
				// The interrupt goes through the handler as InterruptedTargetLoss, and the method
				// still returns false to the caller.
				m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
			}

			return bTargetStillInRange;
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Drives one ability handler's cast sequences. It owns the states built in SetupStates, its
	/// own copy of the usage data, and the callbacks supplied by its creator. The constructor
	/// enters idle immediately.
	/// </summary>
	public class GenericAbilityStateMachine<TAbilityHandler> : System.IDisposable
		where TAbilityHandler : class, IAbilityHandler
	{
		public delegate void				StateChangedEvent(AbilityStateType _eNewState);
		public delegate void				StartedCastChainEvent(EntityAbilities.AbilityUsageData _abilityUsageData);
		public delegate void				StartedAbilityEvent(EntityAbilities.AbilityUsageData _abilityUsageData);
		public delegate void				FinishedAbilityEvent(EntityAbilities.AbilityUsageData _abilityUsageData,
										EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode);
		public delegate void				BeforeCastSequenceFinishedEvent(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode,
										EntityAbilities.AbilityUsageData _abilityUsageData);
		public delegate void				CastSequenceFinishedEvent();

		protected AbilityConstants			m_abilityConstants;
		protected TAbilityHandler			m_abilityHandler;
		protected Transform					m_tOwnerTransform;

		protected GenericAbilityStateBase<TAbilityHandler>
											m_currentState;
		protected States.IdleAbilityState<TAbilityHandler>
											m_idleAbilityState;
		protected States.ChargeAbilityState<TAbilityHandler>
											m_chargeAbilityState;
		protected States.SingleActivationAbilityState<TAbilityHandler>
											m_singleActivationAbilityState;
		protected States.ContinuousAbilityState<TAbilityHandler>
											m_continuousAbilityState;
		protected States.RecoveryAbilityState<TAbilityHandler>
											m_recoveryState;

		/// <summary>
		/// FinishCastSequence invokes this before clearing the cached data, so receivers still see
		/// the finished sequence's usage data.
		/// </summary>
		protected BeforeCastSequenceFinishedEvent
											m_beforeCastSequenceFinishedCallback;
		/// <summary>
		/// Invoked after the cached data has been cleared.
		/// </summary>
		protected CastSequenceFinishedEvent m_castSequenceFinishedCallback;
		/// <summary>
		/// The machine's own copy, which holds a dependency on this machine. It is null before the
		/// first chain and after FinishCastSequence.
		/// </summary>
		protected EntityAbilities.AbilityUsageData
										m_abilityUsageData;
		/// <summary>
		/// Update invokes this whenever bOnCooldown changes during a call.
		/// </summary>
		protected System.Action				m_cooldownFinishedCallback;

		/// <summary>
		/// Seconds since the last StartAbility. It starts at Time.time, so a new machine is
		/// normally off cooldown: at Time.time 12 with cooldown 2, 12 &lt; 2 is false.
		/// </summary>
		protected float						m_fTimeSinceLastAbilityStart = 0.0f;
		/// <summary>
		/// When false, TryGenerateRandomPointInRoom returns the owner's position. A successful
		/// generation clears it, so each new random point needs SetGenerateRoom(true) first.
		/// </summary>
		protected bool						m_bGenerateRoomPoint = true;
		protected static int				s_iMaxRoomTargetNodeSearchIterations = 20;

		public event StartedCastChainEvent	OnStartedCastSequence;
		public event StartedAbilityEvent	OnStartedAbility;
		public event StateChangedEvent		OnStateChanged;

		public AbilityConstants				AbilityConstants					{ get { return m_abilityConstants; } }
		public EntityAbilities.AbilityUsageData AbilityUsageData				{ get { return m_abilityUsageData; } }

		public GenericAbilityStateBase<TAbilityHandler> CurrentState			{ get { return m_currentState; } }
		public States.IdleAbilityState<TAbilityHandler> IdleAbilityState		{ get { return m_idleAbilityState; } }
		public States.ChargeAbilityState<TAbilityHandler> ChargeAbilityState	{ get { return m_chargeAbilityState; } }
		public States.SingleActivationAbilityState<TAbilityHandler> SingleActivationAbilityState { get { return m_singleActivationAbilityState; } }
		public States.ContinuousAbilityState<TAbilityHandler> ContinuousAbilityState { get { return m_continuousAbilityState; } }
		public States.RecoveryAbilityState<TAbilityHandler> RecoveryState		{ get { return m_recoveryState; } }

		/// <summary>
		/// Set in StartAbility and cleared in FinishCastSequence, so it stays true through recovery
		/// and between chained abilities.
		/// </summary>
		public bool							bUsingAbility						{ get; protected set; } = false;
		public bool							bChargingAbility					{ get { return m_currentState == m_chargeAbilityState; } }
		/// <summary>
		/// False only while no state is entered, as right after EnterState(null) during chain
		/// continuation.
		/// </summary>
		public bool							bIsRunning							{ get { return m_currentState != null; } }
		/// <summary>
		/// Example: with a cooldown of 1.5 and 0.4 seconds since the start, it reports on cooldown.
		/// </summary>
		public bool							bOnCooldown							{ get { return m_fTimeSinceLastAbilityStart < m_abilityConstants.fAbilityCooldown; } }
		public bool							bRecovering							{ get { return m_currentState == m_recoveryState; } }

		#region Logic
		/// <summary>
		/// SetupStates must run before entering idle because idle is built there. An override of
		/// SetupStates runs before the derived constructor body, so it can only use fields set by
		/// initializers or by this constructor. Idle is entered with null usage data.
		/// </summary>
		public GenericAbilityStateMachine(TAbilityHandler _IAbilityHandler, Transform _tOwnerTransform,
											AbilityConstants _abilityConstants, BeforeCastSequenceFinishedEvent _beforeCastSequenceFinishedCallback,
											CastSequenceFinishedEvent _castSequenceFinishedCallback, System.Action _cooldownFinishedCallback)
		{
			m_abilityHandler = _IAbilityHandler;
			m_tOwnerTransform = _tOwnerTransform;
			m_abilityConstants = _abilityConstants;
			m_cooldownFinishedCallback = _cooldownFinishedCallback;

			m_beforeCastSequenceFinishedCallback = _beforeCastSequenceFinishedCallback;
			m_castSequenceFinishedCallback = _castSequenceFinishedCallback;

			m_fTimeSinceLastAbilityStart = Time.time;

			SetupStates();
			EnterState(m_idleAbilityState, 0.0f);
		}

		public virtual void Update(float _fDeltaTime)
		{
			// Sampled before adding delta so a crossing within this call is seen. Example:
			// cooldown 1.0, 0.95 elapsed, delta 0.1 gives true then false, so the callback fires.
			bool bPrevCooldown = bOnCooldown;
			m_fTimeSinceLastAbilityStart += _fDeltaTime;

			if (bIsRunning)
			{
				// The state may itself transition during this call, for example by finishing the
				// ability.
				m_currentState.OnUpdateState(m_abilityUsageData, _fDeltaTime);
			}

			if (bPrevCooldown != bOnCooldown)
			{
				m_cooldownFinishedCallback?.Invoke();
			}
		}

		/// <summary>
		/// Clears references and event subscribers. Update must not run afterward, because
		/// bOnCooldown reads m_abilityConstants.
		/// </summary>
		public virtual void Dispose()
		{
			m_abilityConstants = null;
			m_abilityHandler = null;

			m_beforeCastSequenceFinishedCallback = null;
			m_castSequenceFinishedCallback = null;
			OnStartedCastSequence = null;
			OnStartedAbility = null;
			OnStateChanged = null;
		}

		/// <summary>
		/// Prepares the static states. Check all the instantiations and adjust as needed.
		/// </summary>
		protected virtual void SetupStates()
		{
			// One instance per state is reused for every cast, so each state must reset its
			// per-cast fields in OnEnterState.
			m_continuousAbilityState = new States.ContinuousAbilityState<TAbilityHandler>(m_abilityHandler, this);
			m_chargeAbilityState = new States.ChargeAbilityState<TAbilityHandler>(m_abilityHandler, this);
			m_idleAbilityState = new States.IdleAbilityState<TAbilityHandler>(m_abilityHandler, this);
			m_singleActivationAbilityState = new States.SingleActivationAbilityState<TAbilityHandler>(m_abilityHandler, this);
			m_recoveryState = new States.RecoveryAbilityState<TAbilityHandler>(m_abilityHandler, this);
		}
		#endregion

		#region Cast Sequence
		/// <summary>
		/// This method should be called only once to enter either the charge state or the first activation state in a cast sequence.
		/// </summary>
		/// <param name="_abilityUsageData">Should get checked if it is valid and usable (enough mana, entity can act, etc)</param>
		/// <returns>True if successfully started ability</returns>
		public bool bStartNewCastChain(EntityAbilities.AbilityUsageData _abilityUsageData)
		{
			// Scaling happens on the caller's object before the check and the copy, so the cached
			// copy carries the scaled values. Each call multiplies again.
			CalculatePotencyAndDurations(_abilityUsageData);

			// Any reason other than None refuses without touching the state, the cached data or
			// events.
			EntityAbilityHandler.FinishUsingAbilityMode eCanStartAbility = this.eCanStartAbility(_abilityUsageData);
			if (eCanStartAbility != EntityAbilityHandler.FinishUsingAbilityMode.None)
			{
				return false;
			}

			// The copy is made before ResetRoomTargetPosition and the event, so listeners and the
			// first state see the cached copy rather than the caller's object.
			CacheAbilityUsageDataCopy(_abilityUsageData);
			ResetRoomTargetPosition(_abilityUsageData);

			// Fires once per chain, whereas OnStartedAbility fires for each ability, including
			// chained ones.
			OnStartedCastSequence?.Invoke(m_abilityUsageData);

			//Always start ability after check
			StartAbility(0.0f);
			return true;
		}

		private void CalculatePotencyAndDurations(EntityAbilities.AbilityUsageData _abilityUsageData)
		{
			Entity targetEntity = m_abilityHandler.GetTargetEntity();
			// Channeled abilities with a target use the target's entity tier; all others use tier
			// 0.
			_abilityUsageData.m_abilityPotency = _abilityUsageData.Ability.bTypeIsChanneled && targetEntity != null
				? GameConstants.GameConstants.Instance.AbilityConstants.GetAbilityPotency(_abilityUsageData.Ability.iAbilityTier, targetEntity.DataSheetInstance.iEntityTier)
				: GameConstants.GameConstants.Instance.AbilityConstants.GetAbilityPotency(_abilityUsageData.Ability.iAbilityTier, 0);

			// Example: charge time 2 with multiplier 0.5 and a charge modifier of 1.2 gives 1.2.
			_abilityUsageData.ActivationData.m_fChargeTime *= _abilityUsageData.fActivationMultiplier * _abilityUsageData.m_abilityPotency.fChargeTimeModifier;
			// The int cast truncates: a cost of 10 times 0.75 becomes 7.
			_abilityUsageData.ActivationData.m_iChannelingCost = (int)(_abilityUsageData.ActivationData.m_iChannelingCost * _abilityUsageData.m_abilityPotency.fChannelingCostModifier);
			// Non-channeled abilities get a channel time of 0 whatever the data held.
			_abilityUsageData.ActivationData.m_fChannelTime = _abilityUsageData.ActivationData.m_bIsChanneled
				? _abilityUsageData.ActivationData.m_fChannelTime * _abilityUsageData.m_abilityPotency.fChannelingTimeModifier
				: 0.0f;
			// Recovery time is scaled by the activation multiplier only, not by potency.
			_abilityUsageData.ActivationData.m_fRecoveryTime *= _abilityUsageData.fActivationMultiplier;
		}

		/// <summary>
		/// Override this method to implement any reasons to refuse activating the given ability
		/// </summary>
		/// <returns>None if the ability may start, otherwise the reason for refusing it</returns>
		protected virtual EntityAbilityHandler.FinishUsingAbilityMode eCanStartAbility(EntityAbilities.AbilityUsageData _abilityUsageData)
		{
			//By default returns that it is fine to start ability
			return EntityAbilityHandler.FinishUsingAbilityMode.None;
		}

		protected virtual void OnStartCastChain()
		{ }

		/// <summary>
		/// Starts the current ability of the cast sequence and enters its first state.
		/// </summary>
		protected virtual void StartAbility(float _fStartTimeOffset)
		{
			// The timer resets on every ability start, chained ones included, so cooldown counts
			// from the latest ability. OnStartedAbility fires before the first state is entered.
			bUsingAbility = true;
			m_fTimeSinceLastAbilityStart = 0.0f;
			OnStartedAbility?.Invoke(m_abilityUsageData);
			EnterState(GetFirstAbilityState(), _fStartTimeOffset);
		}

		/// <returns>State depending on usage data</returns>
		protected virtual GenericAbilityStateBase<TAbilityHandler> GetFirstAbilityState()
		{
			// The charged check comes first, so an ability that is both charged and continuous
			// starts in the charge state.
			if (m_abilityUsageData.ActivationData.bIsChargedAbility)
			{
				return ChargeAbilityState;
			}
			else if (m_abilityUsageData.ActivationData.bIsContinuousAbility)
			{
				return ContinuousAbilityState;
			}
			else
			{
				return SingleActivationAbilityState;
			}
		}

		public virtual void ActivateAbility()
		{
			// Activation is delegated to the handler with the cached data.
			m_abilityHandler.IActivateAbility(m_abilityUsageData);
		}

		public virtual void FinishUsingAbility(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, float _fTimeOffset = 0f)
		{
			// The handler is told first, then interrupt effects play for any mode other than
			// FinishedAbility.
			m_abilityHandler.IOnAbilityFinished(m_abilityUsageData, _eFinishAbilityMode);
			if (_eFinishAbilityMode != EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility)
			{
				PlayInterruptFx(_eFinishAbilityMode);
			}

			// A manual interrupt without recovery ends the sequence at once and never chains.
			if (_eFinishAbilityMode == EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually
				&& !bShouldManualInterruptInvokeRecovery())
			{
				FinishCastSequence(_eFinishAbilityMode);
			}
			else if (m_abilityUsageData.ActivationData.m_fRecoveryTime > 0.0f
				&& _eFinishAbilityMode != EntityAbilityHandler.FinishUsingAbilityMode.InterruptedEntityDefeated
				&& _eFinishAbilityMode != EntityAbilityHandler.FinishUsingAbilityMode.InterruptedEntityDestroyed)
			{
				m_recoveryState.m_eFinishUsingAbilityMode = _eFinishAbilityMode;
				EnterState(m_recoveryState, _fTimeOffset, _eFinishAbilityMode);
			}
			else
			{
				OnRecoveryFinished(_eFinishAbilityMode, _fTimeOffset);
			}
		}

		public bool bShouldManualInterruptInvokeRecovery()
		{
			// True when the global constants make interrupts invoke recovery, or when a continuous
			// ability is interrupted inside its continuous state.
			return GameConstants.GameConstants.Instance.AbilityConstants.bInternalInterruptsInvokeRecovery
				|| (m_abilityUsageData.ActivationData.bIsContinuousAbility && m_currentState == m_continuousAbilityState); //Recovery always gets invoked in case of a continuous ability
		}

		public void ForceFinishRecovery()
		{
			// Does nothing outside recovery. Otherwise it ends recovery with the recorded mode and
			// passes false, so the chain never continues.
			if (!bRecovering)
			{
				return;
			}

			OnRecoveryFinished(m_recoveryState.m_eFinishUsingAbilityMode, 0.0f, false);
		}

		/// <summary>
		/// Closes a cast sequence, either finishing it normally, the chain continuation was not wanted, or there was an interrupt.
		/// </summary>
		/// <param name="_bTryContinueCastSequence">
		/// Whether to try continuing the cast sequence with its next ability.
		/// </param>
		/// <param name="_eFinishAbilityMode">
		/// Can be FinishedAbility if it was a graceful ending of a cast sequence. Should always be any other InterruptedX
		/// if something went wrong. In case of cast sequence only this method will break the cast
		/// </param>
		public void OnRecoveryFinished(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, float _fTimeOffset, bool _bTryContinueCastSequence = true)
		{
			// The chain continues only when asked to and when the handler reports an active cast
			// sequence; otherwise the sequence simply finishes.
			if (_bTryContinueCastSequence && m_abilityHandler.bInCastSequence)
			{
				// Exits the old state with the finish mode and enters none, so the old state
				// leaves before its usage data is replaced.
				EnterState(null, _fTimeOffset, _eFinishAbilityMode);

				// Re-copying gives the next ability fresh data and releases the previous copy's
				// dependency.
				CacheAbilityUsageDataCopy(m_abilityUsageData);

				// A successful finish advances the chain index; any interrupt resets it.
				if (_eFinishAbilityMode == EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility)
				{
					m_abilityHandler.IIncrementAbilityChainIndex(m_abilityUsageData);
				}
				else
				{
					m_abilityHandler.IResetChainIndex(m_abilityUsageData);
				}

				// Timings are scaled again for the data now in use.
				CalculatePotencyAndDurations(m_abilityUsageData);

				// A null callback means continuation is allowed.
				bool bCanContinueCastSequence = m_abilityUsageData.m_canUseNextChainAbilityCallback == null
					|| m_abilityUsageData.m_canUseNextChainAbilityCallback.Invoke();

				EntityAbilityHandler.FinishUsingAbilityMode eCanStartAbility = this.eCanStartAbility(m_abilityUsageData);
				// On refusal the sequence ends with eCanStartAbility's value. This is None when
				// only the callback refused: callback false plus None finishes with None.
				if (eCanStartAbility != EntityAbilityHandler.FinishUsingAbilityMode.None || !bCanContinueCastSequence)
				{
					FinishCastSequence(eCanStartAbility);
				}
				else
				{
					// The same time offset is passed on to the next ability's first state.
					StartAbility(_fTimeOffset);
				}
			}
			else
			{
				FinishCastSequence(_eFinishAbilityMode);
			}
		}

		internal virtual void FinishCastSequence(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
		{
			// Order matters: the flag is cleared and idle entered, the current state exiting with
			// the mode, then the first callback runs while data is cached, then the data is
			// cleared, then the second callback runs.
			bUsingAbility = false;
			EnterState(m_idleAbilityState, 0.0f, _eFinishAbilityMode);

			m_beforeCastSequenceFinishedCallback?.Invoke(_eFinishAbilityMode, m_abilityUsageData);
			ClearAbilityUsageData();
			m_castSequenceFinishedCallback?.Invoke();
		}

		public virtual void EnterState(GenericAbilityStateBase<TAbilityHandler> _newState, float _fStateStartTimeOffset, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode = EntityAbilityHandler.FinishUsingAbilityMode.None)
		{
			// The old state exits with the mode before the field changes. A null new state means
			// exit-only, and no OnStateChanged is raised.
			if (m_currentState != null)
			{
				m_currentState.OnExitState(m_abilityUsageData, _eFinishAbilityMode);
			}

			m_currentState = _newState;
			if (m_currentState != null)
			{
				m_currentState.OnEnterState(m_abilityUsageData, _fStateStartTimeOffset);
				OnStateChanged?.Invoke(_newState.eStateType);
			}
		}
		#endregion

		#region Ability Usage Data
		/// <summary>
		/// Deep copies the input AUD and saves the copy in a local member variable. This also adds a dependency to the ability data so it does not get recycled as long as it is used
		/// </summary>
		/// <param name="_abilityUsageData">the input data to be copied and cached</param>
		protected virtual void CacheAbilityUsageDataCopy(EntityAbilities.AbilityUsageData _abilityUsageData)
		{
			// The copy is taken and depended on before clearing, so passing m_abilityUsageData
			// itself, as OnRecoveryFinished does, still works. Clearing first would null the
			// source.
			EntityAbilities.AbilityUsageData newCachedData = new EntityAbilities.AbilityUsageData(_abilityUsageData);
			newCachedData.AddDependency(this);
			ClearAbilityUsageData();
			m_abilityUsageData = newCachedData;
		}

		private void ClearAbilityUsageData()
		{
			// Releasing the dependency lets the data be recycled. Calling this when nothing is
			// cached does nothing.
			if (m_abilityUsageData != null)
			{
				m_abilityUsageData.RemoveDependency(this);
				m_abilityUsageData = null;
			}
		}
		#endregion

		#region FX
		internal Audio.AutoRecycleAudioSource PlayLoopSfx(Audio.AudioClipData _audioClipData, UnityEngine.Object _logContext, Audio.Audio3DSettings _audio3DSettings = null)
		{
			// The loop starts at the owner's pose and takes the owner transform as its parent
			// transform.
			return Audio.GameplaySFXHelper.Instance.PlayLoop(_audioClipData, m_tOwnerTransform.position, m_tOwnerTransform.rotation, m_tOwnerTransform, _audio3DSettings, _logContext);
		}

		/// <summary>
		/// Passed by ref so the caller's field is nulled after stopping; a null source does
		/// nothing.
		/// </summary>
		internal void TryStopLoopSfx(ref ELLEDEX.Audio.AutoRecycleAudioSource _audioSource)
		{
			if (_audioSource == null)
			{
				return;
			}

			_audioSource.StopPlaying();
			_audioSource = null;
		}

		internal void PlayOneShotSfx(Audio.AudioClipData _audioClipData, UnityEngine.Object _logContext, Audio.Audio3DSettings _audio3DSettings = null)
		{
			// Missing clip data or a missing clip returns without calling the helper.
			if (_audioClipData == null ||
				_audioClipData.m_audioClip == null)
			{
				return;
			}

			Audio.GameplaySFXHelper.Instance.PlayOneShot(_audioClipData, m_tOwnerTransform.position, m_tOwnerTransform.rotation, _audio3DSettings, _logContext);
		}

		/// <summary>
		/// Hook this up to the ability to create the sfx which should be played at interrupt.
		/// </summary>
		internal virtual void PlayInterruptFx(EntityAbilityHandler.FinishUsingAbilityMode _eInterruptMode)
		{
			// The clip is picked by the interrupt mode, and the audio constants object doubles as
			// the log context.
			PlayOneShotSfx(GameConstants.GameConstants.Instance.AbilityAudioConstants.GetAbilityInterruptionSfx(_eInterruptMode), GameConstants.GameConstants.Instance.AbilityAudioConstants,
				GameConstants.GameConstants.Instance.AbilityAudioConstants.InterruptionAudio3DSettings);
		}
		#endregion

		#region RoomTargetPos Helpers
		/// <summary>
		/// Setting true arms one random point generation.
		/// </summary>
		public void SetGenerateRoom(bool _bGenerateRoomPoint)
		{
			m_bGenerateRoomPoint = _bGenerateRoomPoint;
		}

		internal void SetRoomTargetToRandomPoint(Vector3 _v3InitialPos, EntityAbilities.AbilityUsageData _currentAbilityUsageData)
		{
			// The initial position is set first. When generation is disabled, the random step then
			// replaces it with the owner's position.
			ResetRoomTargetPosition(_v3InitialPos);

			Vector3 v3TargetPosition;
			TryGenerateRandomPointInRoom(_currentAbilityUsageData, out v3TargetPosition);

			m_abilityHandler.ISetRoomTargetPosition(v3TargetPosition);
		}

		protected virtual void ResetRoomTargetPosition(EntityAbilities.AbilityUsageData _abilityUsageData)
		{
			// Starts from the current room target, so targeting types other than Self and Target
			// keep it unchanged.
			Vector3 v3NewPosition = m_abilityHandler.IGetRoomTargetPosition();

			switch (_abilityUsageData.TargetingData.m_eTargetingType)
			{
				case EntityAbilities.AbilityBase.TargetingType.Self:
					// m_bAreaOnTargetCenter picks the visual center anchor over the root
					// transform.
					v3NewPosition = _abilityUsageData.TargetingData.m_bAreaOnTargetCenter ? m_abilityHandler.GetOwnerEntity().tVisualCenterAnchor.position : m_abilityHandler.GetOwnerEntity().transform.position;
					break;
				case EntityAbilities.AbilityBase.TargetingType.Target:
					EntityCursor entityCursor = m_abilityHandler.GetOwnerEntity().EntityCursor;
					if (entityCursor != null && entityCursor.CurrentSnapTargetEntity != null)
					{
						v3NewPosition = _abilityUsageData.TargetingData.m_bAreaOnTargetCenter ? entityCursor.CurrentSnapTargetEntity.tVisualCenterAnchor.position : entityCursor.CurrentSnapTargetEntity.transform.position;
					}
					else
					{
						// With no cursor or snap target, Target falls back to the Self position.
						goto case EntityAbilities.AbilityBase.TargetingType.Self;
					}
					break;
			}

			m_abilityHandler.ISetRoomTargetPosition(v3NewPosition);
		}
		protected void ResetRoomTargetPosition(Vector3 _v3InitialPos)
		{
			m_abilityHandler.ISetRoomTargetPosition(_v3InitialPos);
		}

		/// <returns>True if successfully generated a new point</returns>
		public virtual bool TryGenerateRandomPointInRoom(EntityAbilities.AbilityUsageData _currentAbilityUsageData, out Vector3 _v3TargetPosition)
		{
			// When disabled, it falls back to the owner's position, stores it and returns false.
			if (!m_bGenerateRoomPoint)
			{
				_v3TargetPosition = _currentAbilityUsageData.OwnerEntity.transform.position;
				m_abilityHandler.ISetRoomTargetPosition(_v3TargetPosition);
				return false;
			}

			// Picks a random valid node on the grid graph for the ability's graph type. The flag
			// is cleared, so later calls fall back until re-armed.
			Pathfinding.GraphNode randomPossibleGraphNode = Pathfinding.PathfindingHelper.GetRandomValidGraphNode(Pathfinding.PathfindingHelper.GetGridGraphByGraphType((int)_currentAbilityUsageData.TargetingData.m_validGraphType));
			m_bGenerateRoomPoint = false;

			_v3TargetPosition = (Vector3)randomPossibleGraphNode.position;
			m_abilityHandler.ISetRoomTargetPosition(_v3TargetPosition);

			return true;
		}
		#endregion

		#region Line indicator
		internal AbilityLine TryCreateAbilityLineToAffectedEntity(AbilityLine p_abilityLine, Entity _iEntityTarget)
		{
			// Returns null for a missing line prefab, target or owner.
			if (p_abilityLine == null || _iEntityTarget == null)
			{
				return null;
			}

			Entity entity = m_abilityHandler.GetOwnerEntity();
			if (entity == null)
			{
				return null;
			}

			LB_ObjectPooling.Unity.UnityObjectPool pool = LB_ObjectPooling.Unity.UnityObjectPooler.GetPool<AbilityLine>(p_abilityLine, false);
			// Spawned from the pool at the owner's use-ability anchor with no parent. It is given
			// the pool so it can recycle itself, then tied to both anchors.
			AbilityLine spawnedLine = pool.Spawn<AbilityLine>(entity.tUseAbilityVfxAnchor.position, entity.tUseAbilityVfxAnchor.rotation, null);
			try
			{
				spawnedLine.Initialize(pool);
				spawnedLine.SetTransforms(entity.tUseAbilityVfxAnchor, _iEntityTarget.tVisualCenterAnchor);
			}
			catch (System.Exception)
			{
				// Logs and rethrows, so the caller still sees the original exception.
				Debug.Log("Exceüption");
				throw;
			}
			return spawnedLine;
		}

		internal void RecycleAbilityLine(ref AbilityLine _abilityLine)
		{
			// Requires a non-null line, and nulls the caller's reference after recycling.
			_abilityLine.Recycle();
			_abilityLine = null;
		}
		#endregion
	}
}
