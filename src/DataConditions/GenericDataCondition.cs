using System;
using UnityEngine;

namespace ELLEDEX.DataConditions
{
    /// <summary>
    /// Base of all data conditions: compares something about the check target with
    /// m_eTCompareValue in the way m_eTComparer says. A condition is either polled (evaluated each
    /// time its state is asked for) or event based: then it listens to events of
    /// m_eventListenerTarget, caches its met state and updates it when one of them fires
    /// (<see cref="UpdateEventBasedConditionMetState"/>).
    /// </summary>
    [Serializable]
    public abstract class GenericDataCondition<TCheckTarget, TComparer, TCompareValue> : IDataCondition<TCheckTarget>
        where TCheckTarget : class
        where TComparer : Enum
    {
        [SerializeField]
        protected TComparer m_eTComparer;
        [SerializeField]
        protected TCompareValue m_eTCompareValue;

        /// <summary>
        /// The object whose events an event based condition listens to.
        /// </summary>
        protected TCheckTarget m_eventListenerTarget;
        /// <summary>
        /// The source the condition was initialized with.
        /// </summary>
        protected TCheckTarget m_checkSource;
        /// <summary>
        /// True from an event based initialization until Dispose.
        /// </summary>
        protected bool m_bEventBased;

        private bool m_bListening;
        private bool m_bConditionMet;
        private Action m_onConditionMetStateChanged;

        /// <summary>
        /// Conditions that listen to global events return false, so they run event based even
        /// without a listener target.
        /// </summary>
        protected virtual bool bNeedsEventListenerTarget => true;

        public void InitializeCondition(TCheckTarget _checkSource)
        {
            m_checkSource = _checkSource;
            InitializeInternal(_checkSource);
        }

        /// <summary>
        /// A condition marked <see cref="INonEventBasedConditionOnly"/>, or one that needs a
        /// listener target and gets none, stays polled. Initializing again moves the listener to
        /// the new target.
        /// </summary>
        public bool bInitializeConditionEventBased(TCheckTarget _checkTarget, TCheckTarget _checkSource, Action _onConditionMetStateChanged)
        {
            StopListening();
            m_eventListenerTarget = _checkTarget;
            m_onConditionMetStateChanged = _onConditionMetStateChanged;
            m_bEventBased = !(this is INonEventBasedConditionOnly) && (_checkTarget != null || !bNeedsEventListenerTarget);
            InitializeCondition(_checkSource);

            if (m_bEventBased)
            {
                StartEventListener();
                m_bListening = true;
            }

            m_bConditionMet = bUpdateConditionMetState(_checkTarget, _checkSource);
            return m_bConditionMet;
        }

        public void StopEventBasedConditionStateChange()
        {
            StopListening();
            m_onConditionMetStateChanged = null;
        }

        public bool bGetConditionMetState(TCheckTarget _checkTarget, TCheckTarget _checkSource = null)
        {
            if (m_bListening && _checkTarget == m_eventListenerTarget)
            {
                return m_bConditionMet;
            }
            return bUpdateConditionMetState(_checkTarget, _checkSource);
        }

        /// <summary>
        /// Evaluates the condition now.
        /// </summary>
        public virtual bool bUpdateConditionMetState(TCheckTarget _checkTarget, TCheckTarget _checkSource = null)
        {
            return bGetConditionMetStateInternal(_checkTarget, _checkSource);
        }

        public virtual void OnUpdate(float _fDeltaTime, TCheckTarget _checkTarget, TCheckTarget _checkSource = null)
        {
        }

        public virtual void ResetData()
        {
        }

        public IDataCondition<TCheckTarget> CopyCondition()
        {
            GenericDataCondition<TCheckTarget, TComparer, TCompareValue> copy = (GenericDataCondition<TCheckTarget, TComparer, TCompareValue>)MemberwiseClone();
            copy.m_eventListenerTarget = null;
            copy.m_checkSource = null;
            copy.m_bEventBased = false;
            copy.m_bListening = false;
            copy.m_bConditionMet = false;
            copy.m_onConditionMetStateChanged = null;
            return copy;
        }

        /// <summary>
        /// The listener is stopped before DisposeInternal runs, so the subclass still has the
        /// fields it unsubscribes with.
        /// </summary>
        public void Dispose()
        {
            StopListening();
            DisposeInternal();
            m_bEventBased = false;
            m_onConditionMetStateChanged = null;
            m_eventListenerTarget = null;
            m_checkSource = null;
            m_bConditionMet = false;
        }

        protected abstract bool bGetConditionMetStateInternal(TCheckTarget _checkTarget, TCheckTarget _checkSource = null);

        protected virtual void InitializeInternal(TCheckTarget _checkSource)
        {
        }

        protected virtual void DisposeInternal()
        {
        }

        protected virtual void StartEventListener()
        {
        }

        protected virtual void StopEventListener()
        {
        }

        /// <summary>
        /// Called by subclasses when one of their events fires. Re-evaluates against the listener
        /// target and reports a changed state. Does nothing while the condition is not listening,
        /// e.g. for a polled condition that subscribed on its own.
        /// </summary>
        protected void UpdateEventBasedConditionMetState()
        {
            if (!m_bListening)
            {
                return;
            }

            bool bConditionMet = bUpdateConditionMetState(m_eventListenerTarget, m_checkSource);
            if (bConditionMet == m_bConditionMet)
            {
                return;
            }

            m_bConditionMet = bConditionMet;
            m_onConditionMetStateChanged?.Invoke();
        }

        private void StopListening()
        {
            if (!m_bListening)
            {
                return;
            }
            m_bListening = false;
            StopEventListener();
        }
    }
}
