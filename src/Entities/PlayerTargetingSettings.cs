/*
 * Holds two player-adjustable slider values, serialized by Unity, and turns them into targeting
 * weights by linear interpolation between limits stored in PlayerTargetingConstants_SO.
 */
using System;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [Serializable]
    public class PlayerTargetingSettings
    {
        #region Constants & Members
        /// <summary>
        /// The default of 0.5 gives a value midway between each pair of distance-weight limits. The
        /// hostile-priority slider defaults to 0, which gives the x limit of the penalty
        /// multiplier.
        /// </summary>
        [SerializeField]
        [Range(0f,1f)]
        float m_fRangePrecisionBalanceSliderValue = 0.5f;
        [SerializeField]
        [Range(0f,1f)]
        float m_fHostileTargetPrioritySliderValue;
        #endregion

        #region Properties
        public float fRangePrecisionBalanceSliderValue { get { return m_fRangePrecisionBalanceSliderValue; } }
        public float fHostileTargetPrioritySliderValue { get { return m_fHostileTargetPrioritySliderValue; } }
        #endregion

        #region Functions
        public PlayerTargetingSettings() { }

        public PlayerTargetingSettings (float _fRangePrecisionBalance, float _fHostileTargetPriority)
        {
            m_fRangePrecisionBalanceSliderValue = _fRangePrecisionBalance;
            m_fHostileTargetPrioritySliderValue = _fHostileTargetPriority;
        }

        public PlayerTargetingSettings(PlayerTargetingSettings _copyFrom) : this(_copyFrom.m_fRangePrecisionBalanceSliderValue, _copyFrom.fHostileTargetPrioritySliderValue)
        {

        }

        /// <summary>
        /// The setters and constructors do not clamp; Range only limits the inspector. Mathf.Lerp
        /// clamps t to [0,1], so an out-of-range value acts like the nearest end.
        /// </summary>
        public void OnRangePrecisionSliderValueChanged(float _fValue)
        {
            m_fRangePrecisionBalanceSliderValue = _fValue;
        }

        public void OnHostileTargetPrioritySliderValueChanged(float _fValue)
        {
            m_fHostileTargetPrioritySliderValue = _fValue;
        }

        public float fGetPlayerDistanceWeight(PlayerTargetingConstants_SO _targetingConstantsSO)
        {
            // One slider drives both distance weights in step. For example, with limits x=1 and
            // y=3 and a slider value of 0.25, the weight is 1 + 0.25 * 2 = 1.5.
            return Mathf.Lerp(_targetingConstantsSO.v2PlayerDistanceWeights.x, _targetingConstantsSO.v2PlayerDistanceWeights.y, m_fRangePrecisionBalanceSliderValue);
        }

        public float fGetTriggerDistanceWeight(PlayerTargetingConstants_SO _targetingConstantsSO)
        {
            return Mathf.Lerp(_targetingConstantsSO.v2TriggerDistanceWeights.x, _targetingConstantsSO.v2TriggerDistanceWeights.y, m_fRangePrecisionBalanceSliderValue);
        }

        public float fGetNonHostileTargetPenaltyMultiplier(PlayerTargetingConstants_SO _targetingConstantsSO)
        {
            // A hostile-priority value of 0 yields the x limit and 1 yields the y limit.
            return Mathf.Lerp(_targetingConstantsSO.v2NonHostileEntityPenaltyMultiplierLimits.x, _targetingConstantsSO.v2NonHostileEntityPenaltyMultiplierLimits.y, m_fHostileTargetPrioritySliderValue);
        }
        #endregion
    }
}
