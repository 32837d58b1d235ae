/*
 * Drives an AI-controlled entity. It connects to the entity's input, ability, character-controller
 * and targeting subcomponents, owns an AIAgentStateMachine and a behavior tree, and passes the
 * movement and cast requests they produce to the entity's input handler. Lifecycle callbacks set
 * the order of use: SetMainComponent caches the handlers, OnEntityInitialized builds
 * AgentCooldowns and the state machine, possession starts and stops them, and destruction tears
 * them down. Each OnUpdate advances the path, ability cooldowns, retargeting timers and state
 * machine. Retargeting is throttled by timers that grow every frame and are spent by the
 * bIsRetargeting...Allowed checks, and abilities can temporarily take over head and body look-at.
 */
using UnityEngine;
using ELLEDEX.AI.StateMachine;
using BehaviorDesigner.Runtime;
using Sirenix.OdinInspector;
using System;
using ELLEDEX.Entities.PossessionSystem;
using System.Collections.Generic;
using WelroRix.Extensions;
using ELLEDEX.AI.BehaviorTree;
using ELLEDEX.AI.Behaviors;
using ELLEDEX.AI.Behaviors.Movement;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.Entities.EntityMovement;
using WelroRix.Unity.ScriptableObjectVariables;
using ELLEDEX.Entities.AI;
using Pathfinding.RVO;
using WelroRix.Unity.Colliders;
using ELLEDEX.AbilityStateMachine;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.EntityAbilities;
using WelroRix.Singletons;

namespace ELLEDEX.Entities.SubComponents
{
    /// <summary>
    /// Acts as an entity subcomponent and is registered with the entity's input handler as an input
    /// receiver. It holds AI state that must be rebuilt whenever the entity is initialized or its
    /// data sheet changes.
    /// </summary>
    public class EntityAIAgent : EntitySubComponent, IEntityInputReceiver
    {
        /// <summary>
        /// Set back to true on every OnEntityInitialized, so a value set before initialization does
        /// not survive it.
        /// </summary>
        public bool m_bLocalAIEnabled = true;

        /// <summary>
        /// Static, so this value and the one below are shared by every agent instance rather than
        /// set per agent.
        /// </summary>
        public static bool s_bAIEnabled = true;
        public static bool s_bAICheatEnabled = true;

        /// <summary>
        /// Supplies fLocalAvoidanceTriggerSizeOffset, which AdjustRvoControllerColliderSize adds to
        /// the RVO radius.
        /// </summary>
        [SerializeField] private GameConstants.AIConstants m_aiConstants;
        [SerializeField] private BehaviorTree m_behaviorTree;

        [SerializeField] private AgentPath m_agentPath;
        [SerializeField] private RVOController m_rvoController;

        [SerializeField] private BoolVariable_SO m_volumeModifierActive;
        [SerializeField] private FloatVariable_SO m_bossCooldownModifier;

        [SerializeField] private BoolVariable_SO m_bothBossesAlive;
        /// <summary>
        /// Tag looked up on the entity's data sheet instance by bIsBoss.
        /// </summary>
        [SerializeField] private EntityTag m_bossTag;

        /// <summary>
        /// Created on first use by InitializeStateMachine and then reset, not replaced, on later
        /// calls. All state queries treat null as "not in that state".
        /// </summary>
        private AIAgentStateMachine m_aiAgentStateMachine;
        /// <summary>
        /// Holds Time.time from the last AggroStateChanged call and is set to 0 on initialization.
        /// Readers can subtract it from Time.time to get the time spent in the current state.
        /// </summary>
        public float fStateEnterTime { get; private set; }

        /// <summary>
        /// Changed only through SetEntityTarget, which also moves the affiliation-change
        /// subscription, cursor and look-at targets along with it.
        /// </summary>
        [DebugWatch] public Entity EntityTarget { get; private set; }

        private EntityInputHandler m_inputHandler;
        private EntityAbilityHandler m_abilityHandler;

        /// <summary>
        /// A set, so adding the same blocker twice counts once and one removal releases it. While
        /// any blocker is present, StartCastSequence does nothing.
        /// </summary>
        private HashSet<UnityEngine.Object> m_hashInputBlockers = new HashSet<UnityEngine.Object>();

        /// <summary>
        /// Filled with the current state by OverwriteStateBehaviour and EnterCustomState, used by
        /// RevertToPreviousState, and then set back to None.
        /// </summary>
        private AIAction.AIAgentStates m_eAiAgentCachedState;

        [DebugWatch] public List<float> liAbilityCooldownTimer { get; private set; } = new List<float>();

        /// <summary>
        /// When false, both retargeting checks return false without using up their timers.
        /// </summary>
        public bool bTargetingAllowed { get; set; } = true;

        public event Action<AIAction.AIAgentStates> OnAggroStateChanged;


        public BoolVariable_SO VolumeModifierActive { get { return m_volumeModifierActive; } }
        public FloatVariable_SO BossCooldownModifier { get { return m_bossCooldownModifier; } }
        public BoolVariable_SO BothBossesAlive { get { return m_bothBossesAlive; } }
        public AIAgentStateMachine AIAgentStateMachine { get { return m_aiAgentStateMachine; } }
        public GameConstants.AIConstants AIConstants { get { return m_aiConstants; } }
        [DebugWatch] public AgentCooldowns AgentCooldowns { get; private set; }
        public AgentPath AgentPath { get { return m_agentPath; } }
        public RVOController RVOController { get { return m_rvoController; } }
        /// <summary>
        /// Uses null propagation, so it returns null if the entity or its data sheet instance is
        /// missing. Most callers below dereference it without a check and rely on initialization
        /// having happened.
        /// </summary>
        internal EntityAIData AIData { get { return m_entity?.DataSheetInstance?.EntityAIDataInstance; } }
        [DebugWatch] public AIBehaviourPreset CurrentBehaviourPreset { get { return AIData?.CurrentBehaviourPreset; } }

        /// <summary>
        /// The last movement vector set by SetMovementInput. It is sent to the input handler only
        /// inside SetMovementInput.
        /// </summary>
        private Vector2 m_v2MovementInput;

        public Vector3 v3CurrentTaskMovementTarget;

        /// <summary>
        /// Seconds gathered since the last allowed retarget. UpdateAITargetingTimer adds delta time
        /// every frame, and the matching bIsRetargeting...Allowed check subtracts one cooldown when
        /// it allows a retarget.
        /// </summary>
        private float m_fAbilityTargetRetargetingTimer;
        private float m_fMovementTargetRetargetingTimer;

        private bool m_bIsAbilityTargetRetargetingAllowed;
        private bool m_bIsMovementTargetRetargetingAllowed;

        public Action<int> m_onAbilityFinishedCooldownEvent;
        private bool bHasStateMachine { get { return m_aiAgentStateMachine != null; } }

        /// <summary>
        /// Returns false rather than throwing when the entity is not yet set.
        /// </summary>
        public bool bIsBoss
        {
            get
            {
                if (Entity == null)
                {
                    return false;
                }

                return Entity.bDataSheetInstanceHasTag(m_bossTag);
            }
        }

        /// <summary>
        /// Each of these three state flags is false while no state machine exists, so code reading
        /// them before initialization sees an agent in no state.
        /// </summary>
        [DebugWatch]
        public bool bIsIdle { get { return bHasStateMachine && m_aiAgentStateMachine.eCurrentState == AIAction.AIAgentStates.Idle; } }
        [DebugWatch]
        public bool bIsAlert { get { return bHasStateMachine && m_aiAgentStateMachine.eCurrentState == AIAction.AIAgentStates.Alert; } }
        [DebugWatch]
        public bool bIsAggro { get { return bHasStateMachine && m_aiAgentStateMachine.eCurrentState == AIAction.AIAgentStates.Aggro; } }
        /// <summary>
        /// Reports the same condition that makes StartCastSequence return early.
        /// </summary>
        public bool bHasInputBlockers { get { return m_hashInputBlockers.Count > 0; } }
        internal EntityAbilityHandler AbilityHandler { get { return m_abilityHandler; } }

        /// <summary>
        /// Drops every OnAggroStateChanged subscriber and detaches the path-failure handler.
        /// OnBeforeDestroyEntity detaches the handler too, and removing a delegate that is not
        /// attached has no effect in C#.
        /// </summary>
        private void OnDestroy()
        {
            OnAggroStateChanged = null;
            AgentPath.PathCalculationFailedEvent -= OnPathCalculationFailed;
        }

        /// <summary>
        /// Must run before initialization, because later methods use the input and ability handlers
        /// cached here. The agent registers as an input receiver and listens for ability
        /// activation, for the end of a cast sequence and for burst-movement overrides.
        /// </summary>
        public override void SetMainComponent(Entity _mainComponent)
        {
            base.SetMainComponent(_mainComponent);

            m_inputHandler = m_entity.SubComponent<EntityInputHandler>();
            m_inputHandler.AddInputReceiver(this);

            m_abilityHandler = m_entity.SubComponent<EntityAbilityHandler>();
            m_abilityHandler.OnActivatedAbility += OnActivatedAbility;
            m_abilityHandler.OnBeforeCastSequenceFinished += OnBeforeCastSequenceFinished;

            m_agentPath.SetEntity(_mainComponent);

            // When burst movement is overridden, the behavior tree's destination check cooldown is
            // reset and its movement input is set again, so the agent goes back to path-driven
            // movement.
            m_entity.SubComponent<EntityCharacterController>().OnBurstMovementOverridden += ResetDestinationCheckCooldownAndSetMovementInput;
        }

        public override void InitializeSubComponent()
        {
            // Local avoidance stays off until OnEnabledStateChanged turns it on when the entity is
            // possessed.
            m_rvoController.enabled = false;
            m_entity.SubComponent<EntityAbilityTarget>().OnTargetableEntityLost += OnTargetableEntityLost;
        }

        /// <summary>
        /// Only the current target is cleared. Losing any other targetable entity leaves
        /// EntityTarget as it is.
        /// </summary>
        private void OnTargetableEntityLost(Entity entity)
        {
            if (EntityTarget == entity)
            {
                SetEntityTarget(null);
            }
        }

        /// <summary>
        /// AI runs only when the new possessor is an AIEntityController. Any possession clears the
        /// target, so a player taking control does not inherit the AI's target.
        /// </summary>
        public override void OnPossessEntity(EntityController _entityController)
        {
            OnEnabledStateChanged(_entityController is AIEntityController);
            SetEntityTarget(null);
        }

        public bool bIsOverridePossessed { get; private set; }

        /// <summary>
        /// While override-possessed, the AI data's movement modifier is turned off, and it is
        /// turned back on when the override ends.
        /// </summary>
        public void SetIsOverridePossessed(bool _bOverridePossessed)
        {
            bIsOverridePossessed = _bOverridePossessed;
            AIData.SetUseMovementModifier(!_bOverridePossessed);
        }

        internal override void OnUnpossessEntity()
        {
            OnEnabledStateChanged(false);
        }

        /// <summary>
        /// Ignored when the new data sheet has no AI data. Otherwise it rebuilds everything that
        /// depends on AI data. Cooldowns are cleared and the new external behavior is assigned
        /// before the state machine is reset, so the state machine starts from the new tree and
        /// cooldown list.
        /// </summary>
        public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance, bool _bRevertToOriginal)
        {
            if (_newDataSheetInstance.EntityAIDataInstance == null)
            {
                return;
            }

            gameObject.name = "ai_agent_" + m_entity.DataSheetInstance.strDebugName;

            AgentCooldowns.ClearAbilityCooldownList();
            SetExternalBehavior(AIData.ExternalBehaviorTree);

            InitializeStateMachine();
            UpdateLoSAndRangeSizes();
            AdjustRvoControllerColliderSize();
            SetRvoTarget(transform.position);
            ResetMovementInput();

            // Uses the first AI action's ability as the ability getter, which requires liAIActions
            // to hold at least one entry.
            m_abilityHandler.SetAbilityGetter(_newDataSheetInstance.EntityAIDataInstance.liAIActions[0].Ability);

            // The tree is re-enabled only when this component is enabled. EnableBehaviorTree also
            // checks that the entity is possessed.
            if (enabled)
            {
                EnableBehaviorTree(true);
            }
        }
        /// <summary>
        /// Runs on every (re)initialization of the entity and builds a fresh AgentCooldowns before
        /// SetExternalBehavior, which calls InitializeCooldowns on it. The path-failure handler is
        /// attached last and detached again in OnBeforeDestroyEntity.
        /// </summary>
        public override void OnEntityInitialized()
        {
            gameObject.name = $"ai_agent_{m_entity.DataSheetInstance.strDebugName}_{m_entity.iID}";
            m_bLocalAIEnabled = true;
            AgentCooldowns = new AgentCooldowns(this);
            fStateEnterTime = 0;
            AdjustRvoControllerColliderSize();
            UpdateActiveGraphs();
            UpdateLoSAndRangeSizes();

            // The timer starts at one full cooldown, so the first retarget check passes at once.
            // For example, with a cooldown of 2, the first check sees 2 >= 2, allows the retarget
            // and leaves 0.
            m_fAbilityTargetRetargetingTimer = AIData.CurrentBehaviourPreset.BehaviourPresetData.AITargeting.fTargetingCooldown;

            // The movement timer is primed only when the preset uses a separate movement target.
            // Otherwise it keeps its previous value, which is 0 after OnBeforeDestroyEntity.
            if (AIData.CurrentBehaviourPreset.BehaviourPresetData.bUseSeperateMovementTarget)
            {
                m_fMovementTargetRetargetingTimer = AIData.CurrentBehaviourPreset.BehaviourPresetData.MovementTargeting.fTargetingCooldown;
            }

            SetExternalBehavior(m_entity.DataSheetInstance.EntityAIDataInstance.ExternalBehaviorTree);

            InitializeStateMachine();

            AgentPath.PathCalculationFailedEvent += OnPathCalculationFailed;
        }
        public override void OnEntityDefeated(EntityDestroyData _entityDestroyData)
        {
            SetEntityTarget(null);
        }
        /// <summary>
        /// Reverses initialization. It detaches the path handler, stops the state machine, informs
        /// the path, disposes the cooldowns, and zeroes the timers, movement input and target. The
        /// target is assigned directly, so no look-at or cursor updates run here.
        /// </summary>
        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            AgentPath.PathCalculationFailedEvent -= OnPathCalculationFailed;

            if (m_aiAgentStateMachine != null)
            {
                m_aiAgentStateMachine.StopStateMachine();
            }

            AgentPath.OnBeforeEntityDestroyed();

            AgentCooldowns.Dispose();
            m_fAbilityTargetRetargetingTimer = 0;
            m_fMovementTargetRetargetingTimer = 0;
            m_v2MovementInput = Vector2.zero;
            EntityTarget = null;
        }

        /// <summary>
        /// On first call it builds the state machine. On later calls it disposes the old
        /// enter-state conditions before resetting with the current AIData, so conditions from the
        /// previous data do not stay active.
        /// </summary>
        private void InitializeStateMachine()
        {
            if (m_aiAgentStateMachine == null)
            {
                m_aiAgentStateMachine = new AIAgentStateMachine(this, AIData);
            }
            else
            {
                m_aiAgentStateMachine.DisposeEnterStateConditions();
                m_aiAgentStateMachine.ResetStateMachine(AIData);
            }
        }

        /// <summary>
        /// Copies the AI data's line-of-sight range, angle and vertex count into the line-of-sight
        /// collider, and the aggro range into the range component.
        /// </summary>
        private void UpdateLoSAndRangeSizes()
        {
            m_entity.SubComponent<EntityLineOfSightComponent>().InitializeLineOfSightCollider(AIData.fLineOfSightRange, AIData.iLineOfSightAngle, AIData.iLineOfSightVertices);
            m_entity.SubComponent<EntityRangeComponent>().SetRange(AIData.fAggroRange);
        }

        /// <summary>
        /// When enabling, the state machine starts only if it exists, is not already running and
        /// the entity is possessed. When disabling, movement input is cleared and the machine
        /// stopped. RVO and the behavior tree follow the flag in both cases.
        /// </summary>
        internal override void OnEnabledStateChanged(bool _bEnabled)
        {
            if (_bEnabled)
            {
                if (m_aiAgentStateMachine != null &&
                   !m_aiAgentStateMachine.bIsRunning &&
                   m_entity.bIsPossessed)
                {
                    m_aiAgentStateMachine.StartStateMachine();
                }
            }
            else
            {
                ResetMovementInput();

                if (m_aiAgentStateMachine != null)
                {
                    m_aiAgentStateMachine.StopStateMachine();
                }
            }

            m_rvoController.enabled = _bEnabled;
            EnableBehaviorTree(_bEnabled);
        }

        /// <summary>
        /// Per-frame order: path update, ability cooldowns, retargeting timers, then the state
        /// machine, so state logic sees the timers already advanced for this frame.
        /// </summary>
        internal override void OnUpdate(float _fDeltaTime)
        {
            m_agentPath.OnUpdate(_fDeltaTime);

            // Ability cooldowns pause during a cast sequence and carry on from the same value
            // afterwards.
            if (!m_abilityHandler.bInCastSequence)
            {
                AgentCooldowns.OnUpdate(_fDeltaTime);
            }

            UpdateAITargetingTimer(_fDeltaTime);

            if (m_aiAgentStateMachine != null)
            {
                m_aiAgentStateMachine.Update(_fDeltaTime);
            }
        }

        /// <summary>
        /// Sets the RVO radius from the collision handler's collider. It leaves the radius
        /// unchanged when there is no handler or collider.
        /// </summary>
        private void AdjustRvoControllerColliderSize()
        {
            if (!m_entity.bTryGetSubComponent<EntityCollisionHandler>(out EntityCollisionHandler collisionHandler) || collisionHandler.Collider == null)
            {
                return;
            }

            float colliderSizeX = 0;
            switch (collisionHandler.eColliderType)
            {
                case GenericColliderData.ColliderType.Box:
                    BoxCollider boxCollider = collisionHandler.Collider as BoxCollider;
                    // Box and mesh colliders use the mean of the world-space X and Z bounds,
                    // halved. For example, bounds of 2 by 4 give (2 + 4) / 4 = 1.5.
                    colliderSizeX = (boxCollider.bounds.size.x + boxCollider.bounds.size.z) / 4.0f;
                    break;
                case GenericColliderData.ColliderType.Sphere:
                    colliderSizeX = (collisionHandler.Collider as SphereCollider).radius;
                    break;
                case GenericColliderData.ColliderType.Capsule:
                    colliderSizeX = (collisionHandler.Collider as CapsuleCollider).radius;
                    break;
                case GenericColliderData.ColliderType.Mesh:
                    MeshCollider meshCollider = collisionHandler.Collider as MeshCollider;
                    colliderSizeX = (meshCollider.bounds.size.x + meshCollider.bounds.size.z) / 4.0f;
                    break;
                // Any other collider type leaves the size at 0, so the radius becomes just the
                // avoidance offset.
                default:
                    break;
            }

            m_rvoController.radius = colliderSizeX + m_aiConstants.fLocalAvoidanceTriggerSizeOffset;
        }

        public void SetLocalAvoidanceEnabled(bool _bEnabled)
        {
            AgentPath.SetLocalAvoidanceEnabled(_bEnabled);
        }

        /// <summary>
        /// Does nothing without a tree or without an external behavior assigned to it.
        /// </summary>
        private void EnableBehaviorTree(bool _bEnable)
        {
            if (m_behaviorTree == null ||
                m_behaviorTree.ExternalBehavior == null)
            {
                return;
            }

            if (_bEnable)
            {
                // The tree is enabled only for a possessed entity, and the target-position task is
                // reset first so it does not resume toward a stale destination.
                if (m_entity.bIsPossessed)
                {
                    ResetBehaviourTreeValuesOnEnable();
                    m_behaviorTree.EnableBehavior();
                }
            }
            else
            {
                // Disabling also clears the target, zeroes movement and interrupts any ability as
                // incapacitated before the tree stops.
                SetEntityTarget(null);
                ResetMovementInput();
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedIncapacitated);
                m_behaviorTree.DisableBehavior();
            }
        }

        public void UpdateActiveGraphs()
        {
            m_agentPath.UpdateActiveGraph();
        }
        private void ForwardMovementInput()
        {
            m_inputHandler.SetMovementInput(m_v2MovementInput);
        }

        /// <summary>
        /// Stores the vector and sends it to the input handler straight away.
        /// </summary>
        public void SetMovementInput(Vector2 _v2Input)
        {
            m_v2MovementInput = _v2Input;
            ForwardMovementInput();
        }

        /// <summary>
        /// When pathfinding fails, the tree's target position is cleared and its destination check
        /// and movement input are reset, so the tree picks a new destination.
        /// </summary>
        private void OnPathCalculationFailed()
        {
            ResetAgentTargetPosition();

            if (m_entity.DataSheetInstance != null)
            {
                ResetDestinationCheckCooldownAndSetMovementInput(m_entity.DataSheetInstance.MovementPattern);
            }
        }
        private void ResetAgentTargetPosition()
        {
            // FindTask returns null when the current tree has no such task, and each helper below
            // skips that case.
            CalculateAgentTargetPosition calculateAgentTargetPosition = m_behaviorTree.FindTask<CalculateAgentTargetPosition>();

            if (calculateAgentTargetPosition != null)
            {
                calculateAgentTargetPosition.ResetAgentTargetPosition();
            }
        }

        /// <summary>
        /// Clears the stored target position and resets the destination check cooldown from the
        /// entity's movement pattern. The reset is skipped without a data sheet instance.
        /// </summary>
        private void ResetBehaviourTreeValuesOnEnable()
        {
            CalculateAgentTargetPosition calculateAgentTargetPosition = m_behaviorTree.FindTask<CalculateAgentTargetPosition>();

            if (calculateAgentTargetPosition != null)
            {
                calculateAgentTargetPosition.ResetAgentTargetPosition();
            }

            if (calculateAgentTargetPosition != null && m_entity.DataSheetInstance != null)
            {
                calculateAgentTargetPosition.ResetDestinationCheckCooldown(m_entity.DataSheetInstance.MovementPattern);
            }
        }

        private void ResetDestinationCheckCooldown(EntityMovementPattern _movementPattern)
        {
            CalculateAgentTargetPosition calculateAgentTargetPosition = m_behaviorTree.FindTask<CalculateAgentTargetPosition>();

            if (calculateAgentTargetPosition != null)
            {
                calculateAgentTargetPosition.ResetDestinationCheckCooldown(_movementPattern);
            }
        }
        /// <summary>
        /// Besides resetting the destination check, it makes the move-towards-target task set the
        /// movement input again. This is the handler used for burst-movement overrides and path
        /// failures.
        /// </summary>
        private void ResetDestinationCheckCooldownAndSetMovementInput(EntityMovementPattern _movementPattern)
        {
            CalculateAgentTargetPosition calculateAgentTargetPosition = m_behaviorTree.FindTask<CalculateAgentTargetPosition>();

            if (calculateAgentTargetPosition != null)
            {
                calculateAgentTargetPosition.ResetDestinationCheckCooldown(_movementPattern);
            }

            MoveTowardsEntityTargetPosition moveTowardsTarget = m_behaviorTree.FindTask<MoveTowardsEntityTargetPosition>();
            if (moveTowardsTarget != null)
            {
                moveTowardsTarget.SetMovementInput();
            }

        }

        /// <summary>
        /// Clears only the stored vector. Nothing is sent to the input handler here.
        /// </summary>
        public void ResetMovementInput()
        {
            m_v2MovementInput = Vector2.zero;
        }

        /// <summary>
        /// Passes the movement speed and 1.2 times that speed. For example, a speed of 5 gives 5
        /// and 6.
        /// </summary>
        public void SetRvoTarget(Vector3 _v3TargetPoint)
        {
            AgentPath.SetRvoTarget(_v3TargetPoint, m_entity.DataSheetInstance.MovementPattern.fMovementSpeed, m_entity.DataSheetInstance.MovementPattern.fMovementSpeed * 1.2f);
        }

        /// <summary>
        /// Uses the same speed pair as SetRvoTarget, plus the frame's delta time.
        /// </summary>
        public Vector3 GetMovementDeltaTowardsTarget(Vector3 _v3Position, float _fDeltaTime)
        {
            return AgentPath.GetMovementDeltaTowardsTarget(_v3Position, m_entity.DataSheetInstance.MovementPattern.fMovementSpeed, m_entity.DataSheetInstance.MovementPattern.fMovementSpeed * 1.2f, _fDeltaTime);
        }



        /// <summary>
        /// Requires AgentCooldowns to exist, since cooldowns are reinitialized before the tree's
        /// external behavior is swapped. The tree variable m_bReachedTargetPosition is set to true
        /// after the swap.
        /// </summary>
        public void SetExternalBehavior(ExternalBehavior _behavior)
        {
            AgentCooldowns.InitializeCooldowns(true);

            m_behaviorTree.ExternalBehavior = _behavior;
            m_behaviorTree.SetVariableValue("m_bReachedTargetPosition", true);
        }

        /// <summary>
        /// Applies the preset to the entity, then restarts the ability retargeting timer at one
        /// full cooldown so the next check passes. The movement timer is primed only if the preset
        /// uses a separate movement target.
        /// </summary>
        public void SetBehaviourPreset(AIBehaviourPreset _preset)
        {
            m_entity.ApplyAIBehaviourPresetValues(_preset);
            m_fAbilityTargetRetargetingTimer = _preset.BehaviourPresetData.AITargeting.fTargetingCooldown;

            ResetDestinationCheckCooldown(m_entity.DataSheetInstance.MovementPattern);

            if (_preset.BehaviourPresetData.bUseSeperateMovementTarget)
            {
                m_fMovementTargetRetargetingTimer = _preset.BehaviourPresetData.MovementTargeting.fTargetingCooldown;
            }
        }

        /// <summary>
        /// Remembers the current state for RevertToPreviousState, then installs the preset into the
        /// states it names. With no named states, the preset goes into the custom state.
        /// </summary>
        public void OverwriteStateBehaviour(AIBehaviourPreset _preset)
        {
            m_eAiAgentCachedState = m_aiAgentStateMachine.eCurrentState;

            // Local avoidance is turned off here but not turned back on in this method.
            // RevertToPreviousState turns it on unconditionally.
            if (_preset.BehaviourPresetData.bDisableLocalAvoidance)
            {
                SetLocalAvoidanceEnabled(false);
            }

            if (_preset.BehaviourPresetData.eOverwriteStates == AIAgentStates.None)
            {
                m_aiAgentStateMachine.CustomState.SetCustomPreset(_preset);
            }
            else
            {
                // eOverwriteStates is treated as a bit mask, so one preset can replace several
                // states. For example, Idle combined with Aggro sets the preset on both of those
                // states.
                if (EnumHelper.bHasFlag((int)_preset.BehaviourPresetData.eOverwriteStates, (int)AIAgentStates.Idle))
                {
                    m_aiAgentStateMachine.IdleState.SetCustomPreset(_preset);
                }

                if (EnumHelper.bHasFlag((int)_preset.BehaviourPresetData.eOverwriteStates, (int)AIAgentStates.Alert))
                {
                    m_aiAgentStateMachine.AlertState.SetCustomPreset(_preset);
                }

                if (EnumHelper.bHasFlag((int)_preset.BehaviourPresetData.eOverwriteStates, (int)AIAgentStates.Aggro))
                {
                    m_aiAgentStateMachine.AggroState.SetCustomPreset(_preset);
                }

                if (EnumHelper.bHasFlag((int)_preset.BehaviourPresetData.eOverwriteStates, (int)AIAgentStates.Custom))
                {
                    m_aiAgentStateMachine.CustomState.SetCustomPreset(_preset);
                }
            }

            // Forces entry into the named follow-up state, or into Custom when none is named.
            if (_preset.BehaviourPresetData.eAfterOverwriteEnterState == AIAction.AIAgentStates.None)
            {
                m_aiAgentStateMachine.EnterState(AIAction.AIAgentStates.Custom, true);
            }
            else
            {
                m_aiAgentStateMachine.EnterState(_preset.BehaviourPresetData.eAfterOverwriteEnterState, true);
            }
        }

        /// <summary>
        /// A lighter form of OverwriteStateBehaviour: it caches the state and forces Custom with
        /// the preset without changing local avoidance.
        /// </summary>
        public void EnterCustomState(AIBehaviourPreset _preset)
        {
            m_eAiAgentCachedState = m_aiAgentStateMachine.eCurrentState;
            m_aiAgentStateMachine.CustomState.SetCustomPreset(_preset);
            m_aiAgentStateMachine.EnterState(AIAction.AIAgentStates.Custom, true);
        }

        /// <summary>
        /// Only a newly added blocker interrupts an ability in use. Adding a blocker already in the
        /// set changes nothing.
        /// </summary>
        public void IAddInputBlocker(UnityEngine.Object _blocker)
        {
            if (m_hashInputBlockers.Add(_blocker))
            {
                if (m_abilityHandler.bUsingAbility)
                {
                    m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedIncapacitated);
                }
            }
        }

        /// <summary>
        /// Forces re-entry into the state cached by the last overwrite or custom entry, then clears
        /// the cache. A second call without a new overwrite enters None.
        /// </summary>
        public void RevertToPreviousState()
        {
            SetLocalAvoidanceEnabled(true);
            m_aiAgentStateMachine.EnterState(m_eAiAgentCachedState, true);

            m_eAiAgentCachedState = AIAction.AIAgentStates.None;
        }

        public void IRemoveInputBlocker(UnityEngine.Object _blocker)
        {
            m_hashInputBlockers.Remove(_blocker);
        }

        public void IResetInputs()
        {
            ResetMovementInput();
        }

        /// <summary>
        /// Ignored when no tree is assigned.
        /// </summary>
        public void SetBehaviourTreeVariable(string _strVariableName, object _value)
        {
            if (m_behaviorTree == null)
            {
                return;
            }

            m_behaviorTree.SetVariableValue(_strVariableName, _value);
        }

        /// <summary>
        /// Sets the ability timer to one full cooldown, so the next ability retarget check passes
        /// at once. Does nothing without a preset or preset data.
        /// </summary>
        internal void FinishRetargetingCooldown()
        {
            if (CurrentBehaviourPreset != null &&
               CurrentBehaviourPreset.BehaviourPresetData != null)
            {
                m_fAbilityTargetRetargetingTimer = CurrentBehaviourPreset.BehaviourPresetData.AITargeting.fTargetingCooldown;
            }
        }

        /// <summary>
        /// The affiliation subscription is moved before EntityTarget is overwritten, because the
        /// move needs the old target.
        /// </summary>
        public void SetEntityTarget(Entity _entityTarget)
        {
            SubscribeToAffiliationChangedEvent(EntityTarget, _entityTarget);
            EntityTarget = _entityTarget;

            // The entity cursor, when present, snaps to the new target or returns to its owner
            // when the target is cleared.
            if (m_entity.EntityCursor != null)
            {
                if (EntityTarget != null)
                {
                    m_entity.EntityCursor.SetSnapTargetEntity(_entityTarget);
                }
                else
                {
                    m_entity.EntityCursor.SnapToOwner();
                }
            }

            SetAgentLookAtTarget(_entityTarget?.transform);

            if (EntityTarget == null)
            {
                // Clearing the target also runs the path's destination check with no target.
                AgentPath.DestinationCheck(m_entity, null);
            }

            // While an ability has taken over the head look-at, the head is not moved.
            // OnBeforeCastSequenceFinished restores it to the current target later.
            if (!m_bOverridingHeadLookAtTarget)
            {
                SetHeadLookAtTarget(EntityTarget?.tVisualCenterAnchor);
            }
        }

        /// <summary>
        /// Notifies the entity manager only when the state crosses into or out of Aggro. Aggro to
        /// Aggro, or Idle to Alert, sends nothing.
        /// </summary>
        private void TryUpdateEnemyAggroCounter(AIAction.AIAgentStates _eOldState, AIAction.AIAgentStates _eNewState)
        {
            if (_eOldState != AIAction.AIAgentStates.Aggro && _eNewState == AIAction.AIAgentStates.Aggro)
            {
                MonoBehaviourSingleton<EntityManager>.Instance.OnEnemyEntityEnterAggroState(m_entity);
            }
            else if(_eOldState == AIAction.AIAgentStates.Aggro && _eNewState != AIAction.AIAgentStates.Aggro)
            {
                MonoBehaviourSingleton<EntityManager>.Instance.OnEnemyEntityExitAggroState(m_entity);
            }
        }

        /// <summary>
        /// Called on state transitions. It reinitializes cooldowns unless the AI data says not to,
        /// updates the manager's aggro count, stamps fStateEnterTime and then raises
        /// OnAggroStateChanged.
        /// </summary>
        internal void AggroStateChanged(AIAction.AIAgentStates _eOldState, AIAction.AIAgentStates _eNewState)
        {
            if (!AIData.bDontResetAbilityCooldownsOnAggroStateChange)
            {
                AgentCooldowns.InitializeCooldowns(true);
            }

            TryUpdateEnemyAggroCounter(_eOldState, _eNewState);
            fStateEnterTime = Time.time;
            OnAggroStateChanged?.Invoke(_eNewState);
        }

        /// <summary>
        /// Both timers grow every frame whether or not anything checks them, so long gaps build up
        /// time.
        /// </summary>
        private void UpdateAITargetingTimer(float _fDeltaTime)
        {
            m_fAbilityTargetRetargetingTimer += _fDeltaTime;
            m_fMovementTargetRetargetingTimer += _fDeltaTime;
        }

        /// <summary>
        /// Blocked while targeting is off, the entity is incapacitated or a cast sequence is
        /// running. Otherwise it spends one cooldown from the timer and keeps any remainder. For
        /// example, with a cooldown of 2 and a timer of 2.5, the check returns true and leaves 0.5.
        /// </summary>
        public bool bIsRetargetingAbilityTargetAllowed(AITargeting _aiTargeting)
        {
            if (!bTargetingAllowed ||
                m_entity.bIncapacitated ||
                m_entity.SubComponent<EntityAbilityHandler>().bInCastSequence)
            {
                return false;
            }

            m_bIsAbilityTargetRetargetingAllowed = m_fAbilityTargetRetargetingTimer >= _aiTargeting.fTargetingCooldown;

            if (m_bIsAbilityTargetRetargetingAllowed)
            {
                m_fAbilityTargetRetargetingTimer -= _aiTargeting.fTargetingCooldown;
            }

            return m_bIsAbilityTargetRetargetingAllowed;
        }

        /// <summary>
        /// Moves the affiliation-change handler from the old target to the new one. Passing the
        /// same entity twice never subscribes twice.
        /// </summary>
        private void SubscribeToAffiliationChangedEvent(Entity _oldTarget, Entity _newTarget)
        {
            if(_oldTarget == _newTarget)
            {
                return;
            }

            if (_oldTarget != null)
            {
                _oldTarget.OnEntityAffiliationChanged -= OnTargetEntityAffiliationChanged;
            }

            if(_newTarget != null)
            {
                _newTarget.OnEntityAffiliationChanged += OnTargetEntityAffiliationChanged;
            }
        }

        /// <summary>
        /// Works like the ability check but ignores cast sequences. For example, with a cooldown of
        /// 1 and a timer of 0.4, it returns false and the timer stays 0.4.
        /// </summary>
        public bool bIsRetargetingMovementTargetAllowed(AITargeting _aiTargeting)
        {
            if (!bTargetingAllowed ||
                m_entity.bIncapacitated)
            {
                return false;
            }

            m_bIsMovementTargetRetargetingAllowed = m_fMovementTargetRetargetingTimer >= _aiTargeting.fTargetingCooldown;

            if (m_bIsMovementTargetRetargetingAllowed)
            {
                m_fMovementTargetRetargetingTimer -= _aiTargeting.fTargetingCooldown;
            }

            return m_bIsMovementTargetRetargetingAllowed;
        }

        /// <summary>
        /// When the target changes affiliation and no ability is in use, ability retargeting is
        /// allowed on the next check.
        /// </summary>
        private void OnTargetEntityAffiliationChanged(Entity _entity)
        {
            if (!m_abilityHandler.bUsingAbility)
            {
                FinishRetargetingCooldown();
            }
        }

        /// <summary>
        /// Does nothing while any input blocker is held. Otherwise the optional callback goes to
        /// the input handler, which starts the cast.
        /// </summary>
        public void StartCastSequence(Func<bool> _canUseNextChainAbilityCallback = null)
        {
            if (m_hashInputBlockers.Count > 0)
            {
                return;
            }

            m_inputHandler.AgentStartCastSequence(_canUseNextChainAbilityCallback);
        }

        /// <summary>
        /// Body rotation toward the target follows whether a target exists, unless an active
        /// ability has turned body look-at rotation off.
        /// </summary>
        private void SetAgentLookAtTarget(Transform _tTargetTransform)
        {
            EntityCharacterController characterController = m_entity.SubComponent<EntityCharacterController>();

            characterController.SetLookAtTarget(_tTargetTransform);

            if (!m_bOverridingBodyLookAtRotation)
            {
                characterController.SetRotateTowardsLookAtTarget(_tTargetTransform != null);
            }
        }

        #region Ability Look At Target Change
        /// <summary>
        /// Set while an ability holds the head or body look-at, so SetEntityTarget and
        /// SetAgentLookAtTarget leave those parts alone until OnBeforeCastSequenceFinished clears
        /// them.
        /// </summary>
        private bool m_bOverridingHeadLookAtTarget;
        private bool m_bOverridingBodyLookAtRotation;

        /// <summary>
        /// An ability can stop body rotation toward the target, and can point the head at its area
        /// object when one exists.
        /// </summary>
        private void OnActivatedAbility(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.ActivationData.m_bDisableAgentBodyLookAtRotation)
            {
                m_bOverridingBodyLookAtRotation = true;

                if (m_entity.bTryGetSubComponent(out EntityCharacterController characterController))
                {
                    characterController.SetRotateTowardsLookAtTarget(false);
                }
            }

            if (_abilityUsageData.AbiltiyAreaObject != null && _abilityUsageData.ActivationData.m_bAgentLookAtArea)
            {
                m_bOverridingHeadLookAtTarget = true;
                SetHeadLookAtTarget(_abilityUsageData.AbiltiyAreaObject.transform);
            }
        }

        /// <summary>
        /// Undoes OnActivatedAbility according to the same activation flags. Body rotation is
        /// restored only if the character controller still has a look-at target, and the head goes
        /// back to the current target's visual center.
        /// </summary>
        private void OnBeforeCastSequenceFinished(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.ActivationData.m_bDisableAgentBodyLookAtRotation)
            {
                m_bOverridingBodyLookAtRotation = false;

                if (m_entity.bTryGetSubComponent(out EntityCharacterController characterController))
                {
                    characterController.SetRotateTowardsLookAtTarget(characterController.tLookAtTarget != null);
                }
            }

            if (_abilityUsageData.ActivationData.m_bAgentLookAtArea)
            {
                SetHeadLookAtTarget(EntityTarget?.tVisualCenterAnchor);
                m_entity.SetLookAtTarget(EntityTarget?.tVisualCenterAnchor);
                m_bOverridingHeadLookAtTarget = false;
            }
        }

        /// <summary>
        /// Head look-at goes through the entity's own look-at target.
        /// </summary>
        private void SetHeadLookAtTarget(Transform _tLookAtTarget)
        {
            m_entity.SetLookAtTarget(_tLookAtTarget);
        }
        #endregion
    }
}
