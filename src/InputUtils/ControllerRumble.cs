using System.Collections.Generic;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// Runs controller vibrations. Each frame a player's two motors take the strongest of the
    /// player's running rumbles, shaped by their curves; a rumble ends after its duration unless
    /// it loops, or when it is stopped.
    /// </summary>
    public class ControllerRumble : MonoBehaviourSingleton<ControllerRumble>
    {
        public const int c_iLowFrequencyMotor = 0;
        public const int c_iHighFrequencyMotor = 1;

        private readonly List<RumbleRuntimeData> m_liActiveRumbles = new List<RumbleRuntimeData>();
        private readonly Dictionary<int, Vector2> m_dictMotorLevels = new Dictionary<int, Vector2>();

        /// <summary>
        /// A duration below zero uses the rumble's own. Returns null without rumble data or player.
        /// </summary>
        public RumbleRuntimeData StartControllerRumble(int _iPlayerId, RumbleData _rumbleData, float _fDuration = -1f)
        {
            if (_rumbleData == null || _iPlayerId < 0)
            {
                return null;
            }

            RumbleRuntimeData rumble = new RumbleRuntimeData(_iPlayerId, _rumbleData, _fDuration < 0f ? _rumbleData.m_fDuration : _fDuration);
            m_liActiveRumbles.Add(rumble);
            UpdateMotorLevels();
            return rumble;
        }

        public void StopRumble(RumbleRuntimeData _rumble)
        {
            if (_rumble == null)
            {
                return;
            }

            _rumble.bFinished = true;
            if (m_liActiveRumbles.Remove(_rumble))
            {
                UpdateMotorLevels();
            }
        }

        /// <summary>
        /// The strength (0 to 1) the player's motor vibrates with now.
        /// </summary>
        public float fGetVibration(int _iPlayerId, int _iMotorIndex)
        {
            if (!m_dictMotorLevels.TryGetValue(_iPlayerId, out Vector2 v2Levels))
            {
                return 0f;
            }
            return _iMotorIndex == c_iLowFrequencyMotor ? v2Levels.x : v2Levels.y;
        }

        private void Update()
        {
            float fDeltaTime = Time.unscaledDeltaTime;
            for (int i = m_liActiveRumbles.Count - 1; i >= 0; i--)
            {
                RumbleRuntimeData rumble = m_liActiveRumbles[i];
                rumble.fElapsedTime += fDeltaTime;
                if (!rumble.RumbleData.m_bLoop && rumble.fElapsedTime >= rumble.fDuration)
                {
                    rumble.bFinished = true;
                    m_liActiveRumbles.RemoveAt(i);
                }
            }

            UpdateMotorLevels();
        }

        private void UpdateMotorLevels()
        {
            m_dictMotorLevels.Clear();
            for (int i = 0; i < m_liActiveRumbles.Count; i++)
            {
                RumbleRuntimeData rumble = m_liActiveRumbles[i];
                float fIntensity = rumble.RumbleData.fGetIntensity(rumble.fNormalizedTime);

                m_dictMotorLevels.TryGetValue(rumble.iPlayerId, out Vector2 v2Levels);
                v2Levels.x = Mathf.Max(v2Levels.x, rumble.RumbleData.m_fLowFrequencyMotor * fIntensity);
                v2Levels.y = Mathf.Max(v2Levels.y, rumble.RumbleData.m_fHighFrequencyMotor * fIntensity);
                m_dictMotorLevels[rumble.iPlayerId] = v2Levels;
            }
        }
    }
}
