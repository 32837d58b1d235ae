using LB_ObjectPooling.Unity;
using WelroRix.Singletons;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.EntityDataEnums;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.GameConstants;
using UnityEngine;
using UnityEngine.SceneManagement;
using static ELLEDEX.Entities.SubComponents.EntityAbilityHandler;

namespace ELLEDEX.Encounter
{
    /// <summary>
    /// Lets an encounter cast abilities without an owning entity; the entity getters return null
    /// and affiliation comes from the encounter.
    /// </summary>
    public class EncounterAbilityHandler : IAbilityHandler
    {
        private AbilityConstants m_abilityConstants = default;
        private AbilityUsageData m_abilityUsage = new AbilityUsageData();
        private Transform tRoomTarget = default;

        #region Interface Variables
        /// <summary>
        /// The <see cref="AbilityStateMachine.GenericAbilityStateMachine{EncounterAbilityHandler}"/> of the encounter.
        /// </summary>
        public EncounterAbilityStateMachine AbilityStateMachine { get; private set; } = default;
        /// <summary>
        /// Invoked when an ability of this handler finishes.
        /// A subscriber can act based on <see cref="FinishUsingAbilityMode"/>.
        /// </summary>
        public event GenericAbilityStateMachine<EntityAbilityHandler>.FinishedAbilityEvent OnFinishedAbility;
        /// <summary>
        /// Gets the user of this handler.
        /// </summary>
        public Encounter Encounter { get; private set; } = default;
        /// <summary>
        /// Gets the transform of the encounter room that executes the ability.
        /// </summary>
        public Transform tSelfTransform { get; private set; } = default;
        /// <summary>
        /// Gets the transform of the target to be attacked.
        /// </summary>
        public Transform tTargetTransform { get; private set; } = default;
        /// <summary>
        /// If true, the entity is currently in an active ability sequence.
        /// </summary>
        public bool bInCastSequence { get; set; } = default;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public EncounterAbilityHandler(Encounter _encounter)
        {
            Encounter = _encounter;
            // Needs the GameConstants singleton to exist when the handler is created.
            m_abilityConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants;
            AbilityStateMachine = new EncounterAbilityStateMachine(this, _encounter.transform, m_abilityConstants);
        }

        /// <summary>
        /// Disposes data.
        /// </summary>
        public void Dispose()
        {
            // After this, the methods that use the encounter, state machine or room target cannot
            // be used.
            Encounter = null;
            OnFinishedAbility = null;
            m_abilityConstants = null;
            AbilityStateMachine = null;
            tSelfTransform = null;
            tTargetTransform = null;
            tRoomTarget = null;
        }

        #region Behaviour Control
        /// <summary>
        /// Creates <c>tRoomTarget</c> that will be used during state machine.
        /// </summary>
        private void CreateRoomTarget()
        {
            if (tRoomTarget == null)
            {
                tRoomTarget = new GameObject("encounerroomTarget_" + Encounter.name).transform;
                // Without a target transform the room target stays at the world origin.
                if(tTargetTransform != null)
                {
                    tRoomTarget.position = tTargetTransform.position;
                }
                SceneManager.MoveGameObjectToScene(tRoomTarget.gameObject, Encounter.gameObject.scene);
            }
        }

        /// <summary>
        /// Bind the <see cref="AbilityBase"/> of the ability that we want to cast.
        /// </summary>
        /// <param name="_ability">Ability</param>
        public void SetAbilityAndTimings(AbilityBase _ability)
            => m_abilityUsage.SetAbilityGetter(_ability);

        /// <summary>
        /// Sets the self transform during use.
        /// </summary>
        /// <param name="_tSelf">Transform</param>
        public void SetSelfTransform(Transform _tSelf) => tSelfTransform = _tSelf;

        /// <summary>
        /// Sets the transform of the target.
        /// </summary>
        /// <param name="_tTarget">Target transform</param>
        public void SetTargetTransform(Transform _tTarget) => tTargetTransform = _tTarget;

        /// <summary>
        /// Starts the ability sequence protocol from idle.
        /// </summary>
        public void StartStateMachine()
        {
            CreateRoomTarget();
            bInCastSequence = true;
            AbilityStateMachine.bStartNewCastChain(m_abilityUsage);
        }

        /// <summary>
        /// Performs update logic if ability can be used.
        /// </summary>
        /// <param name="_fDeltaTime">Delta time</param>
        public void OnUpdate(float _fDeltaTime)
        {
            AbilityStateMachine.Update(_fDeltaTime);
        }
        #endregion

        #region Activation
        /// <summary>
        /// Called from within state machine in order to activate the ability.
        /// </summary>
        public void IActivateAbility(AbilityUsageData _abilityUsageData)
            => ActivateAbilityByTravelType(_abilityUsageData);

        /// <summary>
        /// Trajectory is checked before projectile, so trajectory wins if both flags are set.
        /// </summary>
        private void ActivateAbilityByTravelType(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.TargetingData.bIsTrajectory)
            {
                SpawnTrajectory(_abilityUsageData);
                return;
            }

            if (_abilityUsageData.TargetingData.bIsProjectile)
            {
                SpawnProjectile(_abilityUsageData);
                return;
            }

            SpawnAbilityArea(_abilityUsageData);
        }

        private void SpawnTrajectory(AbilityUsageData _abilityUsageData)
        {
            MonoBehaviourSingleton<TrajectoryObjectManager>.Instance.SpawnTrajectory(new TrajectorySpawnData(
                this,
                Encounter.transform,
                _abilityUsageData,
                m_abilityConstants.AbilityAreaPrefab), null);
        }

        private void SpawnProjectile(AbilityUsageData _abilityUsageData)
        {
            Projectile.SpawnProjectile(this, _abilityUsageData, Encounter.transform);
        }

        private void SpawnAbilityArea(AbilityUsageData _abilityUsageData)
        {
            // The area spawns at the room target once one exists, otherwise at the target
            // transform.
            AbilityAreaObject projectileArea =
                UnityObjectPooler.Spawn<AbilityAreaObject>(
                    m_abilityConstants.AbilityAreaPrefab,
                    tGetAbilityTarget().position,
                    tGetAbilityTarget().rotation);

            projectileArea.SetDataAndActivate(this, _abilityUsageData);
            _abilityUsageData.SetAbilityAreaObject(projectileArea);
        }

        /// <summary>
        /// Interrupts ability from whatever state it's currently in and properly handles ending using ability.
        /// </summary>
        /// <param name="_eFinishMode">How to handle chain after interrupt.</param>
        public void IInterruptAbility(FinishUsingAbilityMode _eFinishMode)
        {
            // Idle and recovery states are skipped because no ability is active there.
            if (!bInCastSequence)
                return;
            if (AbilityStateMachine.CurrentState == AbilityStateMachine.IdleAbilityState || AbilityStateMachine.CurrentState == AbilityStateMachine.RecoveryState)
                return;

            AbilityStateMachine.FinishUsingAbility(_eFinishMode);
        }
        
        /// <summary>
        /// Called when an ability has finished.
        /// </summary>
        /// <param name="_abilityUsageData">Ability that finished</param>
        /// <param name="_eFinishAbilityMode">Finish mode</param>
        public void IOnAbilityFinished(AbilityUsageData _abilityUsageData, FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // Clears the flag before subscribers run, so they may start a new cast.
            bInCastSequence = false;
            OnFinishedAbility?.Invoke(_abilityUsageData, _eFinishAbilityMode);
        }

        #endregion

        #region Target handling
        /// <summary>
        /// Sets the current target position in the room in applicable cases.
        /// </summary>
        /// <param name="_v3TargetPosition">Target position</param>
        public void ISetRoomTargetPosition(Vector3 _v3TargetPosition)
        {
            tRoomTarget.position = _v3TargetPosition;
        }
        /// <summary>
        /// Gets the target position in the room in applicable cases.
        /// </summary>
        public Vector3 IGetRoomTargetPosition()
        {
            return tRoomTarget.position;
        }

        /// <summary>
        /// Gets the transform of the ability target.
        /// </summary>
        public Transform tGetAbilityTarget()
        {
            // The room target takes precedence over the configured target transform.
            if (tRoomTarget != null)
                return tRoomTarget;

            return tTargetTransform;
        }

        /// <summary>
        /// Gets the current target of a projectile ability.
        /// </summary>
        /// <param name="_abilityUsageData">Current ability usage</param>
        /// <param name="r_v3NoTargetDirection">Direction if there is no target</param>
        public Transform tGetProjectileTarget(AbilityUsageData _abilityUsageData, ref Vector3 r_v3NoTargetDirection)
        {
            return null;
        }

        public Transform tGetProjectileReflectTarget()
        {
            return null;
        }

        public Entity GetOriginalOwner()
        {
            return null;
        }

        public Entity GetTargetEntity()
        {
            return null;
        }

        public Entity GetOwnerEntity()
        {
            return null;
        }

        public EntityDataEnums.Affiliation eGetOwnerAffiliation()
        {
            return Encounter.EncounterAffiliation;
        }

        public void IIncrementAbilityChainIndex(AbilityUsageData _abilityUsageData)
        {
            // Encounter ability doesnt support chains, so this does nothing.

        }

        public void IResetChainIndex(AbilityUsageData _abilityUsageData)
        {
            // Encounter ability doesnt support chains, so this does nothing.

        }

        /// <summary>
        /// Uses global frame time, so encounter abilities follow time scale like other scene code.
        /// </summary>
        public float fGetOwnerDeltaTime()
        {
            return Time.deltaTime;
        }
        #endregion
    }
}
