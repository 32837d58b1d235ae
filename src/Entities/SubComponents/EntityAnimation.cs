/*
 * Each Set call first writes its value into a dictionary keyed by parameter id, then pushes it to
 * whichever animators are bound. InitializeAnimatorData binds new animators and replays every
 * stored value, and OnBeforeRecycle empties the dictionaries. Triggers bypass the dictionaries, so
 * only bool, float and integer values survive a change of visual.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    /// <summary>
    /// Sets the entity's Animator parameters. Each parameter is mirrored onto the copy-params
    /// animator when the visual has one. Bool, float and integer values are kept, so a visual
    /// that is swapped in later starts with the values set before it.
    /// </summary>
    public class EntityAnimation : EntitySubComponent
    {
        /// <summary>
        /// Either animator may be null, before the first visual is bound or when the visual has no
        /// copy-params animator; every write checks each one separately.
        /// </summary>
        private Animator m_animator;
        private Animator m_copyParamsAnimator;

        /// <summary>
        /// There is one entry per parameter id, so setting the same id again overwrites it and only
        /// the latest value is replayed.
        /// </summary>
        private readonly Dictionary<int, bool> m_dictBools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> m_dictFloats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_dictIntegers = new Dictionary<int, int>();

        /// <summary>
        /// Binds the animators of the current visual; the visual has already given them their
        /// override controllers.
        /// </summary>
        public void InitializeAnimatorData(AnimatorOverrideController _animatorOverrideController, Animator _animator,
            AnimatorOverrideController _copyParamsAnimatorOverrideController, Animator _copyParamsAnimator)
        {
            // The override controllers passed in are not used here; only the two animators are
            // stored.
            m_animator = _animator;
            m_copyParamsAnimator = _copyParamsAnimator;

            // Replays the kept values onto the new animators: bools first, then floats, then
            // integers.
            foreach (KeyValuePair<int, bool> kvp in m_dictBools)
            {
                ApplyBool(kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<int, float> kvp in m_dictFloats)
            {
                ApplyFloat(kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<int, int> kvp in m_dictIntegers)
            {
                ApplyInteger(kvp.Key, kvp.Value);
            }
        }

        public void SetBool(int _iParameterId, bool _bValue)
        {
            // The value is stored before it is applied, so a value set while no animator is bound
            // still reaches the next one. For example, SetBool(id, true) with no visual keeps
            // true, and the next InitializeAnimatorData sets it on both animators.
            m_dictBools[_iParameterId] = _bValue;
            ApplyBool(_iParameterId, _bValue);
        }

        public void SetFloat(int _iParameterId, float _fValue)
        {
            m_dictFloats[_iParameterId] = _fValue;
            ApplyFloat(_iParameterId, _fValue);
        }

        public void SetInteger(int _iParameterId, int _iValue)
        {
            m_dictIntegers[_iParameterId] = _iValue;
            ApplyInteger(_iParameterId, _iValue);
        }

        /// <summary>
        /// Triggers are not stored, so one fired while no animator is bound, or before a visual
        /// swap, is not replayed to the next visual.
        /// </summary>
        public void SetTrigger(int _iParameterId)
        {
            if (m_animator != null)
            {
                m_animator.SetTrigger(_iParameterId);
            }
            if (m_copyParamsAnimator != null)
            {
                m_copyParamsAnimator.SetTrigger(_iParameterId);
            }
        }

        public void ResetTrigger(int _iParameterId)
        {
            if (m_animator != null)
            {
                m_animator.ResetTrigger(_iParameterId);
            }
            if (m_copyParamsAnimator != null)
            {
                m_copyParamsAnimator.ResetTrigger(_iParameterId);
            }
        }

        /// <summary>
        /// A pooled entity starts its next life without the kept values.
        /// </summary>
        internal override void OnBeforeRecycle()
        {
            // Only the kept values are cleared; the animator references stay until
            // InitializeAnimatorData binds new ones.
            m_dictBools.Clear();
            m_dictFloats.Clear();
            m_dictIntegers.Clear();
        }

        private void ApplyBool(int _iParameterId, bool _bValue)
        {
            if (m_animator != null)
            {
                m_animator.SetBool(_iParameterId, _bValue);
            }
            if (m_copyParamsAnimator != null)
            {
                m_copyParamsAnimator.SetBool(_iParameterId, _bValue);
            }
        }

        private void ApplyFloat(int _iParameterId, float _fValue)
        {
            if (m_animator != null)
            {
                m_animator.SetFloat(_iParameterId, _fValue);
            }
            if (m_copyParamsAnimator != null)
            {
                m_copyParamsAnimator.SetFloat(_iParameterId, _fValue);
            }
        }

        private void ApplyInteger(int _iParameterId, int _iValue)
        {
            if (m_animator != null)
            {
                m_animator.SetInteger(_iParameterId, _iValue);
            }
            if (m_copyParamsAnimator != null)
            {
                m_copyParamsAnimator.SetInteger(_iParameterId, _iValue);
            }
        }
    }
}
