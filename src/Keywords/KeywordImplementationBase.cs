/*
 * Tracks one keyword applied to one entity. The implementation data holds the target, the copied
 * parameter list and the innate flag, and a dictionary counts how often each equal parameter was
 * added. ApplyToEntity and ReApplyToEntity call the subclass apply hook once per distinct listed
 * parameter, or once with null when there are none. AddKeywordParameters applies only parameters
 * not seen before, and RemoveKeywordParameters calls the remove hook when a count falls to zero.
 * RemoveFromEntity removes every counted parameter at once. Parameters are matched through
 * KeywordParameter.Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    public abstract class KeywordImplementationBase : IDisposable
    {
        /// <summary>
        /// Maps each distinct parameter to how many times it was added, and stays null until the
        /// first parameter is counted.
        /// </summary>
        [Watch] protected Dictionary<KeywordParameter, int> m_dictKeywordParameters;
        
        [Watch] protected KeywordImplementationData m_implementationData;
        internal KeywordImplementationData ImplementationData => m_implementationData;

        [Watch] public KeywordBase KeywordBase { get; private set; }

        /// <summary>
        /// Read from the shared data object, so UpdateInnateStatus changes it immediately.
        /// </summary>
        public bool bInnateKeyword => m_implementationData.m_bInnateKeyword;

        public KeywordImplementationBase(KeywordBase _keywordBase, KeywordImplementationData _implementationData)
        {
            KeywordBase = _keywordBase;
            m_implementationData = _implementationData;
            // Counting happens here, so counts exist before ApplyToEntity runs, and ApplyToEntity
            // does not count again.
            InitKeywordParameterDictionary();
        }

        public void UpdateInnateStatus(bool _bIsInnate)
        {
            m_implementationData.m_bInnateKeyword = _bIsInnate;
        }

        void InitKeywordParameterDictionary()
        {
            if (m_implementationData.m_liKeywordParameters != null && m_implementationData.m_liKeywordParameters.Count > 0)
            {
                if(m_dictKeywordParameters == null)
                    m_dictKeywordParameters = new Dictionary<KeywordParameter, int>();

                for (int i = 0; i < m_implementationData.m_liKeywordParameters.Count; i++)
                {
                    bAddParameterToDictionary(m_implementationData.m_liKeywordParameters[i]);
                }
            }
        }

        protected abstract void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter);
        protected abstract void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData);

        /// <summary>
        /// Returns whether the parameter was already counted, not whether it was added. Example:
        /// the first damage-type parameter sets its count to 1 and returns false, and an equal one
        /// then sets 2 and returns true.
        /// </summary>
        protected virtual bool bAddParameterToDictionary(KeywordParameter _parameter)
        {
            int iParameterCount;
            if (m_dictKeywordParameters == null)
                m_dictKeywordParameters = new Dictionary<KeywordParameter, int>();
            bool bOldParameterExisted = m_dictKeywordParameters.TryGetValue(_parameter, out iParameterCount);
            iParameterCount++;
            m_dictKeywordParameters[_parameter] = iParameterCount;
            return bOldParameterExisted;
        }

        /// <summary>
        /// Counts the listed parameters again and then applies every listed parameter, an equal one
        /// listed twice once.
        /// </summary>
        public void ReApplyToEntity(Entity _entityTarget)
        {
            // Adds to the counts rather than replacing them, so after RemoveFromEntity has cleared
            // them this rebuilds them from the list. Example: a list of two equal parameters
            // yields a count of 2.
            InitKeywordParameterDictionary();

            if (m_implementationData.m_liKeywordParameters != null && m_implementationData.m_liKeywordParameters.Count > 0)
            {
                for (int i = 0; i < m_implementationData.m_liKeywordParameters.Count; i++)
                {
                    TryApplyKeywordParameter(_entityTarget, m_implementationData.m_liKeywordParameters[i]);
                }
            }
            else
            {
                ApplyKeywordImplementation(_entityTarget, null);
            }
        }

        /// <summary>
        /// Applies each listed parameter once, an equal one listed twice at its first entry. With
        /// no parameters, the keyword is applied once with a null parameter.
        /// </summary>
        public void ApplyToEntity(Entity _entityTarget)
        {
            if (m_implementationData.m_liKeywordParameters != null && m_implementationData.m_liKeywordParameters.Count > 0)
            {
                for (int i = 0; i < m_implementationData.m_liKeywordParameters.Count; i++)
                {
                    TryApplyKeywordParameter(_entityTarget, m_implementationData.m_liKeywordParameters[i]);
                }
            }
            else
            {
                ApplyKeywordImplementation(_entityTarget, null);
            }
        }

        public void AddKeywordParameters(Entity _entityTarget, List<KeywordParameter> _liAddParameters, bool _bKeywordIsBlocked)
        {
            for(int i = 0; i < _liAddParameters.Count; i++)
            {
                // Each parameter is copied, so the caller keeps its own list and objects.
                AddAndApplyKeywordParameter(_entityTarget, _liAddParameters[i].GetDeepCopy(), _bKeywordIsBlocked);
            }
        }

        void AddAndApplyKeywordParameter(Entity _entityTarget, KeywordParameter _parameter, bool _bKeywordIsBlocked)
        {
            // Null parameters are skipped. A parameter equal to one already counted only raises
            // that count; it is neither listed nor applied again.
            if (_parameter != null && !bAddParameterToDictionary(_parameter))
            {
                if (m_implementationData.m_liKeywordParameters == null)
                    m_implementationData.m_liKeywordParameters = new List<KeywordParameter>();
                m_implementationData.m_liKeywordParameters.Add(_parameter);

                // A blocked parameter is still counted and listed, so a later ApplyToEntity or
                // ReApplyToEntity applies it.
                if (!_bKeywordIsBlocked)
                {
                    ApplyKeywordImplementation(_entityTarget, _parameter);
                }
            }
        }

        /// <summary>
        /// Example: in a list [A, B] where B equals A, Find returns A for both, so A is applied and
        /// B is skipped.
        /// </summary>
        void TryApplyKeywordParameter(Entity _entityTarget, KeywordParameter _parameter)
        {
            // An equal parameter listed twice is counted twice but applied once, at its first
            // entry, as RemoveFromEntity removes it once.
            if (ReferenceEquals(m_implementationData.m_liKeywordParameters.Find(_parameter.Equals), _parameter))
            {
                ApplyKeywordImplementation(_entityTarget, _parameter);
            }
        }

        public void RemoveFromEntity(Entity _entityTarget, KeywordRemovalData _keywordRemovalData)
        {
            if (m_dictKeywordParameters != null && m_dictKeywordParameters.Count > 0)
            {
                // Each distinct parameter is removed once, whatever its count. Example: counts
                // {fire: 2, ice: 1} give two remove calls.
                foreach (var _parameter in m_dictKeywordParameters)
                {
                    RemoveKeywordImplementation(_entityTarget, _parameter.Key, _keywordRemovalData);
                }
            
                // Clearing lets ReApplyToEntity rebuild the counts later, and the parameter list
                // itself is kept.
                m_dictKeywordParameters.Clear();
            }
            else
            {
                // Mirrors the single null-parameter apply made when no parameters were listed.
                RemoveKeywordImplementation(_entityTarget, null, _keywordRemovalData);
            }
        }

        public void RemoveKeywordParameters(Entity _entityTarget, List<KeywordParameter> _liRemoveParameters, KeywordRemovalData _keywordRemovalData)
        {
            for (int i = 0; i < _liRemoveParameters.Count; i++)
            {
                // Parameters that were never counted, or are already at zero, are ignored.
                if (m_dictKeywordParameters != null && m_dictKeywordParameters.ContainsKey(_liRemoveParameters[i]) && m_dictKeywordParameters[_liRemoveParameters[i]] > 0)
                {
                    m_dictKeywordParameters[_liRemoveParameters[i]]--;

                    // Only the last removal reaches the subclass. Example: a count of 2 drops to 1
                    // with no call, then to 0, and RemoveKeywordImplementation runs; the parameter
                    // stays in the list.
                    if (m_dictKeywordParameters[_liRemoveParameters[i]] == 0)
                    {
                        RemoveKeywordImplementation(_entityTarget, _liRemoveParameters[i], _keywordRemovalData);
                    }
                }
            }
        }

        public virtual void Dispose()
        {
            m_dictKeywordParameters = null;
            KeywordBase = null;
        }
    }
}
