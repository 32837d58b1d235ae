/*
 * Tracks one player's current target and derives a targeting state from the hard-lock flags, the
 * ability's targeting mode and the latest look and movement input. Setters such as
 * SetCurrentTarget and bUpdateHardLockState change these inputs and then call
 * UpdateTargetingState. When the state is set, the current target entity is told its new state and
 * a single reused PlayerTargetingDataChangedEvent is raised, which points back at this object. A
 * separate mouse soft-lock target is kept alongside and told its own state whenever it changes.
 * Dispose breaks the link between the event and this object.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    public class PlayerTargetingData : System.IDisposable
    {
        #region Constants & Members

        /// <summary>
        /// One event instance is reused for every notification, and its fields (sender, player id,
        /// previous target) are changed in place, so listeners always read the latest values from
        /// the same object.
        /// </summary>
        PlayerTargetingDataChangedEvent m_targetingDataChangedEvent;

        //General Data
        int m_iPlayerId;
        Entity m_currentTarget;
        bool m_bIsAiming;

        //Targeting States
        bool m_bManualHardLock;
        /// <summary>
        /// This is the derived flag, written only by bUpdateHardLockState from the manual request
        /// or a HardLock ability mode, while m_bManualHardLock holds the raw request.
        /// </summary>
        bool m_bHardLock;

        bool m_bHasLookDirectionInput;
        bool m_bHasMovementInput;

        public enum TargetingState
        {
            None,
            HiddenSoftLock,
            SoftLock,
            StaticSoftLock,
            HardLock
        }
        /// <summary>
        /// Only the SoftLock and HardLock values of this mode are checked, so any other value leads
        /// to HiddenSoftLock while a target exists and there is no look input.
        /// </summary>
        TargetingState m_eAbilityTargetingMode;
        TargetingState m_eTargetingState;
        #endregion

        #region Properties
        public int iPlayerId
        {
            get
            {
                return m_iPlayerId;
            }
        }

        public bool bManualHardLock
        {
            get
            {
                return m_bManualHardLock;
            }
        }

        public bool bHardLock
        {
            get
            {
                return m_bHardLock;
            }
        }

        public TargetingState eTargetingState
        {
            get
            {
                return m_eTargetingState;
            }
        }

        public Entity CurrentTarget
        {
            get
            {
                return m_currentTarget;
            }
        }

        public bool bIsAiming
        {
            get
            {
                return m_bIsAiming;
            }
        }

        public Entity MouseSoftLockTarget { get; private set; }
        #endregion

        #region Functions

        internal PlayerTargetingData(Entity _playerEntity)
        {
            m_targetingDataChangedEvent = new PlayerTargetingDataChangedEvent(_playerEntity);
            m_targetingDataChangedEvent.m_targetingData = this;
        }

        internal void SetEntityOwner(Entity _ownerEntity)
        {
            m_targetingDataChangedEvent.m_entitySender = _ownerEntity;
        }

        internal void SetPlayerId(int _iPlayerId)
        {
            m_iPlayerId = _iPlayerId;
            m_targetingDataChangedEvent.m_iRePlayer = _iPlayerId;
        }

        internal void OnUpdate(bool _bHasLookDirectionInput, bool _bHasMovementInput)
        {
            m_bHasLookDirectionInput = _bHasLookDirectionInput;
            m_bHasMovementInput = _bHasMovementInput;

            UpdateTargetingState();
        }

        /// <summary>
        /// With no target the state is always None. With a target, no hard lock, mode HardLock, no
        /// look input and movement input, the result is HiddenSoftLock, because movement alone does
        /// not force soft locking. Adding look input gives SoftLock. Mode SoftLock with neither
        /// input gives StaticSoftLock.
        /// </summary>
        void UpdateTargetingState(bool _bForceUpdate = false)
        {
            TargetingState eDesiredState = TargetingState.None;

            if (m_currentTarget != null)
            {
                if(m_bHardLock) // Hardlocking takes precendence over all other locking methods
                {
                    eDesiredState = TargetingState.HardLock;
                }
                else if(m_eAbilityTargetingMode == TargetingState.SoftLock || m_bHasLookDirectionInput) // Lookdirection input should force soft locking, even if the targeting mode is only hardlock
                {
                    eDesiredState = m_bHasLookDirectionInput || m_bHasMovementInput ? TargetingState.SoftLock : TargetingState.StaticSoftLock;
                }
                else
                {
                    eDesiredState = TargetingState.HiddenSoftLock;
                }
            }

            // A forced call re-notifies even when the state is unchanged, so a newly assigned
            // target still hears its state when the enum value stays the same.
            if (eDesiredState != m_eTargetingState || _bForceUpdate)
            {
                SetTargetingState(eDesiredState);
            }
        }

        void SetTargetingState(TargetingState _eDesiredState)
        {
            m_eTargetingState = _eDesiredState;
            
            if(m_currentTarget != null)
            {
                m_currentTarget.OnPlayerTargetingStateChanged(m_iPlayerId, m_eTargetingState);
                if(m_eTargetingState == TargetingState.HardLock)
                {
                    // The confirm sound also plays on forced re-sets that stay in HardLock, such
                    // as switching targets while hard-locked.
                    GameplaySFXHelper.Instance.PlayOneShot(GameConstants.GameConstants.Instance.FXConstants.ConfirmHardlockSFX, null, null);
                }
            }

            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_targetingDataChangedEvent);
        }

        internal void SetCurrentTarget(Entity _currentTarget)
        {
            if (m_currentTarget == _currentTarget) // Fast Exit
                return;

            // The previous target is stored on the event before it is replaced and stays there for
            // later triggers until the next target change.
            m_targetingDataChangedEvent.m_targetBeforeChange = m_currentTarget;

            if (m_currentTarget != null)
            {
                // The old target must be told None here, because SetTargetingState only notifies
                // the target that is current after the swap.
                m_currentTarget.OnPlayerTargetingStateChanged(m_iPlayerId, TargetingState.None);
            }

            m_currentTarget = _currentTarget;

            UpdateTargetingState(true);
        }

        internal void SetIsAiming(bool _bIsAiming)
        {
            m_bIsAiming = _bIsAiming;

            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_targetingDataChangedEvent);
        }

        /// <summary>
        /// The old mouse target is told None before the new one is told SoftLock, and then the
        /// event fires. Passing null only clears the old target.
        /// </summary>
        internal void SetMouseSoftlockTargetWhileHardlocked(Entity _softlockTarget)
        {
            if (MouseSoftLockTarget == _softlockTarget) // Fast Exit
                return;

            ChangeMouseSoftlockTargetingState(TargetingState.None);

            //Set the new target
            MouseSoftLockTarget = _softlockTarget;

            ChangeMouseSoftlockTargetingState(TargetingState.SoftLock);

            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_targetingDataChangedEvent);
        }

        void ChangeMouseSoftlockTargetingState(TargetingState _eState)
        {
            if (MouseSoftLockTarget != null)
            {
                MouseSoftLockTarget.OnPlayerTargetingStateChanged(iPlayerId, _eState);
            }
        }

        internal void SetManualHardLock(bool _bManualHardLock)
        {
            if (_bManualHardLock == m_bManualHardLock) // Fast Exit
                return;

            m_bManualHardLock = _bManualHardLock;

            // Any change to the manual request clears the mouse soft-lock target. The derived
            // m_bHardLock is not recomputed until bUpdateHardLockState runs.
            SetMouseSoftlockTargetWhileHardlocked(null);
        }

        /// <summary>
        /// Only stores the mode, and the targeting state is not re-evaluated here. The mode takes
        /// effect through bUpdateHardLockState or the next OnUpdate.
        /// </summary>
        internal void SetAbilityTargetingMode(TargetingState _eAbilityTargetingMode)
        {
            if (m_eAbilityTargetingMode == _eAbilityTargetingMode) // Fast Exit
                return;

            m_eAbilityTargetingMode = _eAbilityTargetingMode;
        }

        /// <summary>
        /// Returns true only when the derived hard-lock flag flips, and in that case forces a
        /// re-evaluation and notification.
        /// </summary>
        internal bool bUpdateHardLockState()
        {
            bool bNewHardLockState = m_bManualHardLock || m_eAbilityTargetingMode == TargetingState.HardLock;

            if (bNewHardLockState == m_bHardLock)
                return false;

            m_bHardLock = bNewHardLockState;

            UpdateTargetingState(true);

            return true;
        }

        /// <summary>
        /// The current target is dropped without being told None.
        /// </summary>
        public void Dispose()
        {
            m_currentTarget = null;
            m_targetingDataChangedEvent.m_targetingData = null;
            m_targetingDataChangedEvent = null;
        }
        #endregion
    }
}
