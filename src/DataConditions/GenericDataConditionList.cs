using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.DataConditions
{
    /// <summary>
    /// A list of conditions combined by m_eCheckType; an empty list counts as met. It is either
    /// polled (InitializeConditions, then bUpdateConditionStates whenever the state is needed) or
    /// initialized event based: then its conditions listen to their events and the owner is told
    /// each time the combined state changes.
    /// </summary>
    [Serializable]
    public class GenericDataConditionList<TCondition, TCheckTarget> : IDisposable where TCheckTarget : class
    {
        [SerializeReference]
        protected List<TCondition> m_liDataConditions = new List<TCondition>();
        [SerializeField]
        protected CheckType m_eCheckType = CheckType.AND;
        /// <summary>
        /// False for lists that are only ever polled; their conditions never start listening.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool m_bEventBased = true;

        private Action<GenericDataConditionList<TCondition, TCheckTarget>, bool> m_onConditionStateChanged;
        private TCheckTarget m_eventCheckTarget;
        private bool m_bConditionsMet;
        private bool m_bStateChangeEnabled;

        public bool bHasConditions => m_liDataConditions != null && m_liDataConditions.Count > 0;

        public GenericDataConditionList()
        {
        }

        public GenericDataConditionList(bool _bEventBased)
        {
            m_bEventBased = _bEventBased;
        }

        /// <summary>
        /// Copies the settings and every condition, so the copy keeps its own listeners and state.
        /// </summary>
        public GenericDataConditionList(GenericDataConditionList<TCondition, TCheckTarget> _copy)
        {
            m_eCheckType = _copy.m_eCheckType;
            m_bEventBased = _copy.m_bEventBased;
            m_liDataConditions = new List<TCondition>();
            if (_copy.m_liDataConditions == null)
            {
                return;
            }
            for (int i = 0; i < _copy.m_liDataConditions.Count; i++)
            {
                m_liDataConditions.Add((TCondition)_copy.Condition(i).CopyCondition());
            }
        }

        public void InitializeConditions(TCheckTarget _checkSource)
        {
            if (m_liDataConditions == null)
            {
                return;
            }
            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                Condition(i).InitializeCondition(_checkSource);
            }
        }

        /// <summary>
        /// Lets the conditions listen to the events of _checkSource, which is both the checked
        /// target and the source. Returns whether the conditions are met now;
        /// _onConditionStateChanged is called on every later change of that state.
        /// </summary>
        public bool bInitializeConditionsEventBased(TCheckTarget _checkSource, Action<GenericDataConditionList<TCondition, TCheckTarget>, bool> _onConditionStateChanged = null)
        {
            m_eventCheckTarget = _checkSource;
            m_onConditionStateChanged = _onConditionStateChanged;

            if (m_liDataConditions != null)
            {
                for (int i = 0; i < m_liDataConditions.Count; i++)
                {
                    if (m_bEventBased)
                    {
                        Condition(i).bInitializeConditionEventBased(_checkSource, _checkSource, OnConditionMetStateChanged);
                    }
                    else
                    {
                        Condition(i).InitializeCondition(_checkSource);
                    }
                }
            }

            m_bStateChangeEnabled = m_bEventBased;
            m_bConditionsMet = bUpdateConditionStates(_checkSource, _checkSource);
            return m_bConditionsMet;
        }

        /// <summary>
        /// Stops the listeners and the state change calls; the conditions are polled until the
        /// list is initialized event based again.
        /// </summary>
        public void DisableEventBasedConditionStateChange()
        {
            m_bStateChangeEnabled = false;
            if (m_liDataConditions == null)
            {
                return;
            }
            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                Condition(i).StopEventBasedConditionStateChange();
            }
        }

        /// <summary>
        /// Initializes the list event based again with the state change callback it had before.
        /// </summary>
        public bool bEnableEventBasedConditionStateChange(TCheckTarget _checkSource)
        {
            return bInitializeConditionsEventBased(_checkSource, m_onConditionStateChanged);
        }

        /// <summary>
        /// Combines the met states of the conditions: cached for those listening to _checkTarget,
        /// evaluated now for the others.
        /// </summary>
        public bool bUpdateConditionStates(TCheckTarget _checkTarget, TCheckTarget _checkSource = null)
        {
            if (!bHasConditions)
            {
                return true;
            }

            bool bCheckTypeOR = m_eCheckType == CheckType.OR;
            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                bool bConditionMet = Condition(i).bGetConditionMetState(_checkTarget, _checkSource);
                if (bCheckTypeOR && bConditionMet)
                {
                    return true;
                }
                if (!bCheckTypeOR && !bConditionMet)
                {
                    return false;
                }
            }
            return !bCheckTypeOR;
        }

        /// <summary>
        /// Lets the conditions advance what they track over time; the target may be left out by
        /// owners whose conditions do not need one.
        /// </summary>
        public void OnUpdate(float _fDeltaTime, TCheckTarget _checkTarget = null, TCheckTarget _checkSource = null)
        {
            if (m_liDataConditions == null)
            {
                return;
            }
            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                Condition(i).OnUpdate(_fDeltaTime, _checkTarget, _checkSource);
            }
        }

        public void ConditionsResetData()
        {
            if (m_liDataConditions == null)
            {
                return;
            }
            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                Condition(i).ResetData();
            }
        }

        public void Dispose()
        {
            m_bStateChangeEnabled = false;
            m_onConditionStateChanged = null;
            m_eventCheckTarget = null;
            if (m_liDataConditions == null)
            {
                return;
            }
            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                Condition(i).Dispose();
            }
        }

        private void OnConditionMetStateChanged()
        {
            if (!m_bStateChangeEnabled)
            {
                return;
            }

            bool bConditionsMet = bUpdateConditionStates(m_eventCheckTarget, m_eventCheckTarget);
            if (bConditionsMet == m_bConditionsMet)
            {
                return;
            }

            m_bConditionsMet = bConditionsMet;
            m_onConditionStateChanged?.Invoke(this, bConditionsMet);
        }

        /// <summary>
        /// A condition that checks another target type than this list (an interactable condition in
        /// an encounter list) cannot be evaluated here, and the cast throws.
        /// </summary>
        private IDataCondition<TCheckTarget> Condition(int _iIndex)
        {
            return (IDataCondition<TCheckTarget>)m_liDataConditions[_iIndex];
        }
    }
}
