using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroRix.Unity.ScriptableObjectVariables
{
    /// <summary>
    /// A value held in an asset so several objects can share it. RuntimeValue starts from the
    /// serialized initial value each time the asset is enabled; changing it raises
    /// OnRuntimeValueChanged.
    /// </summary>
    public abstract class ScriptableObjectVariable<T> : ScriptableObject
    {
        [SerializeField] private T m_initialValue;

        [NonSerialized] private T m_runtimeValue;

        public event Action OnRuntimeValueChanged;

        public T RuntimeValue
        {
            get => m_runtimeValue;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_runtimeValue, value))
                {
                    return;
                }

                m_runtimeValue = value;
                OnRuntimeValueChanged?.Invoke();
            }
        }

        protected virtual void OnEnable()
        {
            m_runtimeValue = m_initialValue;
        }
    }
}
