/*
 * Tracks one rumble while it plays: the player id, the settings and the duration are fixed at
 * creation, while the elapsed time and the finished flag can be changed only inside this assembly.
 */
namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// A rumble that is running on one player's controllers; handed out so it can be stopped.
    /// </summary>
    public class RumbleRuntimeData
    {
        public int iPlayerId { get; }

        public RumbleData RumbleData { get; }

        public float fDuration { get; }

        public float fElapsedTime { get; internal set; }

        public bool bFinished { get; internal set; }

        internal RumbleRuntimeData(int _iPlayerId, RumbleData _rumbleData, float _fDuration)
        {
            iPlayerId = _iPlayerId;
            RumbleData = _rumbleData;
            fDuration = _fDuration;
        }

        internal float fNormalizedTime
        {
            get
            {
                // A zero or negative duration counts as already at the end of the curve and also
                // keeps the division below from dividing by zero.
                if (fDuration <= 0f)
                {
                    return 1f;
                }

                // Example with a 0.2 second duration and 0.5 seconds elapsed: a looping rumble
                // wraps to about 0.1, which gives about 0.5, while a non-looping one gives 2.5,
                // which is clamped to 1.
                float fTime = RumbleData.m_bLoop ? fElapsedTime % fDuration : fElapsedTime;
                return UnityEngine.Mathf.Clamp01(fTime / fDuration);
            }
        }
    }
}
