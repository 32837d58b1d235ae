/*
 * Runs one global ability cast for an owner entity from a handler that is reused between casts.
 * bSetData fills in a missing owner, target transform and target entity on the registration data
 * and places a per-handler room target object. InitStateMachine and then CastGlobalAbility must
 * run before OnUpdate, because both of those use the state machine without a null check. The state
 * machine calls back through the IAbilityHandler members to spawn a trajectory, projectile or
 * ability area at transforms resolved from the registration data. When the cast's usage data is
 * about to be disposed, the handler releases its registration data and hands itself back to
 * GlobalAbilityManager as available.
 */
using System;
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.GameConstants;
using ELLEDEX.EntityAbilities.Projectiles;
using static ELLEDEX.Entities.SubComponents.EntityAbilityHandler;
using ELLEDEX.EntityAbilities.GlobalAbilities.StateMachine;
using ELLEDEX.Entities.SubComponents;
using WelroRix.Singletons;
using LB_ObjectPooling.Unity;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine;
using UnityEngine.SceneManagement;

namespace ELLEDEX.EntityAbilities.GlobalAbilities
{
    [Serializable]
    public class GlobalAbilityHandler : IAbilityHandler, IDisposable
    {
        /// <summary>
        /// Created by the first InitStateMachine call and kept across casts.
        /// bInitializedStateMaschine reads its null state to tell whether any cast has been set up
        /// yet.
        /// </summary>
        GlobalAbilityHandlerStateMachine m_abilityStateMachine = default;
        GameConstants.AbilityConstants m_abilityConstants = default;
        /// <summary>
        /// Replaced on each bSetData and set to null on release. Members that dereference it
        /// without ?. may only run while a cast is registered.
        /// </summary>
        public GlobalAbilityRegistrationData AbilityRegistrationData { get; private set; } = default;
        public int iGlobalAbilityHandlerID { get; private set; } = default;

        /// <summary>
        /// Created once per handler, moved into GlobalAbilityManager's scene, reused across casts
        /// and destroyed only in Dispose. It also holds the floor-corrected point for airborne
        /// targets, so any later write to it also moves that point.
        /// </summary>
        public Transform tRoomTarget { get; private set; } = default;
        /// <summary>
        /// Last known target pose, used as the spawn pose for ability areas. OnUpdate refreshes it,
        /// and so does every ISetRoomTargetPosition call.
        /// </summary>
        Vector3 m_v3AbilityTargetPositionCache = default;
        Quaternion m_abilityTargetRotationCache = default;
        /// <summary>
        /// Usage data of the current cast. The handler subscribes to its pre-dispose event so it
        /// can release itself.
        /// </summary>
        AbilityUsageData m_abilityUsageData = default;

        bool m_bDisposed = default;

        public event GenericAbilityStateMachine<EntityAbilityHandler>.FinishedAbilityEvent OnFinishedAbility;

        public bool bInCastSequence { get; set; }
        /// <summary>
        /// False only for a continuous ability that is not channeled; any other ability counts as
        /// self-disposing. Only the ability base at index 0 is consulted.
        /// </summary>
        public bool bIsSelfDisposing => !AbilityRegistrationData.Ability.GetAbilityBase(0).ActivationData.bIsContinuousAbility 
            || (AbilityRegistrationData.Ability.GetAbilityBase(0).ActivationData.bIsContinuousAbility && AbilityRegistrationData.Ability.GetAbilityBase(0).ActivationData.m_bIsChanneled);
        bool bInitializedStateMaschine => m_abilityStateMachine != null;

        /// <summary>
        /// Only constants and the ID are fixed here; the cast data arrives later through bSetData,
        /// so one instance can serve many casts.
        /// </summary>
        public GlobalAbilityHandler(GameConstants.AbilityConstants _abilityConstants, int _iD)
        {
            m_abilityConstants = _abilityConstants;
            iGlobalAbilityHandlerID = _iD;
        }

        /// <summary>
        /// Reads the owner without a null guard, unlike GetOwnerEntity below, which returns null
        /// once the registration data has been released.
        /// </summary>
        public Entity GetOriginalOwner()
        {
            return AbilityRegistrationData.EntityOwner;
        }
        public Entity GetOwnerEntity()
        {
            return AbilityRegistrationData?.EntityOwner;
        }

        public Entity GetTargetEntity()
        {
            return AbilityRegistrationData?.EntityTarget;
        }

        /// <summary>
        /// The order matters. The room target must exist before the target transform is resolved,
        /// because an airborne target resolves to the room target. The target entity must be
        /// assigned before the initial room position is chosen, because that choice branches on
        /// EntityTarget. On failure the new registration data stays assigned and false is returned.
        /// </summary>
        internal bool bSetData(GlobalAbilityRegistrationData _registrationData)
        {
            AbilityRegistrationData = _registrationData;
            TryCreateRoomTarget();
    
            if (!bTryAssignOwnerEntity())
            {
                return false;
            }
            if (!bTryAssignTargetTransform())
            {
                return false;
            }

            // Runs on every path and copies the implementation-data target, even when it is null.
            AssignTargetEntity();

            SetInitialRoomTargetPosition();
                   
            m_bDisposed = false;
            return true;
        }
        void TryCreateRoomTarget()
        {
            if (tRoomTarget == null)
            {
                tRoomTarget = new GameObject("RoomTarget_GlobalAbilityHandler").transform;
                // Parenting it to the manager's scene ties its lifetime to that scene rather than
                // to whichever scene is active.
                SceneManager.MoveGameObjectToScene(tRoomTarget.gameObject, GlobalAbilityManager.Instance.gameObject.scene);
            }
        }
        void SetInitialRoomTargetPosition()
        {
            // AffectedEntity falls back to the owner when there is no target entity, and
            // AbilityAreaCenter reads the target transform assigned just before. Any other
            // location uses the owner's root position.
            Vector3 v3GetInitialRoomTargetPosition()
            {
                switch (AbilityRegistrationData.eTargetLocation)
                {
                    case GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AffectedEntity:
                        return AbilityRegistrationData.EntityTarget != null ? GetTargetLocationOfAffectedEntity(AbilityRegistrationData.EntityTarget).position : GetTargetLocationOfAffectedEntity(AbilityRegistrationData.EntityOwner).position;
                    case GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.EffectOwner:
                        return GetTargetLocationOfAffectedEntity(AbilityRegistrationData.EntityOwner).position;
                    case GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AbilityAreaCenter:
                        return AbilityRegistrationData.tTargetTransform.position;
                    default:
                        return AbilityRegistrationData.EntityOwner.transform.position;

                }              
            }
            Vector3 v3TargetPosition = v3GetInitialRoomTargetPosition();
            ISetRoomTargetPosition(v3TargetPosition);
        }
        /// <summary>
        /// Resolves an owner only when none was preset, choosing between the implementation-data
        /// owner and target by eAbilityOwner. If that yields null, bSetData fails.
        /// </summary>
        bool bTryAssignOwnerEntity()
        {
            if (AbilityRegistrationData.EntityOwner == null)
            {
                Entity eOwner = GetAbilityOwner();
                if (eOwner == null)
                {
                    Debug.LogError($"CastGlobalAbilityEffect {this}, which casts ability " +
                 $"{AbilityRegistrationData.Ability.GetAbilityBase(0)} did not have an owner. Aborting");
                    return false;
                }
                AbilityRegistrationData.SetOwnerEntity(eOwner);
            }
            return true;
        }
        void AssignTargetEntity()
        {
            AbilityRegistrationData.SetTargetEntity(AbilityRegistrationData.ImplementationDataEntityTarget);
        }
        /// <summary>
        /// Keeps a preset target transform and otherwise resolves one from eTargetLocation. A null
        /// result makes bSetData fail.
        /// </summary>
        bool bTryAssignTargetTransform()
        {
            if (AbilityRegistrationData.tTargetTransform == null)
            {
                Transform transform = tGetTargetTransformToAssign();
                if (transform == null)
                {
                    Debug.LogError($"CastGlobalAbilityEffect {this}, which casts ability " +
                $"{AbilityRegistrationData.Ability.GetAbilityBase(0)} did not have a target transform. Aborting");
                    return false;
                }
                AbilityRegistrationData.SetTargetTransform(transform);
            }
            return true;
        }
        /// <summary>
        /// Locations other than the three handled cases return null. For those, a target transform
        /// must already be on the registration data, or bSetData fails.
        /// </summary>
        Transform tGetTargetTransformToAssign()
        {
            switch (AbilityRegistrationData.eTargetLocation)
            {
                case GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AffectedEntity:
                    return GetTargetLocationOfAffectedEntity(AbilityRegistrationData.ImplementationDataEntityTarget);
                case GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.EffectOwner:
                    return GetTargetLocationOfAffectedEntity(AbilityRegistrationData.ImplementationDataEntityOwner);
                case GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AbilityAreaCenter:
                    return AbilityRegistrationData.ImplementationDataAbilityAreaCache?.transform;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the visual center anchor when the targeting data asks for the area on the target
        /// center, and the root transform otherwise. For an airborne entity that ignores the
        /// airborne offset, either choice is replaced by the floor point below it: an entity
        /// hovering 3 units up yields a transform at the floor hit.
        /// </summary>
        Transform GetTargetLocationOfAffectedEntity(Entity _entity)
        {
            if (_entity == null)
            {
                return null;
            }

            AbilityBase.AbilityTargetingData targetingData = AbilityRegistrationData.Ability.GetAbilityBase(0).TargetingData;

            Transform tTargetTransform = targetingData.m_bAreaOnTargetCenter ? _entity.tVisualCenterAnchor : _entity.transform;

            if (_entity.bIsAirborne && targetingData.m_bIgnoreAirbornePosOffset)
            {
                tTargetTransform = tGetYCorrectedTargetTransform(_entity);
            }
            return tTargetTransform;
        }

        /// <summary>
        /// Refreshes the floor hit first so the raycast position is current. It then writes that
        /// position into the shared room target and returns that transform rather than a new one.
        /// </summary>
        Transform tGetYCorrectedTargetTransform(Entity _entity)
        {
            EntityCollisionHandler collisionHandler = _entity.SubComponent<EntityCollisionHandler>();
            collisionHandler.RequestUpdateOfFloorHitInfo();
            tRoomTarget.position = collisionHandler.FloorHitData.m_v3RaycastHitPosition;
            return tRoomTarget;
        }

        Entity GetAbilityOwner()
        {
            switch (AbilityRegistrationData.eAbilityOwner)
            {
                case GlobalAbilityRegistrationData.GlobalAbilityOwner.EffectOwner:
                    return AbilityRegistrationData.ImplementationDataEntityOwner;
                case GlobalAbilityRegistrationData.GlobalAbilityOwner.AffectedEntity:
                    return AbilityRegistrationData.ImplementationDataEntityTarget;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the pose from tGetAbilityTarget. When that is null, the previous cache is kept, so
        /// areas spawn at the last known pose.
        /// </summary>
        internal void TryUpdateAbilityPositionAndRotation()
        {
            Transform tTarget = tGetAbilityTarget();
            if (tTarget == null)
            {
                return;
            }
            m_v3AbilityTargetPositionCache = tTarget.position;
            m_abilityTargetRotationCache = tTarget.rotation;
        }

        /// <summary>
        /// Updates the target pose before the state machine ticks, so spawns made during this tick
        /// use this frame's position.
        /// </summary>
        public void OnUpdate(float _fDeltaTime)
        {
            TryUpdateAbilityPositionAndRotation();
            m_abilityStateMachine.Update(_fDeltaTime);
        }

        /// <summary>
        /// A missing owner maps to Neutral. Any exception is logged and rethrown unchanged.
        /// </summary>
        public ELLEDEX.Entities.EntityDataEnums.Affiliation eGetOwnerAffiliation()
        {
            try
            {
                if (GetOwnerEntity() == null)
                {
                    return ELLEDEX.Entities.EntityDataEnums.Affiliation.Neutral;
                }
                return AbilityRegistrationData.EntityOwner.DataSheetInstance.eAffiliation;
            }
            catch (Exception)
            {
                Debug.Log("Exception of eGetOwnerAffiliation of GlobalAbilityHandler");
                throw;
            }
        }

        /// <returns>The delta time of the owner entity. If there is no owner entity such as the entity died, Time.deltaTime is returned</returns>
        public float fGetOwnerDeltaTime()
        {
            Entity ownerEntity = GetOwnerEntity();

            return ownerEntity != null ? ownerEntity.fDeltaTime : Time.deltaTime;
        }

        #region StateMachine
        /// <summary>
        /// The first call builds the state machine with the stopped callback. Later calls only
        /// rebind it to the current owner's transform, which changes between reused casts. Both
        /// paths require a non-null owner.
        /// </summary>
        internal void InitStateMachine()
        {
            if (m_abilityStateMachine == null)
            {
                m_abilityStateMachine = new GlobalAbilityHandlerStateMachine(this, GetOwnerEntity().transform, m_abilityConstants, null, OnStateMachineStoppedCallback);
            }
            else
            {
                m_abilityStateMachine.SetOwnerTransform(GetOwnerEntity().transform);
            }
        }

        /// <summary>
        /// Each cast gets fresh usage data with the current owner set both as owner and as original
        /// owner, reading the ability at chain index 0. The pre-dispose hook is what later returns
        /// this handler to the pool. bInCastSequence is raised before the chain starts.
        /// </summary>
        internal void CastGlobalAbility()
        {
            m_abilityUsageData = new AbilityUsageData();
            m_abilityUsageData.m_onBeforeDispose += OnBeforeAbilityUsageDataDisposed;
            m_abilityUsageData.SetEntityOwner(GetOwnerEntity());
            m_abilityUsageData.SetOriginalEntityOwner(GetOwnerEntity());

            GetOwnerEntity().bTryGetSubComponent(out EntityArtifacts entityArtifacts);
            m_abilityUsageData.SetAbilityGetter(AbilityRegistrationData.Ability, AbilityRegistrationData.iOriginalAbility, entityArtifacts, 0);

            bInCastSequence = true;
            m_abilityStateMachine.bStartNewCastChain(m_abilityUsageData);
        }

        /// <summary>
        /// Unsubscribes before releasing, because the release clears m_abilityUsageData.
        /// </summary>
        void OnBeforeAbilityUsageDataDisposed()
        {
            m_abilityUsageData.m_onBeforeDispose -= OnBeforeAbilityUsageDataDisposed;
            DisposeRegistrationDataAndSetAvailable();
        }

        /// <summary>
        /// Ends the current use as finished, with no delay.
        /// </summary>
        public void StopStateMachine()
        {
            m_abilityStateMachine.FinishUsingAbility(FinishUsingAbilityMode.FinishedAbility, 0f);
        }

        void OnStateMachineStoppedCallback()
        {

        }
        #endregion

        #region IAbilityHandler
        public void IActivateAbility(AbilityUsageData _abilityUsageData)
        {
            ActivateAbilityByTravelType(_abilityUsageData);
        }
        /// <summary>
        /// Trajectory takes precedence over projectile; an ability that is neither spawns an
        /// ability area.
        /// </summary>
        void ActivateAbilityByTravelType(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.TargetingData.bIsTrajectory)
            {
                SpawnTrajectory(_abilityUsageData);
            }
            else if (_abilityUsageData.TargetingData.bIsProjectile)
            {
                SpawnProjectile(_abilityUsageData);
            }
            else
            {
                SpawnAbilityArea(_abilityUsageData);
            }
        }
        void SpawnTrajectory(AbilityUsageData _abilityUsageData)
        {
            // Spawns at the target transform only for an AbilityAreaCenter location whose first
            // ability base targets Room; every other case spawns from the owner's root transform.
            Transform GetTrajectorySpawnTransform()
            {
                return AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AbilityAreaCenter
                    && AbilityRegistrationData.Ability.GetAbilityBase(0).TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room
                    ? AbilityRegistrationData.tTargetTransform : GetOwnerEntity().transform;
            }

            TrajectorySpawnData trajectorySpawnData = new TrajectorySpawnData(this, GetTrajectorySpawnTransform(),
                _abilityUsageData, m_abilityConstants.AbilityAreaPrefab, GetOwnerEntity().SubComponent<EntityCollisionHandler>().transform);
            TrajectoryObjectManager.Instance.SpawnTrajectory(trajectorySpawnData);
        }
        void SpawnProjectile(AbilityUsageData _abilityUsageData)
        {
            Transform tSpawn = tGetProjectileSpawn(_abilityUsageData);
            Projectile.SpawnProjectile(this, _abilityUsageData, tSpawn, null, tGetProjectileIgnoreTarget(_abilityUsageData));
        }
        void SpawnAbilityArea(AbilityUsageData _abilityUsageData)
        {
            // Uses the cached pose rather than reading the target now, so a null target still
            // yields the last known position.
            AbilityAreaObject abilityArea = UnityObjectPooler.Spawn(m_abilityConstants.AbilityAreaPrefab, m_v3AbilityTargetPositionCache, m_abilityTargetRotationCache, false);
            abilityArea.SetDataAndActivate(this, _abilityUsageData);
            // Records the area on the usage data so the cast can refer to it later.
            _abilityUsageData.SetAbilityAreaObject(abilityArea);
        }

        public void IIncrementAbilityChainIndex(AbilityUsageData _abilityUsageData)
        {

        }

        public void IResetChainIndex(AbilityUsageData _abilityUsageData)
        {
            _abilityUsageData.ResetChainIndex();
        }

        /// <summary>
        /// Clears the cast flag, then finishes with the given mode and no delay.
        /// </summary>
        public void IInterruptAbility(FinishUsingAbilityMode _eFinishMode)
        {
            bInCastSequence = false;
            m_abilityStateMachine.FinishUsingAbility(_eFinishMode, 0f);
        }

        /// <summary>
        /// Relays the finish to OnFinishedAbility subscribers after clearing the cast flag.
        /// </summary>
        public void IOnAbilityFinished(AbilityUsageData _abilityUsageData, FinishUsingAbilityMode _eFinishAbilityMode)
        {
            bInCastSequence = false;
            OnFinishedAbility?.Invoke(_abilityUsageData, _eFinishAbilityMode);
        }

        /// <summary>
        /// Disposes and clears the cast's registration and usage data before the manager gets the
        /// handler back, so the next bSetData starts without stale references. The room target and
        /// state machine are kept for reuse.
        /// </summary>
        internal void DisposeRegistrationDataAndSetAvailable()
        {
            m_bDisposed = true;
            AbilityRegistrationData.Dispose();
            AbilityRegistrationData = null;
            m_abilityUsageData = null;
            GlobalAbilityManager.Instance.SetAbilityHandlerAvailable(this);
        }

        public Vector3 IGetRoomTargetPosition()
        {
            return tRoomTarget.position; 
        }

        /// <summary>
        /// Besides moving the room target, copies its pose into the caches, so an ability area
        /// spawned before the next OnUpdate already uses the new position.
        /// </summary>
        public void ISetRoomTargetPosition(Vector3 _v3TargetPosition)
        {
            if (tRoomTarget == null)
            {
                Debug.LogError($"GlobalAbilityHandler tried to access tRoomTarget that is null");
                return;
            }
            tRoomTarget.position = _v3TargetPosition;
            m_v3AbilityTargetPositionCache = tRoomTarget.position;
            m_abilityTargetRotationCache = tRoomTarget.rotation;
        }

        /// <summary>
        /// Before any state machine exists, or when the current usage data is missing or not
        /// Room-targeted, returns the registration target transform (null after release). Room
        /// targeting returns the room target.
        /// </summary>
        public Transform tGetAbilityTarget()
        {
            if (!bInitializedStateMaschine)
            {
                return AbilityRegistrationData?.tTargetTransform;
            }
            else if (m_abilityStateMachine.AbilityUsageData != null && m_abilityStateMachine.AbilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room)
            {
                // Unity's overloaded equality treats a destroyed room target as null, so the
                // result is then a real null.
                return tRoomTarget != null ? tRoomTarget : null;
            }
            else
            {
                return AbilityRegistrationData?.tTargetTransform;
            }
        }

        public Transform tGetProjectileReflectTarget()
        {
            return AbilityRegistrationData.EntityOwner.tVisualCenterAnchor;
        }

        /// <summary>
        /// With Self or Aimed targeting on an AbilityAreaCenter location, the target transform is
        /// used even when a target entity exists. With Target targeting, the same location prefers
        /// the target entity's VFX anchor. For example, Target targeting at AbilityAreaCenter with
        /// no target entity falls back to the target transform.
        /// </summary>
        public Transform tGetProjectileSpawn(AbilityUsageData _abilityUsageData)
        {
            bool bTargetingIsOnTarget = AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AffectedEntity;
            bool bTargetingIsAbilityArea = AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AbilityAreaCenter;
            switch (_abilityUsageData.TargetingData.m_eTargetingType)
            {
                case AbilityBase.TargetingType.Self:
                case AbilityBase.TargetingType.Aimed:
                    if (bTargetingIsOnTarget)
                    {
                        return AbilityRegistrationData.EntityTarget != null ? AbilityRegistrationData.EntityTarget.tUseAbilityVfxAnchor : AbilityRegistrationData.tTargetTransform;
                    }
                    else if (bTargetingIsAbilityArea)
                    {
                        return AbilityRegistrationData.tTargetTransform;
                    }
                    else
                    {
                        return AbilityRegistrationData.EntityOwner.tUseAbilityVfxAnchor;
                    }
                case AbilityBase.TargetingType.Target:
                    if (bTargetingIsOnTarget || bTargetingIsAbilityArea)
                    {
                        return AbilityRegistrationData.EntityTarget != null ? AbilityRegistrationData.EntityTarget.tUseAbilityVfxAnchor : AbilityRegistrationData.tTargetTransform;
                    }
                    else
                    {
                        return AbilityRegistrationData.EntityOwner.tUseAbilityVfxAnchor;
                    }
                case AbilityBase.TargetingType.Room:
                case AbilityBase.TargetingType.Scripted:
                    return tRoomTarget;
                default:
                    return AbilityRegistrationData.tTargetTransform;

            }
        }

        /// <summary>
        /// Picks the collision handler transform the projectile should not hit. Self and Aimed
        /// treat AbilityAreaCenter like AffectedEntity. Target ignores the location and prefers the
        /// target entity's collider, falling back to the target transform.
        /// </summary>
        public Transform tGetProjectileIgnoreTarget(AbilityUsageData _abilityUsageData)
        {
            bool bTargetingIsOnTarget = AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AffectedEntity;
            bool bTargetingIsAbilityArea = AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AbilityAreaCenter;
            switch (_abilityUsageData.TargetingData.m_eTargetingType)
            {
                case AbilityBase.TargetingType.Self:
                case AbilityBase.TargetingType.Aimed:
                    if (bTargetingIsOnTarget || bTargetingIsAbilityArea)
                    {
                        return AbilityRegistrationData.EntityTarget != null ?
                            AbilityRegistrationData.EntityTarget.SubComponent<EntityCollisionHandler>().transform :
                            AbilityRegistrationData.tTargetTransform;
                    }
                    else
                    {
                        return AbilityRegistrationData.EntityOwner.SubComponent<EntityCollisionHandler>().transform;
                    }
                case AbilityBase.TargetingType.Target:
                    return AbilityRegistrationData.EntityTarget != null ?
                            AbilityRegistrationData.EntityTarget.SubComponent<EntityCollisionHandler>().transform :
                            AbilityRegistrationData.tTargetTransform;
                case AbilityBase.TargetingType.Room:
                case AbilityBase.TargetingType.Scripted:
                    return tRoomTarget;
                default:
                    return AbilityRegistrationData.tTargetTransform;

            }
        }

        /// <summary>
        /// Self and Aimed never return a transform; they only set a fallback direction. Room and
        /// Scripted return the room target and leave the direction untouched. Any other targeting
        /// type falls through to the owner's cursor.
        /// </summary>
        public Transform tGetProjectileTarget(AbilityUsageData _abilityUsageData, ref Vector3 r_v3NoTargetDirection)
        {
            bool bTargeingIsOnTarget = AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AffectedEntity;
            bool bTargetingIsAbilityArea = AbilityRegistrationData.eTargetLocation == GlobalAbilityRegistrationData.GlobalAbilityTargetLocation.AbilityAreaCenter;
            Entity ownerEntity = AbilityRegistrationData.EntityOwner;
            switch (_abilityUsageData.TargetingData.m_eTargetingType)
            {
                case AbilityBase.TargetingType.Self:
                case AbilityBase.TargetingType.Aimed:
                    if (bTargeingIsOnTarget || bTargetingIsAbilityArea)
                    {
                        // AffectedEntity and AbilityAreaCenter both fire along the target
                        // transform's forward.
                        r_v3NoTargetDirection = AbilityRegistrationData.tTargetTransform.transform.forward;
                        return null;
                    }
                    else
                    {
                        r_v3NoTargetDirection = AbilityRegistrationData.EntityOwner.transform.forward;
                        return null;
                    }
                case AbilityBase.TargetingType.Target:
                    if (bTargeingIsOnTarget)
                    {
                        // Only when the owner's cursor snaps to no entity does this set a
                        // flattened fallback direction. Players aim from the VFX anchor toward the
                        // cursor; others use the owner's forward. With a snap target, its anchor
                        // is returned.
                        if (ownerEntity.EntityCursor.CurrentSnapTargetEntity == null)
                        {
                            if (ownerEntity.bIsPlayerEntityOrControlledByPlayer)
                            {
                                r_v3NoTargetDirection = ownerEntity.EntityCursor.transform.position - ownerEntity.tUseAbilityVfxAnchor.position;
                                r_v3NoTargetDirection.y = 0.0f;
                            }
                            else
                            {
                                r_v3NoTargetDirection = ownerEntity.transform.forward;
                                r_v3NoTargetDirection.y = 0.0f;
                            }
                        }
                        return AbilityRegistrationData.EntityOwner.EntityCursor.CurrentSnapTargetEntity?.tVisualCenterAnchor;
                    }
                    else
                    {
                        // For other locations, aims at the owner's own visual center, with the
                        // owner's flattened forward as the fallback direction.
                        r_v3NoTargetDirection = ownerEntity.transform.forward;
                        r_v3NoTargetDirection.y = 0.0f;
                        return AbilityRegistrationData.EntityOwner.tVisualCenterAnchor;
                    }
                case AbilityBase.TargetingType.Room:
                case AbilityBase.TargetingType.Scripted:
                    return tRoomTarget;
            }
            return ownerEntity.EntityCursor.transform;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Destroys the room target object and drops references. The registration data is only
        /// cleared here, not disposed.
        /// </summary>
        public void Dispose()
        {
            if(tRoomTarget != null)
                UnityEngine.Object.Destroy(tRoomTarget.gameObject);

            AbilityRegistrationData = null;
            m_abilityConstants = null;
            m_abilityStateMachine = null;
        }

        #endregion
    }
}
