/*
 * Runs an entity's abilities on top of the generic ability state machine. It builds the entity's
 * set of states and picks the first state from the ability's activation type. It refuses to start
 * an ability the entity cannot afford, and it raises a stop-casting event before the base finish
 * logic runs. It also keeps two parallel lists of spells in recovery, which are advanced after
 * each base update, reported to OnSpellRecoveryUpdate subscribers and then pruned.
 * EntityAbilityStateBase gives states the handler and machine references plus particle helpers,
 * and EntityAimAbilityState wraps aiming with movement modifiers that it adds and removes.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Entities;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
    /// <summary>
    /// Base definition for an ability state.
    /// </summary>
    public abstract class EntityAbilityStateBase
    {
        /// <summary>
        /// Handler of the entity whose ability this state runs, stored once by the constructor and
        /// used directly by subclasses in every callback.
        /// </summary>
        protected Entities.SubComponents.EntityAbilityHandler m_entityAbilityHandler = null;

        protected EntityAbilityStateMachine m_abilityStateMachine = null;

        /// <summary>
        /// Called when a state has been entered.
        /// </summary>
        public abstract void OnEnterState(AbilityUsageData _abilityUsageData);

        /// <summary>
        /// Called when a state is updated. Can be used for any update logic.
        /// </summary>
        public abstract void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime);

        /// <summary>
        /// Called when a state has been left. The next state has not been entered yet.
        /// </summary>
        public abstract void OnExitState(AbilityUsageData _abilityUsageData, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode);

        /// <summary>
        /// Constructor that EntityAbilityStateBase implementations should use to store the ability state machine reference.
        /// </summary>
        /// <param name="_abilityStateMachine">reference to the ability state machine.</param>
        protected EntityAbilityStateBase(Entities.SubComponents.EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine)
        {
            // Both references are stored exactly as given, with no null check, so a state built
            // with a null handler only fails later inside its callbacks.
            m_entityAbilityHandler = _entityAbilityHandler;
            m_abilityStateMachine = _abilityStateMachine;
        }

        /// <summary>
        /// Spawns the particle system through GameplayVFXHelper. By default the spawned system is
        /// parented to _tTarget.
        /// </summary>
        protected AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
        {
            return GameplayVFXHelper.SpawnParticleSystem(_prefab, _tTarget, _bParented);
        }

        /// <summary>
        /// r_particleSystem is passed on by ref, so the helper works on the caller's own field
        /// rather than on a copy of the reference.
        /// </summary>
        protected void RecycleParticleSystem(AutoRecycleParticleSystem _prefab, ref AutoRecycleParticleSystem r_particleSystem, bool _bWithDelay = false)
        {
            GameplayVFXHelper.RecycleParticleSystem(ref _prefab, ref r_particleSystem, _bWithDelay);
        }
    }

    public class EntityAbilityStateMachine : ELLEDEX.AbilityStateMachine.GenericAbilityStateMachine<Entities.SubComponents.EntityAbilityHandler>
    {
        /// <summary>
        /// A single event instance is reused on every cast finish, and only its fields are
        /// overwritten before each trigger.
        /// </summary>
        protected EntityStopCastingEvent m_stopCastingEvent = null;

        /// <summary>
        /// The powercharge state exists only in this subclass, so it is held here rather than in
        /// the generic base fields.
        /// </summary>
        private EntityPowerchargeAbilityState m_powerChargeAbilityState = null;

        /// <summary>
        /// Parallel list: entry i belongs to entry i of m_liSpellRecoveryEnterTimes. In this class
        /// the two lists are only added to and removed from together.
        /// </summary>
        private List<IAbilityGetter> m_liSpellsInRecovery;
        /// <summary>
        /// Despite the name, time is the number of seconds elapsed since the spell entered recovery
        /// and starts at 0. recoveryTime is the duration that time must reach.
        /// </summary>
        private List<(float time, float recoveryTime)> m_liSpellRecoveryEnterTimes;
        /// <summary>
        /// Static event, so one subscriber hears every machine's out-of-resource interruptions. The
        /// argument is the player id of the interrupted entity.
        /// </summary>
        public static event System.Action<int> OnPlayerOutOfManaFx = null;
        /// <summary>
        /// Raised on every Update with both recovery lists, after elapsed times advance and before
        /// finished entries are removed.
        /// </summary>
        public event SpellRecoveryUpdateEvent OnSpellRecoveryUpdate = null;

        public delegate void SpellRecoveryUpdateEvent(List<IAbilityGetter> _liSpellsInRecovery, List<(float fTime, float fRecovery)> _liSpellRecoveryEnterTimes);

        public EntityAbilityStateMachine(Entities.SubComponents.EntityAbilityHandler _IAbilityHandler, Transform _tOwnerTransform, GameConstants.AbilityConstants _abilityConstants, BeforeCastSequenceFinishedEvent _beforeCastSequenceFinishedCallback, CastSequenceFinishedEvent _castSequenceFinishedCallback, Action _cooldownFinishedCallback) : base(_IAbilityHandler, _tOwnerTransform, _abilityConstants, _beforeCastSequenceFinishedCallback, _castSequenceFinishedCallback, _cooldownFinishedCallback)
        {
            // The stop-casting event is bound to the handler's entity once here and then reused
            // for every cast.
            m_stopCastingEvent = new EntityStopCastingEvent(_IAbilityHandler.Entity);

            m_liSpellsInRecovery = new List<IAbilityGetter>();
            m_liSpellRecoveryEnterTimes = new List<(float time, float recoveryTime)>();
        }

        protected override void SetupStates()
        {
            // Init states
            m_idleAbilityState = new IdleAbilityState<Entities.SubComponents.EntityAbilityHandler>(m_abilityHandler, this);
            // Idle uses the generic state, while powercharge, charge, single activation,
            // continuous and recovery use entity-specific states.
            m_powerChargeAbilityState = new EntityPowerchargeAbilityState(m_abilityHandler, this);
            m_chargeAbilityState = new EntityChargeAbilityState(m_abilityHandler, this);
            m_singleActivationAbilityState = new EntitySingleActivationAbilityState(m_abilityHandler, this);
            m_continuousAbilityState = new EntityContinuousAbilityState(m_abilityHandler, this);
            m_recoveryState = new EntityRecoveryAbilityState(m_abilityHandler, this);
        }

        public override void Update(float _fDeltaTime)
        {
            // The base update runs first, so the active state advances before recovery timers
            // tick.
            base.Update(_fDeltaTime);
            UpdateSpellRecoveries();
        }

        protected override Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode eCanStartAbility(AbilityUsageData _abilityUsageData)
        {
            // The activation cost for the current power level and the channeling cost are each
            // checked on their own against the handler's resource, not summed.
            if (!m_abilityHandler.bHasEnoughResourceForAbility(_abilityUsageData.iGetActivationCostByPowerlevel()) || !m_abilityHandler.bHasEnoughResourceForAbility(_abilityUsageData.ActivationData.m_iChannelingCost))
            {
                // The out-of-resource feedback is played here, before the mode is returned, so a
                // refused start still shows its vfx and can notify a player.
                PlayInterruptFx(Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);
                return Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource;
            }
            else
            {
                // Base start checks are only reached once both resource checks pass.
                return base.eCanStartAbility(_abilityUsageData);
            }
        }

        protected override void StartAbility(float _fStartTimeOffset)
        {
            // For instant abilities the usage data is captured before base.StartAbility runs, and
            // the animator update below uses that captured reference. Other abilities use whatever
            // m_abilityUsageData holds after the base start.
            AbilityUsageData displayAbilityUsageData = !m_abilityUsageData.ActivationData.bIsInstantAbility ? null : m_abilityUsageData;

            base.StartAbility(_fStartTimeOffset);

            // Animator values are pushed only after the base start has run.
            m_abilityHandler.UpdateAbilityAnimatorValues(displayAbilityUsageData != null ? displayAbilityUsageData : m_abilityUsageData);

            if (displayAbilityUsageData != null)
            {
                displayAbilityUsageData = null;
            }
        }

        protected override ELLEDEX.AbilityStateMachine.GenericAbilityStateBase<Entities.SubComponents.EntityAbilityHandler> GetFirstAbilityState()
        {
            // Both charged activation types share the charge state. Any activation type without a
            // case here throws ArgumentOutOfRangeException, so each new ActivationType needs a
            // mapping.
            return m_abilityUsageData.ActivationData.m_eActivationType switch
            {
                AbilityBase.ActivationType.ChargedActivation => m_chargeAbilityState,
                AbilityBase.ActivationType.ChargedContinuous => m_chargeAbilityState,
                AbilityBase.ActivationType.InstantActivation => m_singleActivationAbilityState,
                AbilityBase.ActivationType.InstantContinuous => m_continuousAbilityState,
                AbilityBase.ActivationType.Powercharged => m_powerChargeAbilityState,
                _ => throw new System.ArgumentOutOfRangeException(),
            };
        }

        internal override void FinishCastSequence(Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // The reused event's fields are filled and the event is triggered before
            // base.FinishCastSequence, so listeners receive it before the base finish logic runs.
            m_stopCastingEvent.m_eFinishMode = _eFinishAbilityMode;
            m_stopCastingEvent.m_bShowChargeBar = m_abilityUsageData.ActivationData.m_bShowChargeBar;
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_stopCastingEvent);

            base.FinishCastSequence(_eFinishAbilityMode);
        }

        public void OnEntityArtifactsChanged(Entities.PossessionSystem.PlayerArtifactsChangedEvent _event, Entities.SubComponents.EntityArtifacts _entityArtifacts)
        {
            // With no ability in use there is no usage data to refresh.
            if(m_abilityUsageData == null)
            {
                return;
            }

            // Modification data is refreshed only when the changed artifact modifies the ability
            // currently in use. The comparison is by reference, since both sides are typed as
            // interfaces.
            if (_event.m_IArtifactChanged.IModifyAbility == m_abilityUsageData.IAbilityGetter)
            {
                m_abilityUsageData.UpdateModificationData(_entityArtifacts);
            }
        }

        public override void Dispose()
        {
            // All references and subscribers are dropped here, so Update must not run after
            // Dispose because the recovery lists are null.
            m_stopCastingEvent = null;

            m_liSpellRecoveryEnterTimes = null;
            m_liSpellsInRecovery = null;

            OnSpellRecoveryUpdate = null;

            base.Dispose();
        }

        public override bool TryGenerateRandomPointInRoom(AbilityUsageData _currentAbilityUsageData, out Vector3 _v3TargetPosition)
        {
            // When room-point generation is off, the out position is the owner entity's position
            // and false is returned.
            if (!m_bGenerateRoomPoint)
            {
                _v3TargetPosition = _currentAbilityUsageData.OwnerEntity.transform.position;
                return false;
            }

            Entity entity = m_abilityHandler.GetTargetEntity();
            GridGraph gridGraph = PathfindingHelper.GetGridGraphByGraphType(_currentAbilityUsageData.TargetingData.m_validGraphType);
            Vector2 v2Range = _currentAbilityUsageData.TargetingData.m_v2Range;

            // The target entity is the origin only when one exists and the targeting data asks for
            // it; otherwise the handler's own entity is used.
            Transform origin = entity != null && _currentAbilityUsageData.TargetingData.m_bUseAbilityTargetAsOrigin ? entity.transform : m_abilityHandler.Entity.transform;
            // The search around the origin is bounded by s_iMaxRoomTargetNodeSearchIterations. The
            // two range components and the walkability and path flags come straight from the
            // targeting data.
            bool bResult = PathfindingHelper.bCalculateRoomPointAroundTarget(gridGraph, s_iMaxRoomTargetNodeSearchIterations, v2Range.x, v2Range.y, origin.position, out _v3TargetPosition, _currentAbilityUsageData.TargetingData.m_bConsiderUnwalkableNodes, _currentAbilityUsageData.TargetingData.m_bRequiresPath);

            if (!bResult)
            {
                // A failed search is only logged. The result is still returned so the caller can
                // react to false.
                Debug.LogError($"RoomTarget could not find walkable Node around {origin} with {s_iMaxRoomTargetNodeSearchIterations} tries. Using Target Position instead.");
            }

            return bResult;
        }

        internal override void PlayInterruptFx(Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eInterruptMode)
        {
            // The base interrupt fx always plays; the out-of-resource extras below are added on
            // top.
            base.PlayInterruptFx(_eInterruptMode);

            if (_eInterruptMode == Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource)
            {
                m_abilityHandler.Entity.SpawnUseAbilityVfx(m_abilityHandler.Entity.DataSheet.FXData.AbilityOutOfResourceVfx, true);

                // Only entities with a player id of zero or more raise OnPlayerOutOfManaFx.
                // Entities with negative ids get the vfx only.
                if (m_abilityHandler.Entity.iPlayerId >= 0)
                {
                    OnPlayerOutOfManaFx?.Invoke(m_abilityHandler.Entity.iPlayerId);
                }
            }
        }

        /// <summary>
        /// Appends to both lists at the same index, with elapsed time 0 and the target taken from
        /// the activation data. Nothing prevents the same ability from being added twice, which
        /// gives two separate entries.
        /// </summary>
        internal void OnSpellEnteredRecovery(AbilityUsageData _abilityUsageData)
        {
            m_liSpellsInRecovery.Add(_abilityUsageData.IAbilityGetter);
            m_liSpellRecoveryEnterTimes.Add((0, _abilityUsageData.ActivationData.m_fRecoveryTime));
        }

        internal bool bIsSpellInRecovery(IAbilityGetter _IAbilityGetter)
        {
            // Linear search of the recovery list, matched by the list's equality check.
            return m_liSpellsInRecovery.Contains(_IAbilityGetter);
        }

        private void UpdateSpellRecoveries()
        {
            // Tuples are value types, so each entry is copied, advanced and written back. Without
            // the write-back the increment would be lost.
            for (int i = m_liSpellRecoveryEnterTimes.Count - 1; i >= 0; i--)
            {
                var entry = m_liSpellRecoveryEnterTimes[i];
                // Uses the entity's own fDeltaTime, not the _fDeltaTime passed to Update.
                entry.time += m_abilityHandler.Entity.fDeltaTime;
                m_liSpellRecoveryEnterTimes[i] = entry;
            }

            OnSpellRecoveryUpdate?.Invoke(m_liSpellsInRecovery, m_liSpellRecoveryEnterTimes);

            // Walks backwards so RemoveAt does not shift unvisited indices. The same index is
            // removed from both lists to keep them paired. For example, with recoveryTime 1.5 and
            // steps of 0.5, subscribers see 0.5, 1.0 and 1.5, and the entry is removed after the
            // 1.5 report.
            for (int i = m_liSpellRecoveryEnterTimes.Count - 1; i >= 0; i--)
            {
                if (m_liSpellRecoveryEnterTimes[i].time >= m_liSpellRecoveryEnterTimes[i].recoveryTime)
                {
                    m_liSpellRecoveryEnterTimes.RemoveAt(i);
                    m_liSpellsInRecovery.RemoveAt(i);
                }
            }
        }
    }
    /*****************************/
    /* States                    */
    /*****************************/

    public class EntityAimAbilityState : AimAbilityState<Entities.SubComponents.EntityAbilityHandler>
    {
        public EntityAimAbilityState(Entities.SubComponents.EntityAbilityHandler _entityAbilityHandler, ELLEDEX.AbilityStateMachine.GenericAbilityStateMachine<Entities.SubComponents.EntityAbilityHandler> _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine) { }

        /// <summary>
        /// Adds the aiming speed modifier and, where it applies, a stationary modifier before the
        /// base enter logic.
        /// </summary>
        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            Entities.SubComponents.EntityCharacterController controller = m_abilityHandler.Entity.SubComponent<Entities.SubComponents.EntityCharacterController>();
            controller.AddMovementModifier(_abilityUsageData.MovementData.m_eAimingMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomAimingMoveSpeed);
            TryAddStationaryMovementModifierOnStateEnter(_abilityUsageData, controller);

            // The flag is cleared on entry so a value left over from an earlier ability cannot
            // skip aiming.
            m_abilityHandler.bFinishedAimingOrPowerCharging = false;

            base.OnEnterState(_abilityUsageData, _fStartTimeOffset);
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            // Finish aiming, and then prepare next animation (Next was set from EntityAbilityHandler with UpdateAbilityAnimatorValues)
            if (m_abilityHandler.bFinishedAimingOrPowerCharging)
            {
                // Base aiming logic runs only once the handler has set
                // bFinishedAimingOrPowerCharging; until then the state just waits.
                base.OnUpdateState(_abilityUsageData, _fDeltaTime);
            }
        }

        public override void OnExitState(AbilityUsageData _abilityUsageData, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            Entities.SubComponents.EntityCharacterController controller = m_abilityHandler.Entity.SubComponent<Entities.SubComponents.EntityCharacterController>();
            // Removes the same modifier type and value that were added on entry, so the usage
            // data's movement data must not change while aiming.
            controller.RemoveMovementModifier(_abilityUsageData.MovementData.m_eAimingMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomAimingMoveSpeed);
            TryRemoveStationaryMovementModifierOnStaterExit(controller);

            // Cleared again so the next aim or powercharge starts unfinished.
            m_abilityHandler.bFinishedAimingOrPowerCharging = false;

            base.OnExitState(_abilityUsageData, _eFinishAbilityMode);
        }
    }
}
