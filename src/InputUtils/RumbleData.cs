using System;
using UnityEngine;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// A controller vibration: motor strengths shaped over its duration by a curve.
    /// </summary>
    [Serializable]
    public class RumbleData
    {
        [Range(0f, 1f)]
        public float m_fLowFrequencyMotor = 0.5f;

        [Range(0f, 1f)]
        public float m_fHighFrequencyMotor = 0.5f;

        [Min(0f)]
        public float m_fDuration = 0.2f;

        /// <summary>
        /// Strength factor over the normalised duration (0 to 1). Without keys the strength stays
        /// constant.
        /// </summary>
        public AnimationCurve m_intensityCurve = new AnimationCurve();

        /// <summary>
        /// A looping rumble restarts its curve and runs until it is stopped.
        /// </summary>
        public bool m_bLoop = false;

        internal float fGetIntensity(float _fNormalizedTime)
        {
            if (m_intensityCurve == null || m_intensityCurve.length == 0)
            {
                return 1f;
            }

            return Mathf.Clamp01(m_intensityCurve.Evaluate(_fNormalizedTime));
        }
    }
}
