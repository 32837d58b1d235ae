/*
 * Runs one ability area from setup to teardown and is reused through an object pool. SetData
 * copies the ability usage, owner and power-level data into fields, and Activate registers the
 * area with the area manager. If there is an activation delay, OnLateUpdate counts it down;
 * otherwise StartArea runs at once. StartArea waits one frame and one fixed update before
 * DoStartArea applies the start effects. While the area runs, the collision component reports
 * targets into three tracked lists. Effect groups are applied to those targets by activation
 * timing, limited by line-of-sight raycasts and an optional closest-only rule. StopArea undoes
 * every subscription, removes all targets, clears state and recycles the object unless it is a
 * world area.
 */
using System.Collections;
using System.Collections.Generic;
using LB_ObjectPooling;
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.Props;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAffiliations;
using ELLEDEX.GameConstants;
using ELLEDEX.Interactables;
using UnityEngine;
using EffectGroup = ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.AbilityArea
{
    /// <summary>
    /// SelectionBase makes a click on any child in the scene view select this object. The component
    /// owns the area's state, and the sibling movement and collision components are driven from it.
    /// </summary>
    [SelectionBase]
    public class AbilityAreaObject : MonoBehaviour, IEntityDependency
    {
        /// <summary>
        /// Supplies the default tick rate used when the area data has no custom rate, and the
        /// prefab key used when StopArea returns this object to the pool.
        /// </summary>
        [SerializeField]
        private AbilityConstants m_abilityConstants;
        
        /// <summary>
        /// Told when affected entities enter or exit, when end-radius VFX spawn, and when the area
        /// stops; it is initialized in DoStartArea with the targeting type and the active VFX.
        /// </summary>
        [SerializeField]
        private AbilityAreaMovement m_movement;
        /// <summary>
        /// Initialized in StartArea and advanced every started frame with the active time. Its
        /// transform position is the origin of the line-of-sight raycasts in bIsHitAllowed.
        /// </summary>
        [SerializeField]
        private AbilityAreaCollision m_collision;

        /// <summary>
        /// A world area is placed in the scene and configured in the inspector. It activates itself
        /// from m_worldAbility once the core scene reports initialization, stops itself in
        /// OnDisable, and is never recycled to the pool by StopArea.
        /// </summary>
        [SerializeField]
        private bool m_bWorldAbilityArea = false;
        [SerializeField]
        private AbilityBase m_worldAbility = null;
        [SerializeField]
        private EntityDataEnums.Affiliation m_eWorldAbilityAffiliation;

        /// <summary>
        /// Layers whose raycast hits bIsHitAllowed treats as possible entity or interactable
        /// colliders. It is serialized, so Dispose does not reset it, unlike m_hitBlockingMask.
        /// </summary>
        [SerializeField]
        private LayerMask m_hitEntitiesBlockingMask = default;
        /// <summary>
        /// Rebuilt by every SetData from the area's hit-through flags and used as the layer mask
        /// for the line-of-sight raycast.
        /// </summary>
        private LayerMask m_hitBlockingMask = default;

        private AbilityAreaData m_areaData = null;
        /// <summary>
        /// Seconds since the area started. It is compared against the linger duration and passed to
        /// the collision component for size changes, and it is reset only in SetData.
        /// </summary>
        private float m_fActiveTime = 0.0f;
        /// <summary>
        /// Seconds accumulated while delaying; the area starts once this reaches fActivationDelay.
        /// </summary>
        private float m_fDelayTime = 0.0f;
        /// <summary>
        /// True from SetData, when the delay is positive, until StartArea clears it. While it is
        /// set, OnLateUpdate only counts down the delay.
        /// </summary>
        private bool m_bDelaying = false;
        /// <summary>
        /// Keeps the preview VFX to a single spawn per delay phase; StartArea clears it.
        /// </summary>
        private bool m_bStartedPreviewDuringDelay = false;
        /// <summary>
        /// True from DoStartArea until StopArea. Enter, tick, lifetime and targetable-change
        /// handlers check it, so effects only flow while the area is running.
        /// </summary>
        private bool m_bStarted = false;
        /// <summary>
        /// True from StartArea through the end of DoStartArea. A continuous ability finishing in
        /// that window only sets m_bContinuousAbilityStoppedDuringStartProcess, and DoStartArea
        /// performs the stop afterward.
        /// </summary>
        private bool m_bInStartingProcess = false;
        private bool m_bContinuousAbilityStoppedDuringStartProcess = false;
        private bool m_bIsContinuous = false;

        private IAbilityHandler m_ownerAbilityHandler = null;
        private Entity m_originalOwnerEntity = null;
        /// <summary>
        /// Can differ from m_originalOwnerEntity, which always comes from the usage data; SetOwner
        /// replaces this one and the handler.
        /// </summary>
        private Entity m_ownerEntity = null;

        /// <summary>
        /// Only used in closest-only targeting: the single target that currently receives effects.
        /// </summary>
        private IEntityEffectHandler m_closestAffectedTarget = null;
        /// <summary>
        /// Set by the first entity to enter. Before start, a closer entrant replaces it; after
        /// start it is kept. With KeepFirstTarget, only this target passes
        /// bCanApplyDelayedEffectGroupsToTarget.
        /// </summary>
        private IEntityEffectHandler m_firstAffectedTarget = null;

        private EntityDataEnums.Affiliation m_eOwnerAffiliation;
        private AbilityUsageData m_abilityUsageData = null;
        private List<AbilityEffectGroupData> m_liAbilityEffectGroupData = null;

        /// <summary>
        /// The three lists hold targets currently inside the area that passed affectability checks
        /// in the collision component. The exit handlers remove entries and Dispose clears the
        /// lists.
        /// </summary>
        private List<Entity> m_liAffectedEntities = new List<Entity>(16);
        private List<MicroProp> m_liAffectedMicroProps = new List<MicroProp>(16);
        private List<InteractableEffectHandler> m_liAffectedInteractables = new List<InteractableEffectHandler>(16);

        /// <summary>
        /// Handle of the delayed-start coroutine; it is set by StartArea and cleared when
        /// DoStartArea runs or Dispose resets state.
        /// </summary>
        private IEnumerator m_coroWaitForFixedUpdate = null;
        private AutoRecycleAudioSource m_sfxWhileActive = null;
        private AutoRecycleParticleSystem m_vfxWhileActive = null;
        private AutoRecycleParticleSystem m_vfxWhileAtEndRadius = null;
        private AutoRecycleParticleSystem m_vfxAreaPreviewDuringDelay = null;
        /// <summary>
        /// Pairs each spawned ability line with the handler it points at, so lines can be found per
        /// target and recycled. The list is created on the first line spawn.
        /// </summary>
        private List<(AbilityLine, IEntityEffectHandler)> m_liAbilityLines = null;

        /// <summary>
        /// Records whether Activate added a destroy dependency on the owner, so StopArea removes
        /// only what was added.
        /// </summary>
        private bool m_bAddedOwnerDestroyDependency = false;

        /// <summary>
        /// Obtained from the area manager in Activate. It tracks which handlers are inside any area
        /// of the group, and it caches continuous effect instances for later removal.
        /// </summary>
        private AbilityAreaGroup m_areaGroup = null;
        /// <summary>
        /// Reused for every continuous-ability stop; OnContinuousAbilityFinished overwrites its
        /// finish mode before it is passed to StopArea.
        /// </summary>
        private AbilityAreaStopData m_stopByContinuousAbilityFinishData = new AbilityAreaStopData(AbilityAreaStopReason.ContinuousAbilityFinished);

        /// <summary>
        /// Seconds between ticks. It comes from the area data's custom rate or from the ability
        /// constants.
        /// </summary>
        private float m_fTickRate;
        private float m_fTimeSinceLastTick = 0.0f;

        /// <summary>
        /// The timing most recently applied. SetClosestAffectedTarget uses it so a newly chosen
        /// closest target receives the same timing as the current pass.
        /// </summary>
        private AbilityEffectGroupData.ActivationTiming m_eCurrentActivationTiming = AbilityEffectGroupData.ActivationTiming.None;

        public AbilityAreaData AreaData => m_areaData;
        public AbilityAreaCollision AreaCollision => m_collision;
        public IAbilityHandler OwnerAbilityHandler => m_ownerAbilityHandler;
        public Entity OriginalOwnerEntity => m_originalOwnerEntity;
        public Entity OwnerEntity => m_ownerEntity;
        public IEntityEffectHandler ClosestAffectedTarget => m_closestAffectedTarget;
        public IEntityEffectHandler FirstAffectedTarget => m_firstAffectedTarget;
        public AbilityUsageData AbilityUsageData => m_abilityUsageData;
        public bool bStarted => m_bStarted;

        /// <summary>
        /// Only world areas with an ability assigned self-activate. They wait for the core scene
        /// initializer so singletons such as the area manager exist before Activate.
        /// </summary>
        void Start()
        {
            if (m_bWorldAbilityArea && m_worldAbility != null)
            {
                CoreSceneInitializer.AddInitializedListener(InitializeWorldAbilityArea);
            }
        }

        private void InitializeWorldAbilityArea()
        {
            // The usage data is built from the serialized ability with default arguments. No
            // handler or owner entity is passed, so Activate skips the owner destroy dependency
            // and the continuous-finish subscription.
            AbilityUsageData worldAbilityUsageData = new AbilityUsageData();
            worldAbilityUsageData.SetAbilityGetter(m_worldAbility, default, 0);

            SetData(worldAbilityUsageData, m_eWorldAbilityAffiliation, null, null);
            Activate();
        }

        /// <summary>
        /// Disabling a world area stops it with the WorldAreaDisabled reason; pooled areas are not
        /// stopped here.
        /// </summary>
        void OnDisable()
        {
            if (m_bWorldAbilityArea && m_worldAbility != null)
            {
                StopArea(new AbilityAreaStopData(AbilityAreaStopReason.WorldAreaDisabled));
            }
        }

        /// <summary>
        /// Called externally with a frame delta. Ability lines are refreshed every frame, even
        /// while delaying. Delaying and started are handled as mutually exclusive branches.
        /// </summary>
        public void OnLateUpdate(float _fDeltaTime)
        {
            if (m_liAbilityLines != null && m_liAbilityLines.Count > 0)
            {
                m_liAbilityLines.ForEach(x => x.Item1.UpdateLineRendererPositions());
            }

            if (m_bDelaying)
            {
                HandleDelayedArea(_fDeltaTime);
            }
            else if (m_bStarted)
            {
                // The tick runs before the lifetime check, so on the frame the lifetime expires
                // the last tick still applies before StopArea. Either call may stop the area,
                // which HandleAbilityAreaSizeChanges guards against.
                HandleTick(_fDeltaTime);
                HandleLifeTime(_fDeltaTime);
                HandleAbilityAreaSizeChanges();
            }
        }

        private void HandleAbilityAreaSizeChanges()
        {
            // HandleTick or HandleLifeTime may have called StopArea earlier this frame, which
            // clears m_bStarted and nulls the area's state. This early return keeps the collision
            // and VFX code from running on a stopped area.
            if (!m_bStarted)
            {
                return;
            }

            m_collision.OnUpdate(m_areaData, m_fActiveTime);

            // Once a shape that grows its end radius has reached it, the active VFX is recycled
            // and the end-radius VFX is spawned. The null check on m_vfxWhileAtEndRadius limits
            // that spawn to one per run.
            if (m_areaData.AreaShape.bModifiesEndRadius() && m_areaData.AreaShape.bHasReachedEndRadius())
            {
                if (m_vfxWhileActive != null)
                {
                    GameplayVFXHelper.RecycleParticleSystem(ref m_vfxWhileActive);
                }

                if (m_areaData.VfxWhileAtEndRadius != null && m_vfxWhileAtEndRadius == null)
                {
                    m_vfxWhileAtEndRadius = GameplayVFXHelper.SpawnParticleSystem(m_areaData.VfxWhileAtEndRadius, transform);
                    m_movement.AddAtEndRadiusVFX(m_vfxWhileAtEndRadius);
                }
            }
        }

        private void HandleDelayedArea(float _fDeltaTime)
        {
            // The delay time accumulates per frame, and any overshoot is discarded. For example,
            // with a 0.5 s delay and 0.2 s frames, the third frame reaches 0.6 and starts the
            // area.
            m_fDelayTime += _fDeltaTime;

            TryStartAreaPreviewDuringDelay();

            if (m_fDelayTime >= m_areaData.fActivationDelay)
            {
                // The preview is recycled before StartArea spawns the start and active VFX, so the
                // two never overlap.
                GameplayVFXHelper.RecycleParticleSystem(ref m_vfxAreaPreviewDuringDelay);
                StartArea();
            }
        }

        private void TryStartAreaPreviewDuringDelay()
        {
            if (m_bStartedPreviewDuringDelay)
            {
                return;
            }

            // Only spawns if the usage data's area data has a preview VFX. Without one, the flag
            // stays false and the check repeats on each delayed frame at no cost.
            if (m_abilityUsageData.AreaData.VfxAreaPreviewDuringDelay != null)
            {
                m_vfxAreaPreviewDuringDelay = GameplayVFXHelper.SpawnParticleSystem(m_abilityUsageData.AreaData.VfxAreaPreviewDuringDelay, transform, true);
                m_bStartedPreviewDuringDelay = true;
            }
        }

        private void HandleLifeTime(float _fDeltaTime)
        {
            // Only non-continuous areas expire here. Continuous ones stop through
            // OnContinuousAbilityFinished or other StopArea callers. An Instant area stops on its
            // first started frame whatever its linger duration. For example, a Lingering area with
            // 3 s linger stops on the first frame where the active time reaches 3.
            m_fActiveTime += _fDeltaTime;

            if (!m_bIsContinuous)
            {
                if (m_fActiveTime >= m_areaData.fLingerDuration || m_areaData.eDuration == AbilityAreaData.Duration.Instant)
                {
                    if (m_areaData.eDuration == AbilityAreaData.Duration.Lingering)
                    {
                        // Only Lingering areas get their OnFinish and OnCancel groups applied on
                        // expiry, before the stop.
                        ApplyEffectGroupsOfTiming(AbilityEffectGroupData.ActivationTiming.OnFinish | AbilityEffectGroupData.ActivationTiming.OnCancel);
                    }

                    StopArea(new AbilityAreaStopData(AbilityAreaStopReason.LifeTimeExpired));
                }
            }
        }

        private void HandleTick(float _fDeltaTime)
        {
            // Subtracting the rate instead of resetting keeps the remainder. For example, with a
            // rate of 0.25 and a 0.3 s frame, one tick fires and 0.05 carries over. At most one
            // tick fires per frame, even when the delta spans several intervals.
            m_fTimeSinceLastTick += _fDeltaTime;

            if (m_fTimeSinceLastTick >= m_fTickRate)
            {
                m_fTimeSinceLastTick -= m_fTickRate;

                // The collision component is ticked before the effect groups are applied.
                m_collision.OnAbilityAreaTick();
                ApplyTickEffectGroups();
            }
        }

        public void SetDataAndActivate(IAbilityHandler _ownerAbilityHandler, AbilityUsageData _abilityUsageData, EntityArtifacts _entityArtifacts = null)
        {
            SetData(_ownerAbilityHandler, _abilityUsageData, _entityArtifacts);
            Activate();
        }

        /// <summary>
        /// Takes the affiliation and owner entity from the handler, then delegates to the private
        /// overload.
        /// </summary>
        public void SetData(IAbilityHandler _ownerAbilityHandler, AbilityUsageData _abilityUsageData, EntityArtifacts _entityArtifacts = null)
        {
            m_ownerAbilityHandler = _ownerAbilityHandler;
            SetData(_abilityUsageData, _ownerAbilityHandler.eGetOwnerAffiliation(), _ownerAbilityHandler.GetOwnerEntity(), _entityArtifacts);
        }

        /// <summary>
        /// Must run before Activate, because Activate reads m_bDelaying, m_bIsContinuous and the
        /// owner fields set here. It resets the timers and started flag left from a previous pooled
        /// use.
        /// </summary>
        private void SetData(AbilityUsageData _abilityUsageData, EntityDataEnums.Affiliation _eOwnerAffiliation, Entity _ownerEntity, EntityArtifacts _entityArtifacts = null)
        {
            m_fActiveTime = 0.0f;
            m_fDelayTime = 0.0f;
            m_bStarted = false;

            m_abilityUsageData = _abilityUsageData;
            // Registers this area as a dependency of the usage data; Dispose removes it when the
            // area stops.
            m_abilityUsageData.AddDependency(this);

            // Area data and effect groups are selected by the usage's power level and stay fixed
            // for this run.
            m_areaData = m_abilityUsageData.GetAreaDataByPowerlevel();
            
            m_liAbilityEffectGroupData = m_abilityUsageData.liGetEffectGroupDataByPowerlevel();

            m_eOwnerAffiliation = _eOwnerAffiliation;
            m_originalOwnerEntity = _abilityUsageData.OriginalOwnerEntity;
            m_ownerEntity = _ownerEntity;

            // Any positive activation delay puts the area into the delay phase; zero or negative
            // starts immediately on Activate.
            m_bDelaying = m_areaData.fActivationDelay > 0.0f;
            m_bIsContinuous = m_areaData.eDuration == AbilityAreaData.Duration.Continuous;
            m_fTickRate = m_areaData.bHasCustomTickRate ? m_areaData.fCustomTickRate : m_abilityConstants.fContinuousAbilityTickRate;

            m_hitBlockingMask = CreateHitBlockingMask();
        }

        /// <summary>
        /// Walls and obstacles are added only when the area cannot hit through them. So with
        /// bHitThroughWalls true and bHitThroughObstacles false, the mask holds the obstacle,
        /// grounded, airborne and immaterial layers. The three entity-related layers are always
        /// included so the ray can reach entity colliders, and bIsHitAllowed then inspects them.
        /// </summary>
        private LayerMask CreateHitBlockingMask()
        {
            LayerMask hitBlockingMask = default;
            EntityConstants entityConstants = GameConstants.GameConstants.Instance.EntityConstants;
            if (!m_areaData.bHitThroughObstacles)
            {
                hitBlockingMask |= 1 << iGetLayerMaskNumber(entityConstants.ObstacleLayer);
            }
            if (!m_areaData.bHitThroughWalls)
            {
                hitBlockingMask |= 1 << iGetLayerMaskNumber(entityConstants.WallLayer);
            }

            hitBlockingMask |= 1 << iGetLayerMaskNumber(entityConstants.GroundedLayer);
            hitBlockingMask |= 1 << iGetLayerMaskNumber(entityConstants.AirborneLayer);
            hitBlockingMask |= 1 << iGetLayerMaskNumber(entityConstants.ImmaterialLayer);
            return hitBlockingMask;
        }

        /// <summary>
        /// Converts a mask holding a single layer into that layer's index, for shifting and
        /// equality tests.
        /// </summary>
        private int iGetLayerMaskNumber(LayerMask _layerMask)
        {
            return UnityHelper.SingularLayerMaskToLayerNumber(_layerMask);
        }

        /// <summary>
        /// Replaces the references used by later effect applications and by StopArea. It does not
        /// move the destroy dependency or the OnFinishedAbility subscription made in Activate.
        /// </summary>
        public void SetOwner(IAbilityHandler _newAbilityHandler)
        {
            m_ownerAbilityHandler = _newAbilityHandler;
            m_ownerEntity = _newAbilityHandler.GetOwnerEntity();
        }

        /// <summary>
        /// Registration with the manager comes first, so m_areaGroup is ready before any target
        /// enters through StartArea. With a delay, StartArea is instead triggered from
        /// OnLateUpdate.
        /// </summary>
        public void Activate()
        {
            m_areaGroup = MonoBehaviourSingleton<AbilityAreaManager>.Instance.OnAbilityAreaCreated(this);

            if (m_ownerEntity != null)
            {
                // An owner already destroyed gets no dependency, and
                // m_bAddedOwnerDestroyDependency stays false so StopArea skips removal.
                if (!m_ownerEntity.bDestroyed)
                {
                    m_ownerEntity.AddDestroyDependency(this);
                    m_bAddedOwnerDestroyDependency = true;
                }

                // Continuous areas end when the owner's ability finishes. This hook exists only
                // when there is an owner entity, so world areas are not stopped this way.
                if (m_bIsContinuous)
                {
                    m_ownerAbilityHandler.OnFinishedAbility += OnContinuousAbilityFinished;
                }
            }

            if (!m_bDelaying)
            {
                StartArea();
            }
        }

        /// <summary>
        /// Applies the effect timing matching how the ability ended, then stops the area or defers
        /// the stop while the start process is still running.
        /// </summary>
        private void OnContinuousAbilityFinished(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            if (m_ownerEntity != null)
            {
                m_ownerAbilityHandler.OnFinishedAbility -= OnContinuousAbilityFinished;
            }

            // Manual interruption maps to OnCancel, and the four listed interruption causes map to
            // OnInterrupt. A normal finish maps to OnFinish. Any other mode applies no groups but
            // still stops the area.
            switch (_eFinishAbilityMode)
            {
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually:
                    ApplyEffectGroupsOfTiming(AbilityEffectGroupData.ActivationTiming.OnCancel);
                    break;
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedIncapacitated:
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedBySpecialEffect:
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource:
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedDamageTaken:
                    ApplyEffectGroupsOfTiming(AbilityEffectGroupData.ActivationTiming.OnInterrupt);
                    break;
                case EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility:
                    ApplyEffectGroupsOfTiming(AbilityEffectGroupData.ActivationTiming.OnFinish);
                    break;
            }

            m_stopByContinuousAbilityFinishData.m_finishUsingAbilityMode = _eFinishAbilityMode;

            // Stopping mid-start would dispose state that DoStartArea still uses, so the stop is
            // flagged here and DoStartArea performs it after the start effects.
            if (m_bInStartingProcess)
            {
                m_bContinuousAbilityStoppedDuringStartProcess = true;
            }
            else
            {
                StopArea(m_stopByContinuousAbilityFinishData);
            }
        }

        /// <summary>
        /// Both targeting flags can apply together. Then a target must be the closest and also the
        /// first to pass.
        /// </summary>
        internal bool bCanApplyDelayedEffectGroupsToTarget(IEntityEffectHandler _IEffectHandler)
        {
            if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly && _IEffectHandler != m_closestAffectedTarget)
            {
                return false;
            }

            if (m_abilityUsageData.TargetingData.m_bKeepFirstTarget && _IEffectHandler != m_firstAffectedTarget)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null, sheetless or destroyed entities are rejected, and so is the owner when
        /// DontAffectOwner is set. Exceptions from these checks are logged and evaluation
        /// continues. The raycast and disposition checks are optional; disposition compares the
        /// owner's affiliation with the entity's affiliation through the entity manager.
        /// </summary>
        internal bool bCanAffectEntity(Entity _entity, EntityDataEnums.DispositionPreset _dispositionPreset, bool _bPerformRaycastHit = false, bool _bCheckDisposition = true)
        {
            try
            {
                if (_entity == null || _entity.DataSheetInstance == null || _entity.bDestroyed)
                {
                    return false;
                }
                if (m_abilityUsageData.TargetingData.m_bDontAffectOwner && m_ownerEntity == _entity)
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            // The raycast is only made when requested, because bIsHitAllowed casts a physics ray.
            bool bRaycastSucceeded = !_bPerformRaycastHit || bIsHitAllowed(_entity.SubComponent<EntityEffectHandler>());
            bool bDispositionMatch = !_bCheckDisposition || EntityDispositionHelper.bDispositionPresetHasFlag(_dispositionPreset, MonoBehaviourSingleton<EntityManager>.Instance.
                eGetEntityDisposition(m_eOwnerAffiliation, _entity.DataSheetInstance.eAffiliation));

            return bRaycastSucceeded && bDispositionMatch;
        }

        /// <summary>
        /// With KeepFirstTarget, a chosen target is kept unless _bForce is set. Otherwise the
        /// closest non-static entity wins by squared distance. Static entities are considered only
        /// when there is no non-static one, and interactables only when there are no entities at
        /// all. Microprops are never candidates. For example, a non-static entity at squared
        /// distance 25 beats a static one at 4.
        /// </summary>
        private IEntityEffectHandler UpdateClosestAffectedTarget(bool _bForce = false)
        {
            if (!_bForce && m_abilityUsageData.TargetingData.m_bKeepFirstTarget && m_closestAffectedTarget != null)
            {
                return m_closestAffectedTarget;
            }

            int iClosestIndex = -1;
            float fClosestDistance = Mathf.Infinity;

            // Sorts non-static entities before static ones, since false compares below true.
            // List.Sort is not stable, so the order within each half may change.
            m_liAffectedEntities.Sort((x, y) => x.DataSheetInstance.bIsStaticEntity.CompareTo(y.DataSheetInstance.bIsStaticEntity));

            // FindLastIndex returns -1 when no entity is non-static, making the count zero so only
            // the static loop runs.
            int iNonStaticsEntities = m_liAffectedEntities.FindLastIndex(x => !x.DataSheetInstance.bIsStaticEntity) + 1;

            IEntityEffectHandler newClosestAffectedTarget = null;
            
            for (int i = 0; i < iNonStaticsEntities; ++i)
            {
                if (bIsACloserB(m_liAffectedEntities[i].transform, ref fClosestDistance))
                {
                    iClosestIndex = i;
                }
            }

            // An index of -1 means the non-static pass found nothing, so fClosestDistance is still
            // infinity for the static pass.
            if (iClosestIndex == -1)
            {
                for (int i = iNonStaticsEntities; i < m_liAffectedEntities.Count; ++i)
                {
                    if (bIsACloserB(m_liAffectedEntities[i].transform, ref fClosestDistance))
                    {
                        iClosestIndex = i;
                    }
                }
            }

            if (iClosestIndex >= 0)
            {
                newClosestAffectedTarget = m_liAffectedEntities[iClosestIndex].SubComponent<EntityEffectHandler>();
            }
            else
            {
                for (int i = 0; i < m_liAffectedInteractables.Count; ++i)
                {
                    if (bIsACloserB(m_liAffectedInteractables[i].transform, ref fClosestDistance))
                    {
                        iClosestIndex = i;
                    }
                }

                if (iClosestIndex >= 0)
                {
                    newClosestAffectedTarget = m_liAffectedInteractables[iClosestIndex];
                }
            }

            SetClosestAffectedTarget(newClosestAffectedTarget);
            return m_closestAffectedTarget;
        }

        /// <summary>
        /// Acts only when the reference changes. The previous target's continuous groups are
        /// removed through the group with AreaChangedTarget, and the new one receives all groups of
        /// m_eCurrentActivationTiming. Passing the current target again applies nothing.
        /// </summary>
        private void SetClosestAffectedTarget(IEntityEffectHandler _closestAffectedTarget)
        {
            if (!ReferenceEquals(m_closestAffectedTarget, _closestAffectedTarget))
            {
                if (m_closestAffectedTarget != null)
                {
                    m_areaGroup.TryRemoveContinuousEffectGroupsFromTarget(m_closestAffectedTarget, new AbilityAreaStopData(AbilityAreaStopReason.AreaChangedTarget));
                }

                m_closestAffectedTarget = _closestAffectedTarget;

                if (m_closestAffectedTarget != null)
                {
                    ApplyAllEffectGroupsToTarget(m_closestAffectedTarget, m_eCurrentActivationTiming);
                }
            }
        }

        /// <summary>
        /// Compares squared distances from this area's position, which avoids square roots; true
        /// when A is strictly nearer.
        /// </summary>
        private bool bIsACloserB(Transform _transformA, Transform _transformB)
        {
            return Vector3.SqrMagnitude(_transformA.position - transform.position) <
                Vector3.SqrMagnitude(_transformB.position - transform.position);
        }

        /// <summary>
        /// Keeps a running minimum. The strict less-than lets ties keep the earlier index.
        /// </summary>
        private bool bIsACloserB(Transform _transform, ref float _fClosestDistance)
        {
            float fSqrDistance = Vector3.SqrMagnitude(_transform.position - transform.position);

            if (fSqrDistance < _fClosestDistance)
            {
                _fClosestDistance = fSqrDistance;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sounds and VFX start now, but effects wait for DoStartArea. m_bInStartingProcess marks
        /// the window in which a continuous-ability finish must be deferred.
        /// </summary>
        private void StartArea()
        {
            m_bInStartingProcess = true;
            m_bDelaying = false;
            m_bStartedPreviewDuringDelay = false;
            m_collision.Initialize(m_areaData);

            TryPlaySfx(m_areaData.SfxOnStart, false, m_areaData.Audio3dSettings);
            // Only the looping sound is kept, so StopArea can stop it; the one-shot start sound is
            // not tracked.
            m_sfxWhileActive = TryPlaySfx(m_areaData.SfxWhileActive, true, m_areaData.Audio3dSettings);
            GameplayVFXHelper.SpawnParticleSystem(m_areaData.VfxOnStart, transform);
            m_vfxWhileActive = GameplayVFXHelper.SpawnParticleSystem(m_areaData.VfxWhileActive, transform);

            this.StartCoroutine(ref m_coroWaitForFixedUpdate, coroStartAfterFixedUpdate(), true);
        }

        /// <summary>
        /// Waits for the end of this frame and then a fixed update. By then a physics step has run
        /// since m_collision.Initialize, so DoStartArea sees the targets already inside the area.
        /// </summary>
        private IEnumerator coroStartAfterFixedUpdate()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();

            DoStartArea();
        }

        /// <summary>
        /// Listeners are added only now and removed in StopArea. DoStartArea marks the area
        /// started, initializes movement and applies start effects. It then handles a continuous
        /// finish deferred during the start process, or ends an Instant area.
        /// </summary>
        private void DoStartArea()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityTargetableConditionStateChangedEvent>(OnEntityTargetableConditionStateChanged);
            MicroPropManager.s_onMicroPropUnregistered += OnMicroPropUnregistered;
            InteractableEffectHandler.s_onInteractableEffectHandlerDisabled += OnInteractableDisabled;

            m_coroWaitForFixedUpdate = null;
            m_bStarted = true;

            m_movement.Initialize(m_abilityUsageData.TargetingData.m_eTargetingType, m_areaData, m_vfxWhileActive);
            ApplyEffectGroupsOnStart();

            // Applying start effects can stop the area, for example with
            // bStopAfterFirstActivation. StopArea has then already disposed state, so nothing
            // below may run.
            if (!m_bStarted)
            {
                return;
            }

            m_bInStartingProcess = false;
            if (m_bContinuousAbilityStoppedDuringStartProcess)
            {
                StopArea(m_stopByContinuousAbilityFinishData);
            }
            else if (m_areaData.eDuration == AbilityAreaData.Duration.Instant)
            {
                StopArea(new AbilityAreaStopData(AbilityAreaStopReason.LifeTimeExpired));
            }
        }

        /// <summary>
        /// Only props inside this area's collision and still tracked count as exits; any other
        /// unregistration is ignored.
        /// </summary>
        private void OnMicroPropUnregistered(MicroProp _microProp)
        {
            if (!m_collision.bAreaContainsMicroprop(_microProp))
            {
                return;
            }

            if (m_liAffectedMicroProps.Contains(_microProp))
            {
                OnAffectableMicroPropExitedArea(_microProp, new AbilityAreaStopData(AbilityAreaStopReason.EntityTargetableConditionChanged));
            }
        }

        /// <summary>
        /// The same filter as for microprops: only tracked interactables inside this area's
        /// collision are removed.
        /// </summary>
        private void OnInteractableDisabled(InteractableEffectHandler _effectHandler)
        {
            if (!m_collision.bAreaContainsInteractable(_effectHandler))
            {
                return;
            }

            if (m_liAffectedInteractables.Contains(_effectHandler))
            {
                OnAffectableInteractableExitedArea(_effectHandler, new AbilityAreaStopData(AbilityAreaStopReason.EntityTargetableConditionChanged));
            }
        }

        /// <summary>
        /// The movement list is updated for every entity, inside or not. Tracking changes only for
        /// entities inside the collision. An entity that became eligible enters, and one that lost
        /// eligibility exits. Eligibility here skips the raycast.
        /// </summary>
        private void OnEntityTargetableConditionStateChanged(EntityTargetableConditionStateChangedEvent _event)
        {
            if (!m_bStarted)
            {
                return;
            }

            bool bCanAffectEntity = this.bCanAffectEntity(_event.m_entitySender, m_abilityUsageData.TargetingData.m_eAffectedDispositions, false);
            
            m_movement.UpdateMoveTargetList(_event.m_entitySender, bCanAffectEntity);

            if (!m_collision.bAreaContainsEntity(_event.m_entitySender))
            {
                return;
            }

            bool bIsAffectedEntity = m_liAffectedEntities.Contains(_event.m_entitySender);
            if (bCanAffectEntity != bIsAffectedEntity)
            {
                if (bCanAffectEntity)
                {
                    OnAffectableEntityEnteredArea(_event.m_entitySender);
                }
                else
                {
                    OnAffectableEntityExitedArea(_event.m_entitySender, new AbilityAreaStopData(AbilityAreaStopReason.EntityTargetableConditionChanged));
                }
            }
        }

        /// <summary>
        /// Teardown order matters. m_bStarted is cleared before targets are removed, so in
        /// closest-only mode the exit handlers strip continuous effects instead of choosing a new
        /// closest target. Singleton lookups use ?. so a missing manager instance does not
        /// interrupt the teardown.
        /// </summary>
        internal void StopArea(AbilityAreaStopData _stopData)
        {
            TryStopLoopSfx(m_sfxWhileActive);
            TryPlaySfx(m_areaData.SfxOnEnd, false, m_areaData.Audio3dSettings);
            GameplayVFXHelper.SpawnParticleSystem(m_areaData.VfxOnEnd, transform);
            GameplayVFXHelper.RecycleParticleSystem(ref m_vfxAreaPreviewDuringDelay);
            GameplayVFXHelper.RecycleParticleSystem(ref m_vfxWhileActive);
            GameplayVFXHelper.RecycleParticleSystem(ref m_vfxWhileAtEndRadius);

            m_movement.OnAreaStop();
            m_collision.OnAreaStop();

            MicroPropManager.s_onMicroPropUnregistered -= OnMicroPropUnregistered;
            InteractableEffectHandler.s_onInteractableEffectHandlerDisabled -= OnInteractableDisabled;
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.RemoveListener<EntityTargetableConditionStateChangedEvent>(OnEntityTargetableConditionStateChanged);

            m_bStarted = false;

            // Runs while m_areaGroup and the lists are still set, since the exit handlers need
            // both; Dispose clears them afterward.
            RemoveAffectedTargetsFromArea(_stopData);

            MonoBehaviourSingleton<AbilityAreaManager>.Instance?.OnAbilityAreaStopped(this);

            if (m_bAddedOwnerDestroyDependency)
            {
                m_ownerEntity.RemoveDestroyDependency(this);
                m_bAddedOwnerDestroyDependency = false;
            }

            // Also reached by non-continuous areas with a handler, but only continuous ones
            // subscribed in Activate.
            if (m_bIsContinuous && m_ownerAbilityHandler != null)
            {
                m_ownerAbilityHandler.OnFinishedAbility -= OnContinuousAbilityFinished;
            }

            Dispose();

            // World areas stay in the scene instead of being returned to the pool.
            if (!m_bWorldAbilityArea)
            {
                UnityObjectPooler.Recycle<AbilityAreaObject>(m_abilityConstants.AbilityAreaPrefab, this);
            }
        }

        /// <summary>
        /// Clears per-use references and flags so a pooled instance starts fresh at the next
        /// SetData. The active and delay timers are reset there instead. It also releases this
        /// area's dependency on the usage data.
        /// </summary>
        private void Dispose()
        {
            m_hitBlockingMask = default;
            m_areaGroup = null;
            m_sfxWhileActive = null;
            m_vfxWhileActive = null;
            m_vfxWhileAtEndRadius = null;
            m_coroWaitForFixedUpdate = null;
            m_liAffectedEntities.Clear();
            m_liAffectedMicroProps.Clear();
            m_liAffectedInteractables.Clear();
            m_closestAffectedTarget = null;
            m_firstAffectedTarget = null;
            m_ownerAbilityHandler = null;
            m_ownerEntity = null;
            m_liAbilityEffectGroupData = null;
            m_abilityUsageData.RemoveDependency(this);
            m_abilityUsageData = null;
            m_fTimeSinceLastTick = 0.0f;
            m_bInStartingProcess = false;
            m_bContinuousAbilityStoppedDuringStartProcess = false;
            m_vfxAreaPreviewDuringDelay = null;
        }

        /// <summary>
        /// Before start, the first target tracks the nearest entrant. Targets entering then are
        /// only recorded, because effects reach them through ApplyEffectGroupsOnStart.
        /// </summary>
        internal void OnAffectableEntityEnteredArea(Entity _entityEntered)
        {
            if (m_firstAffectedTarget == null || (!m_bStarted && bIsACloserB(_entityEntered.transform, m_firstAffectedTarget.tGetTransform())))
            {
                m_firstAffectedTarget = _entityEntered.SubComponent<EntityEffectHandler>();
            }

            m_liAffectedEntities.Add(_entityEntered);

            m_movement.OnAffectableEntityEnteredArea(_entityEntered);

            OnAffectableTargetEnteredArea(_entityEntered.SubComponent<EntityEffectHandler>(), true);
        }

        /// <summary>
        /// Microprops do not take part in first-target or movement tracking and never trigger a
        /// closest-target update.
        /// </summary>
        internal void OnAffectableMicroPropEnteredArea(MicroProp _propEntered)
        {
            m_liAffectedMicroProps.Add(_propEntered);
            OnAffectableTargetEnteredArea(_propEntered, false);
        }

        internal void OnAffectableInteractableEnteredArea(InteractableEffectHandler _interactableEffectHandler)
        {
            m_liAffectedInteractables.Add(_interactableEffectHandler);
            OnAffectableTargetEnteredArea(_interactableEffectHandler, false);
        }

        /// <summary>
        /// Before start this does nothing beyond the list entry already made;
        /// m_eCurrentActivationTiming is set to OnEnter so a closest-target change applies enter
        /// effects.
        /// </summary>
        private void OnAffectableTargetEnteredArea(IEntityEffectHandler _IEffectHandler, bool _bTryUpdateClosest)
        {
            if (m_bStarted)
            {
                m_eCurrentActivationTiming = AbilityEffectGroupData.ActivationTiming.OnEnter;
                OnAffectableTargetEnteredAreaGroup(_IEffectHandler, _bTryUpdateClosest);
            }
        }

        private void OnAffectableTargetEnteredAreaGroup(IEntityEffectHandler _IEffectHandler, bool _bTryUpdateClosest)
        {
            // The group reports whether the handler newly entered any area of the group. A handler
            // already inside a sibling area is skipped unless the area data allows applying within
            // the same group.
            if (!m_areaGroup.bOnEffectHandlerEnteredAreaOfGroup(_IEffectHandler)
                && !m_areaData.bApplyEffectsWithinSameGroup)
            {
                return;
            }

            // In closest-only mode an entrant only triggers a recompute of the closest target, and
            // only for entities. A new closest target gets effects through
            // SetClosestAffectedTarget.
            if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
            {
                if (_bTryUpdateClosest)
                {
                    UpdateClosestAffectedTarget();
                }
            }
            else
            {
                ApplyAllEffectGroupsToTarget(_IEffectHandler, m_eCurrentActivationTiming);
            }
        }

        /// <summary>
        /// Untracked entities are ignored. OnExit groups apply only for the TargetExitedArea
        /// reason, not for stops or condition changes. Group-level cleanup runs only when the
        /// handler has left every area of the group.
        /// </summary>
        internal void OnAffectableEntityExitedArea(Entity _entityExited, AbilityAreaStopData _stopData)
        {
            if (m_liAffectedEntities.Remove(_entityExited))
            {
                m_movement.OnAffectableEntityExitedArea(_entityExited);

                EntityEffectHandler entityHandler = _entityExited.SubComponent<EntityEffectHandler>();
                if (_stopData.m_abilityAreaStopReason == AbilityAreaStopReason.TargetExitedArea)
                {
                    ApplyAllEffectGroupsToTarget(entityHandler, AbilityEffectGroupData.ActivationTiming.OnExit);
                }

                if (m_areaGroup.bOnEffectHandlerExitedAreaOfGroup(entityHandler))
                {
                    OnAffectableEntityExitedAreaGroup(entityHandler, _stopData);
                }
            }
        }

        /// <summary>
        /// In closest-only mode while running, the closest target is recomputed. The recompute is
        /// forced when the leaver was the closest, so KeepFirstTarget cannot hold on to it.
        /// Otherwise its continuous groups are removed. Its ability line is recycled either way.
        /// </summary>
        private void OnAffectableEntityExitedAreaGroup(EntityEffectHandler _entityExited, AbilityAreaStopData _stopData)
        {
            if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly && m_bStarted)
            {
                UpdateClosestAffectedTarget(ReferenceEquals(_entityExited, m_closestAffectedTarget));
            }
            else
            {
                m_areaGroup.TryRemoveContinuousEffectGroupsFromTarget(_entityExited, _stopData);
            }
            TryDestroyAbilityLine(_entityExited);
        }

        internal void OnAffectableMicroPropExitedArea(MicroProp _propExited, AbilityAreaStopData _stopData)
        {
            // Removal from the list must succeed before the group is notified, so a duplicate exit
            // does not decrement the group twice.
            if (m_liAffectedMicroProps.Remove(_propExited) && m_areaGroup.bOnEffectHandlerExitedAreaOfGroup(_propExited))
            {
                OnAffectableMicroPropExitedAreaGroup(_propExited, _stopData);
            }
        }

        private void OnAffectableMicroPropExitedAreaGroup(MicroProp _propExited, AbilityAreaStopData _stopData)
        {
            // In closest-only mode a microprop never receives effects, since
            // UpdateClosestAffectedTarget does not consider microprops, so there is nothing to
            // remove.
            if (!m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
            {
                m_areaGroup.TryRemoveContinuousEffectGroupsFromTarget(_propExited, _stopData);
            }
        }

        internal void OnAffectableInteractableExitedArea(InteractableEffectHandler _effectHandler, AbilityAreaStopData _stopData)
        {
            if (m_liAffectedInteractables.Remove(_effectHandler) && m_areaGroup.bOnEffectHandlerExitedAreaOfGroup(_effectHandler))
            {
                OnAffectableInteractableExitedAreaGroup(_effectHandler, _stopData);
            }
        }

        /// <summary>
        /// Mirrors the entity case without ability lines, which are only created for entity
        /// targets.
        /// </summary>
        private void OnAffectableInteractableExitedAreaGroup(InteractableEffectHandler _interactableExited, AbilityAreaStopData _stopData)
        {
            if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly && m_bStarted)
            {
                UpdateClosestAffectedTarget(ReferenceEquals(_interactableExited, m_closestAffectedTarget));
            }
            else
            {
                m_areaGroup.TryRemoveContinuousEffectGroupsFromTarget(_interactableExited, _stopData);
            }
        }

        /// <summary>
        /// The combined timing lets each target already inside receive its start, enter and
        /// continuous groups in one pass. When targets exist, they are processed and the method
        /// returns. Targetless groups without an application delay apply only when targets are
        /// ignored or none are inside.
        /// </summary>
        private void ApplyEffectGroupsOnStart()
        {
            m_eCurrentActivationTiming = AbilityEffectGroupData.ActivationTiming.Continuous | AbilityEffectGroupData.ActivationTiming.OnEnter | AbilityEffectGroupData.ActivationTiming.OnStart;

            bool bIgnoreTargets = m_areaData.bIgnoreTargets;
            if (!bIgnoreTargets)
            {
                if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
                {
                    UpdateClosestAffectedTarget();
                }

                if (m_liAffectedEntities.Count > 0 || m_liAffectedMicroProps.Count > 0 || m_liAffectedInteractables.Count > 0)
                {
                    // Each call also registers the target with the group. Iteration runs backwards
                    // and checks m_bStarted, because an application can stop the area, and
                    // StopArea then clears these lists.
                    for (int i = m_liAffectedEntities.Count - 1; i >= 0 && m_bStarted; --i)
                    {
                        OnAffectableTargetEnteredAreaGroup(m_liAffectedEntities[i].SubComponent<EntityEffectHandler>(), false);
                    }

                    for (int i = m_liAffectedMicroProps.Count - 1; i >= 0 && m_bStarted; --i)
                    {
                        OnAffectableTargetEnteredAreaGroup(m_liAffectedMicroProps[i], false);
                    }

                    for (int i = m_liAffectedInteractables.Count - 1; i >= 0 && m_bStarted; --i)
                    {
                        OnAffectableTargetEnteredAreaGroup(m_liAffectedInteractables[i], false);
                    }

                    return;
                }
            }

            if (m_liAbilityEffectGroupData != null)
            {
                for (int i = 0; i < m_liAbilityEffectGroupData.Count; ++i)
                {
                    AbilityEffectGroupData effectGroupData = m_liAbilityEffectGroupData[i];

                    // Only groups flagged to apply without a target and with no application delay
                    // are used here.
                    if (effectGroupData.fApplicationDelay <= 0.0f && effectGroupData.EffectGroup.bApplyWithoutTarget)
                    {
                        ApplyNonTargetEffectGroup(effectGroupData, m_eCurrentActivationTiming);
                    }
                }
            }
        }

        /// <summary>
        /// Used for finish, cancel and interrupt. The timing is stored first, so a closest-target
        /// change inside UpdateClosestAffectedTarget applies this timing. When the closest target
        /// is unchanged, it gets the timing explicitly, since SetClosestAffectedTarget applies
        /// nothing on the same reference.
        /// </summary>
        private void ApplyEffectGroupsOfTiming(AbilityEffectGroupData.ActivationTiming _eActivationTiming)
        {
            m_eCurrentActivationTiming = _eActivationTiming;

            bool bIgnoreTargets = m_areaData.bIgnoreTargets;
            if (!bIgnoreTargets)
            {
                if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
                {
                    IEntityEffectHandler previousClosestTarget = m_closestAffectedTarget;
                    if (ReferenceEquals(previousClosestTarget, UpdateClosestAffectedTarget()))
                    {
                        ApplyAllEffectGroupsToTarget(previousClosestTarget, m_eCurrentActivationTiming);
                    }
                }

                if (m_liAffectedEntities.Count > 0 || m_liAffectedMicroProps.Count > 0 || m_liAffectedInteractables.Count > 0)
                {
                    // Only non-closest mode returns after the targets. In closest-only mode
                    // execution falls through, so targetless groups apply as well.
                    if (!m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
                    {
                        for (int i = m_liAffectedEntities.Count - 1; i >= 0; --i)
                        {
                            ApplyAllEffectGroupsToTarget(m_liAffectedEntities[i].SubComponent<EntityEffectHandler>(), m_eCurrentActivationTiming);
                        }

                        for (int i = m_liAffectedMicroProps.Count - 1; i >= 0; --i)
                        {
                            ApplyAllEffectGroupsToTarget(m_liAffectedMicroProps[i], m_eCurrentActivationTiming);
                        }

                        for (int i = m_liAffectedInteractables.Count - 1; i >= 0; --i)
                        {
                            ApplyAllEffectGroupsToTarget(m_liAffectedInteractables[i], m_eCurrentActivationTiming);
                        }

                        return;
                    }
                }
            }

            if (m_liAbilityEffectGroupData != null)
            {
                for (int i = 0; i < m_liAbilityEffectGroupData.Count; ++i)
                {
                    AbilityEffectGroupData effectGroupData = m_liAbilityEffectGroupData[i];

                    if (effectGroupData.fApplicationDelay <= 0.0f && effectGroupData.EffectGroup.bApplyWithoutTarget)
                    {
                        ApplyNonTargetEffectGroup(effectGroupData, m_eCurrentActivationTiming);
                    }
                }
            }
        }

        /// <summary>
        /// Groups with an application delay are skipped here. ApplyEffectGroupToTarget filters the
        /// rest by timing. With bStopAfterFirstActivation, the area stops after the first target
        /// that passes the guards, even if no group matched the timing.
        /// </summary>
        private void ApplyAllEffectGroupsToTarget(IEntityEffectHandler _IEffectHandler, AbilityEffectGroupData.ActivationTiming _eActivationTiming)
        {
            if (_IEffectHandler == null || m_liAbilityEffectGroupData == null || m_areaData.bIgnoreTargets || !bIsHitAllowed(_IEffectHandler))
            {
                return;
            }

            // The line is created before the groups apply;
            // TryCreateAbilityLineToAffectedEffectHandler itself ignores non-entity targets and
            // duplicates.
            TryCreateAbilityLineToAffectedEffectHandler(_IEffectHandler);

            for (int i = 0; i < m_liAbilityEffectGroupData.Count; ++i)
            {
                AbilityEffectGroupData effectGroupData = m_liAbilityEffectGroupData[i];

                if (effectGroupData.fApplicationDelay <= 0.0f)
                {
                    ApplyEffectGroupToTarget(_IEffectHandler, effectGroupData, _eActivationTiming);
                }
            }

            if (m_areaData.bStopAfterFirstActivation)
            {
                StopArea(new AbilityAreaStopData(AbilityAreaStopReason.StoppedAfterFirstActivation));
            }
        }

        /// <summary>
        /// Microprops skip line of sight. For other targets, a ray runs from the collision origin
        /// toward the target's visual center, and hits are walked nearest first. A wall or obstacle
        /// blocks. Reaching the target allows the hit. Another entity blocks unless the area hits
        /// through entities. If no hit decides, the hit is allowed.
        /// </summary>
        internal bool bIsHitAllowed(IEntityEffectHandler _IEffectHandler)
        {
            if (_IEffectHandler.eEffectHandlerType == IEntityEffectHandler.EntityEffectHandlerType.Microprop)
            {
                return true;
            }

            Vector3 v3AreaToEffectHandler = _IEffectHandler.tGetVisualCenterAnchor().position - m_collision.transform.position;
            Debug.DrawLine(m_collision.transform.position, _IEffectHandler.tGetVisualCenterAnchor().position, Color.blue, 3.0f);

            // Walls and obstacles appear in the hits only if m_hitBlockingMask includes them, so
            // the hit-through flags take effect by leaving those layers out. Triggers are ignored.
            int iHits = Physics.RaycastNonAlloc(m_collision.transform.position, v3AreaToEffectHandler.normalized, s_arBlockingMaskHits, fGetRaycastLength(v3AreaToEffectHandler), m_hitBlockingMask, QueryTriggerInteraction.Ignore);

            if (iHits == 0)
            {
                return true;
            }

            (float fDistance, int iHitIndex)[] asortedHits = GetHitsArraySortedByDistanceWithIndexes(iHits);

            for (int i = 0; i < asortedHits.Length; ++i)
            {
                RaycastHit hit = s_arBlockingMaskHits[asortedHits[i].iHitIndex];

                if (bObjectIsOnLayer(hit.collider.gameObject.layer, GameConstants.GameConstants.Instance.EntityConstants.WallLayer))
                {
                    // always block walls
                    return false;
                }

                if (bObjectIsOnLayer(hit.collider.gameObject.layer, GameConstants.GameConstants.Instance.EntityConstants.ObstacleLayer))
                {
                    // always block obstacles
                    return false;
                }

                // Hits on entity layers are resolved to an effect handler, either through the
                // entity's collision handler or as an interactable, and compared by reference with
                // the target.
                if (bObjectIsOnMask(hit.collider.gameObject.layer))
                {
                    IEntityEffectHandler hitEffectHandler = null;

                    if (hit.collider.TryGetComponent(out EntityCollisionHandler _collisionHandler))
                    {
                        hitEffectHandler = _collisionHandler.Entity.SubComponent<EntityEffectHandler>();
                    }
                    else if (hit.collider.TryGetComponent(out InteractableEffectHandler _interactableEffectHandler))
                    {
                        hitEffectHandler = _interactableEffectHandler;
                    }

                    if (ReferenceEquals(hitEffectHandler, _IEffectHandler))
                    {
                        return true;
                    }
                    else if (!m_areaData.bHitThroughEntities)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Tests the layer's bit in the mask. For example, with layers 8 and 9 in the mask, OR-ing
        /// layer 9 leaves the mask unchanged, so the result is true.
        /// </summary>
        private bool bObjectIsOnMask(int layer)
        {
            return m_hitEntitiesBlockingMask == (m_hitEntitiesBlockingMask | (1 << layer));
        }

        private bool bObjectIsOnLayer(int _iLayer, LayerMask _layerMask)
        {
            return _iLayer == iGetLayerMaskNumber(_layerMask);
        }

        /// <summary>
        /// The ray reaches 2 units past the shape radius, or past the target distance when the
        /// radius is 0. For example, radius 5 gives 7, and radius 0 with a target 3 away gives 5.
        /// </summary>
        private float fGetRaycastLength(Vector3 _v3AreaToEffectHandler)
        {
            float fLength = m_areaData.AreaShape.fGetRadius();
            if (fLength == 0.0f)
            {
                fLength = _v3AreaToEffectHandler.magnitude;
            }

            fLength += 2.0f;
            return fLength;
        }

        /// <summary>
        /// One buffer of 16 results is shared by every instance. RaycastNonAlloc drops hits beyond
        /// 16, and the results must be read before the next raycast refills it.
        /// </summary>
        private static RaycastHit[] s_arBlockingMaskHits = new RaycastHit[16];
        /// <summary>
        /// True when the group's timing flags share any bit with the requested ones. For example,
        /// OnEnter|OnFinish against Continuous|OnEnter|OnStart matches on OnEnter.
        /// </summary>
        public bool bHasTiming(AbilityEffectGroupData _effectGroupData, AbilityEffectGroupData.ActivationTiming _eActivationTiming)
        {
            return (_effectGroupData.eActivationTiming & _eActivationTiming) != AbilityEffectGroupData.ActivationTiming.None;
        }

        /// <summary>
        /// Allocates a fresh array of iHits entries on each call. Item2 keeps each hit's index into
        /// the shared buffer after sorting.
        /// </summary>
        private (float, int)[] GetHitsArraySortedByDistanceWithIndexes(int iHits)
        {
            (float, int)[] hits = new (float, int)[iHits];
            for (int i = 0; i < iHits; ++i)
            {
                // Sorting uses the distance along the ray to each hit point.
                hits[i] = (s_arBlockingMaskHits[i].distance, i);
            }

            // Sorts ascending by hit distance, because RaycastNonAlloc does not return hits in
            // order.
            System.Array.Sort(hits, (x, y) => x.Item1.CompareTo(y.Item1));
            
            return hits;
        }

        /// <summary>
        /// A duration of 0 is passed when the group does not override its duration. The returned
        /// instance goes to the group, which may cache it so
        /// TryRemoveContinuousEffectGroupsFromTarget can remove it later.
        /// </summary>
        private void ApplyEffectGroupToTarget(IEntityEffectHandler _IEffectHandler, AbilityEffectGroupData _effectGroupData, AbilityEffectGroupData.ActivationTiming _eActivationTiming)
        {
            if (!bHasTiming(_effectGroupData, _eActivationTiming))
            {
                return;
            }

            EffectGroup.EntityEffectGroup effectGroupInstance = _IEffectHandler.TryApplyEffectGroup(_effectGroupData.EffectGroup, m_originalOwnerEntity, 
            m_ownerEntity, this, false, false, _effectGroupData.bOverrideDuration ? _effectGroupData.fDurationOverride : 0.0f, 
            _effectGroupData.liChildEffectGroups, _effectGroupData.bOverrideDurationType, _effectGroupData.eDurationTypeOverride);
            m_areaGroup.TryCacheContinuousEffectGroupInstance(_IEffectHandler, effectGroupInstance);
        }

        /// <summary>
        /// A one-shot application with no target. The group is instantiated and applied with a null
        /// target. Its children are applied the same way, then it is removed at the current time
        /// and disposed.
        /// </summary>
        private void ApplyNonTargetEffectGroup(AbilityEffectGroupData _effectGroupData, AbilityEffectGroupData.ActivationTiming _eActivationTiming)
        {
            if (!bHasTiming(_effectGroupData, _eActivationTiming))
            {
                return;
            }

            EffectGroup.EntityEffectGroup effectGroupInstance = EffectGroup.EntityEffectGroup.InstantiateEffectGroup(_effectGroupData.EffectGroup);

            if (_effectGroupData.bOverrideDuration)
            {
                effectGroupInstance.SetDuration(_effectGroupData.fDurationOverride);
            }

            EffectGroup.EntityEffectGroupApplicationData applicationData = new EffectGroup.EntityEffectGroupApplicationData(
                m_originalOwnerEntity, m_ownerEntity, null, this, false, false, _effectGroupData.liChildEffectGroups
            );
            effectGroupInstance.ApplyToTarget(applicationData);
            TryApplyNonTargetChildEffectGroups(applicationData);

            EffectGroup.EntityEffectRemovalData removalData = new EffectGroup.EntityEffectRemovalData(Time.time);
            effectGroupInstance.RemoveFromTarget(removalData);
            effectGroupInstance.Dispose();
        }

        /// <summary>
        /// Each child gets its own application data without further children and is applied,
        /// removed and disposed immediately.
        /// </summary>
        private void TryApplyNonTargetChildEffectGroups(EffectGroup.EntityEffectGroupApplicationData _applicationData)
        {
            if (_applicationData.liChildEffectGroups == null)
            {
                return;
            }

            for (int i = 0; i < _applicationData.liChildEffectGroups.Count; i++)
            {
                EffectGroup.EntityEffectGroup instantiatedEffectGroup = EffectGroup.EntityEffectGroup.InstantiateEffectGroup(_applicationData.liChildEffectGroups[i]);
                
                EffectGroup.EntityEffectGroupApplicationData childApplicationData = new EffectGroup.EntityEffectGroupApplicationData(
                    _applicationData.EntityOriginalOwner, _applicationData.EntityOwner, null, this, false, false
                );
                instantiatedEffectGroup.ApplyToTarget(childApplicationData);

                EffectGroup.EntityEffectRemovalData removalData = new EffectGroup.EntityEffectRemovalData(Time.time);
                instantiatedEffectGroup.RemoveFromTarget(removalData);
                instantiatedEffectGroup.Dispose();
            }
        }

        /// <summary>
        /// The timing is set to Continuous. In closest-only mode only the recomputed closest target
        /// is ticked, and targetless groups are not. With tracked targets, each one is ticked.
        /// Without targets, or when targets are ignored, targetless groups are applied only if
        /// bCanApplyWithoutTargetOnTick is set.
        /// </summary>
        private void ApplyTickEffectGroups()
        {
            m_eCurrentActivationTiming = AbilityEffectGroupData.ActivationTiming.Continuous;

            bool bIgnoreTargets = m_areaData.bIgnoreTargets;
            if (!bIgnoreTargets)
            {
                if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
                {
                    UpdateClosestAffectedTarget();
                    ApplyTickEffectGroupsToTarget(m_closestAffectedTarget);
                    return;
                }

                if (m_liAffectedEntities.Count > 0 || m_liAffectedMicroProps.Count > 0 || m_liAffectedInteractables.Count > 0)
                {
                    for (int i = m_liAffectedEntities.Count - 1; i >= 0; --i)
                    {
                        ApplyTickEffectGroupsToTarget(m_liAffectedEntities[i].SubComponent<EntityEffectHandler>());
                    }

                    for (int i = m_liAffectedMicroProps.Count - 1; i >= 0; --i)
                    {
                        ApplyTickEffectGroupsToTarget(m_liAffectedMicroProps[i]);
                    }

                    for (int i = m_liAffectedInteractables.Count - 1; i >= 0; --i)
                    {
                        ApplyTickEffectGroupsToTarget(m_liAffectedInteractables[i]);
                    }

                    return;
                }
            }

            if (!m_areaData.bCanApplyWithoutTargetOnTick)
            {
                return;
            }

            for (int i = 0; i < m_liAbilityEffectGroupData.Count; ++i)
            {
                if (m_liAbilityEffectGroupData[i].EffectGroup.bApplyWithoutTarget)
                {
                    ApplyNonTargetEffectGroup(m_liAbilityEffectGroupData[i], AbilityEffectGroupData.ActivationTiming.Continuous);
                }
            }
        }

        /// <summary>
        /// The effective duration type comes from the override or the group. Continuous groups
        /// apply only while not yet cached for this target, so they apply once and are held, and
        /// Persistent groups are never applied on tick. Other types apply on every tick, except
        /// groups with an application delay.
        /// </summary>
        private void ApplyTickEffectGroupsToTarget(IEntityEffectHandler _IEffectHandler)
        {
            if (_IEffectHandler == null || !bIsHitAllowed(_IEffectHandler))
            {
                return;
            }

            for (int i = 0; i < m_liAbilityEffectGroupData.Count; ++i)
            {
                AbilityEffectGroupData effectGroupData = m_liAbilityEffectGroupData[i];

                EntityEffectDataEnums.DurationType eDurationType = effectGroupData.bOverrideDuration ? effectGroupData.eDurationTypeOverride : effectGroupData.EffectGroup.eDurationType;

                if (eDurationType != EntityEffectDataEnums.DurationType.Continuous || !bAlreadyCachedContinuousEffectGroups(_IEffectHandler, effectGroupData))
                {
                    if (effectGroupData.fApplicationDelay <= 0.0f && eDurationType != EntityEffectDataEnums.DurationType.Persistent)
                    {
                        ApplyEffectGroupToTarget(_IEffectHandler, effectGroupData, AbilityEffectGroupData.ActivationTiming.Continuous);
                    }
                }
            }
        }

        private bool bAlreadyCachedContinuousEffectGroups(IEntityEffectHandler _IEffectHandler, AbilityEffectGroupData _effectGroup)
        {
            return m_areaGroup.bIsAbilityEffectGroupDataCached(_IEffectHandler, _effectGroup.EffectGroup);
        }

        /// <summary>
        /// Iterates backwards because each exit handler removes its entry from the list being
        /// walked.
        /// </summary>
        private void RemoveAffectedTargetsFromArea(AbilityAreaStopData _stopData)
        {
            for (int i = m_liAffectedEntities.Count - 1; i >= 0; --i)
            {
                OnAffectableEntityExitedArea(m_liAffectedEntities[i], _stopData);
            }

            for (int i = m_liAffectedMicroProps.Count - 1; i >= 0; --i)
            {
                OnAffectableMicroPropExitedArea(m_liAffectedMicroProps[i], _stopData);
            }

            for (int i = m_liAffectedInteractables.Count - 1; i >= 0; --i)
            {
                OnAffectableInteractableExitedArea(m_liAffectedInteractables[i], _stopData);
            }
        }

        /// <summary>
        /// Returns null when no SFX helper exists. Looping sounds follow this transform, while
        /// one-shots play at the current pose. `as` passes null when the ability getter is not a
        /// ScriptableObject.
        /// </summary>
        private AutoRecycleAudioSource TryPlaySfx(AudioClipData _audioClipData, bool _bLoop, Audio3DSettings _audio3DSettings = null)
        {
            if (GameplaySFXHelper.Instance == null)
            {
                return null;
            }

            if (!_bLoop)
            {
                return GameplaySFXHelper.Instance.PlayOneShot(_audioClipData, transform.position, transform.rotation, _audio3DSettings,
                    m_abilityUsageData.IAbilityGetter as ScriptableObject);
            }

            return GameplaySFXHelper.Instance.PlayLoop(_audioClipData, transform.position, transform.rotation, transform, _audio3DSettings,
                m_abilityUsageData.IAbilityGetter as ScriptableObject);
        }

        private void TryStopLoopSfx(AutoRecycleAudioSource _sfx)
        {
            if (_sfx == null)
            {
                return;
            }

            _sfx.StopPlaying();
        }

        /// <summary>
        /// Lines are drawn only from an owner that has an ability VFX anchor to an entity target.
        /// In closest-only mode all existing lines are recycled first, so at most one line exists.
        /// A handler that already has a line gets no second one.
        /// </summary>
        private void TryCreateAbilityLineToAffectedEffectHandler(IEntityEffectHandler _iAffectedHandler)
        {
            if (m_areaData.AreaAbilityLine == null || m_ownerEntity == null || m_ownerEntity?.tUseAbilityVfxAnchor == null || _iAffectedHandler == null ||
                _iAffectedHandler?.tGetVisualCenterAnchor() == null)
            {
                return;
            }
            // always starting from owner, just have targeting anchor as target
            if (_iAffectedHandler.eEffectHandlerType != IEntityEffectHandler.EntityEffectHandlerType.Entity)
            {
                return;
            }

            if (m_abilityUsageData.TargetingData.m_bAffectClosestOnly)
            {
                DisposeAbilityLines();
            }

            if (m_liAbilityLines != null)
            {
                for (int i = 0; i < m_liAbilityLines.Count; ++i)
                {
                    if (ReferenceEquals(m_liAbilityLines[i].Item2, _iAffectedHandler))
                    {
                        return;
                    }
                }
            }

            // Lines come from the pool for the area's line prefab, spawn at the owner's anchor and
            // keep tracking both transforms after spawning.
            UnityObjectPool gsPool = UnityObjectPooler.GetPool(m_areaData.AreaAbilityLine, false);
            AbilityLine gsObj = gsPool.Spawn<AbilityLine>(m_ownerEntity.tUseAbilityVfxAnchor.position, m_ownerEntity.tUseAbilityVfxAnchor.rotation, null);
            gsObj.SetTransforms(m_ownerEntity.tUseAbilityVfxAnchor, _iAffectedHandler.tGetVisualCenterAnchor());
            gsObj.Initialize(gsPool);

            if (m_liAbilityLines == null)
            {
                m_liAbilityLines = new List<(AbilityLine, IEntityEffectHandler)>();
            }

            m_liAbilityLines.Add((gsObj, _iAffectedHandler));
        }

        /// <summary>
        /// Walks backwards because recycling removes list entries, and every line pointing at the
        /// handler is removed.
        /// </summary>
        private void TryDestroyAbilityLine(EntityEffectHandler _entityEffectHandler)
        {
            if (m_liAbilityLines == null)
            {
                return;
            }

            for (int i = m_liAbilityLines.Count - 1; i >= 0; --i)
            {
                if (ReferenceEquals(m_liAbilityLines[i].Item2, _entityEffectHandler))
                {
                    TryRecycleAbilityLine(i);
                }
            }
        }

        private void TryRecycleAbilityLine(int _iIndex)
        {
            if (m_liAbilityLines == null)
            {
                return;
            }

            m_liAbilityLines[_iIndex].Item1.Recycle();

            m_liAbilityLines.RemoveAt(_iIndex);
        }

        /// <summary>
        /// Recycles every line and empties the list, which stays allocated for reuse.
        /// </summary>
        private void DisposeAbilityLines()
        {
            if (m_liAbilityLines == null)
            {
                return;
            }

            for (int i = m_liAbilityLines.Count - 1; i >= 0; --i)
            {
                m_liAbilityLines[i].Item1.Recycle();
            }

            m_liAbilityLines.Clear();
        }
    }
}
