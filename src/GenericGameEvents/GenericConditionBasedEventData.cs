/*
 * Ties a condition list to a set of game events and fires the events whenever the list's met state
 * equals the configured match state. Initialize stores the check target, then subscribes to and
 * counts every listed IWaitForInitialize that is not yet initialized. Once that count is zero,
 * either immediately or when the last one reports done, the conditions are evaluated once. If
 * allowed, the list is then asked to report later changes through OnConditionListStateChanged.
 * Dispose removes the initializer subscriptions and shuts the condition list down, so the owner
 * must call it on teardown.
 */
using System;
using Sirenix.Serialization;
using ELLEDEX.ProgressionMilestoneSystem;
using ELLEDEX.DataConditions;

namespace ELLEDEX.GenericGameEvents
{
    public class GenericConditionBasedEventData<TList, TCondition, TCheckTarget>: IDisposable
    where TList : GenericDataConditionList<TCondition, TCheckTarget>
    where TCondition : IDataConditionBase<TCheckTarget>
    where TCheckTarget : class
    {
        [UnityEngine.Tooltip("Initial Condition check will wait for these Objects to be initialized.")]
        [OdinSerialize] private IWaitForInitialize[] m_arWaitForInitializers;
        [UnityEngine.SerializeField] private TList m_conditionList;
        [OdinSerialize] private GenericGameEventBase[] m_arEvents;

        [UnityEngine.Tooltip("The Condition State to match. If true, invokes Events when Conditions are met. If false, invokes Events when Conditions are not met.")]
        [UnityEngine.SerializeField] private bool m_bMatchConditionState = true;

        /// <summary>
        /// Number of initializers still pending. Each done callback lowers it, and the callback
        /// that brings it to zero starts the first evaluation.
        /// </summary>
        private int m_iWaitForInitializers;
        private bool m_bInitializeConditions;
        /// <summary>
        /// Last known met state. Change callbacks compare against it, so repeated reports of the
        /// same state do not fire the events again.
        /// </summary>
        private bool m_bConditionsMet;
        private TCheckTarget m_checkTarget;

        //---------------------------------------------------------------------
        #region Public Functions
        #endregion

        //---------------------------------------------------------------------
        #region Internal Functions

        public void Dispose()
        {
            // Stop listening to initializers that have not finished yet
            if (m_arWaitForInitializers != null)
            {
                for (int i = 0; i < m_arWaitForInitializers.Length; i++)
                {
                    if (m_arWaitForInitializers[i] != null)
                        m_arWaitForInitializers[i].OnWaitForInitializeDone -= Initializer_OnWaitForInitializeDone;
                }
            }
            // Cleared along with the subscriptions above, so no pending initializer can later
            // start the first evaluation.
            m_iWaitForInitializers = 0;

            // Disable event states if necessary
            if (m_conditionList != null)
            {
                // The list is asked to stop its event-based state reporting before it is disposed.
                m_conditionList.DisableEventBasedConditionStateChange();
                m_conditionList.Dispose();
            }
        }

        internal void Initialize(TCheckTarget _checkSource, TCheckTarget _checkTarget, bool _bInitializeConditions = true)
        {
            m_checkTarget = _checkTarget;
            m_bInitializeConditions = _bInitializeConditions;

            if (m_arWaitForInitializers != null && m_arWaitForInitializers.Length != 0)
            {
                for (int i = 0; i < m_arWaitForInitializers.Length; i++)
                {
                    IWaitForInitialize initializer = m_arWaitForInitializers[i];
                    // Only initializers that are present and not yet done are counted. Null
                    // entries and ones already initialized do not delay evaluation.
                    if (initializer != null && !initializer.bInitialized)
                    {
                        initializer.OnWaitForInitializeDone += Initializer_OnWaitForInitializeDone;
                        m_iWaitForInitializers++;
                    }
                }
            }

            // With no pending initializer, evaluation runs synchronously inside this call.
            // Otherwise it is deferred to the last done callback.
            if (m_iWaitForInitializers == 0)
                InitializeObjectStates(_checkSource);
        }

        //---------------------------------------------------------------------

        private void InitializeObjectStates(TCheckTarget _checkSource)
        {
            // The current state is computed, and events may fire, before event-based tracking
            // starts. Events can therefore fire once at initialization even if the state never
            // changes afterward.
            UpdateConditionsMetState();
            // When Initialize was called with _bInitializeConditions false, only this single check
            // happens and no change callback is registered.
            if (m_conditionList != null && m_bInitializeConditions)
                m_conditionList.bInitializeConditionsEventBased(_checkSource, OnConditionListStateChanged);
        }

        //---------------------------------------------------------------------

        void Initializer_OnWaitForInitializeDone(IWaitForInitialize _IInitializer)
        {
            // Each initializer is unsubscribed as it reports, so a second done signal from the
            // same object cannot lower the count twice.
            _IInitializer.OnWaitForInitializeDone -= Initializer_OnWaitForInitializeDone; 
            m_iWaitForInitializers--;
            // The deferred path passes the stored check target as the source, because the source
            // argument given to Initialize is not kept.
            if (m_iWaitForInitializers == 0)
                InitializeObjectStates(m_checkTarget);
        }

        //---------------------------------------------------------------------

        private void UpdateConditionsMetState()
        {
            // A missing condition list counts as met. With no list and a match state of true, the
            // events fire at initialization. The check target is passed as both arguments.
            SetConditionsMetState(m_conditionList == null || m_conditionList.bUpdateConditionStates(m_checkTarget, m_checkTarget));
        }

        //---------------------------------------------------------------------

        private void SetConditionsMetState(bool _bConditionsMet)
        {
            m_bConditionsMet = _bConditionsMet;
            // Events fire on every state that matches, not only when the state changes to true.
            // For example, with a match state of false they fire when the conditions become unmet.
            if (m_bConditionsMet == m_bMatchConditionState)
                InvokeEvents();
        }

        //---------------------------------------------------------------------

        private void OnConditionListStateChanged(GenericDataConditionList<TCondition, TCheckTarget> _conditionList, bool _bConditionsMet)
        {
            // Reports of the current state are ignored, so only a flip from met to unmet, or back,
            // reaches SetConditionsMetState.
            if (m_bConditionsMet == _bConditionsMet)
                return;

            SetConditionsMetState(_bConditionsMet);
        }

        //---------------------------------------------------------------------

        private void InvokeEvents()
        {
            if (m_arEvents == null || m_arEvents.Length == 0)
                return;

            for (int i = 0; i < m_arEvents.Length; i++)
            {
                GenericGameEventBase ev = m_arEvents[i];
                // Events are activated with a null interactor and a null owner, so any event that
                // needs either one receives nothing from this path.
                if (ev != null)
                    ev.OnActivation(null, null);
            }
        }
        #endregion
    }
}
