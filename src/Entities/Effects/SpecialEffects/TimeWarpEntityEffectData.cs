/*
 * Holds a time warp effect's inspector settings and applies them. EnableTimeWarp asks GameTime to
 * lerp the time scale to the set value over the lerp duration. On each callback it lerps the
 * target mixer groups' pitch toward the normalized audio pitch and sets the inverse groups to its
 * reciprocal. DisableTimeWarp runs the same lerp back to a time scale of 1 and a pitch of 1.
 * CreateInstance builds the implementation that decides when these are called.
 */
using ELLEDEX.World;
using UnityEngine;
using UnityEngine.Audio;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    /// <summary>
    /// Handles the logic for time warping. (For example Slow Motion)
    /// </summary>
    public class TimeWarpEntityEffectData : EntitySpecialEffectData
    {
        /// <summary>
        /// The time scale the game is lerped to while the warp is on; the inspector limits it to 0
        /// to 1.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)]
        private float m_fTimeScale = 0.2f;

        [SerializeField, Min(0.0f)]
        private float m_fLerpDuration = 0.2f;

        /// <summary>
        /// Pitch as a percentage: fNormalizedAudioPitch divides it by 100, so the default 100 gives
        /// 1.0 and the range 1 to 1000 gives 0.01 to 10.
        /// </summary>
        [SerializeField,
        Range(1, 1000)]
        private float m_fAudioPitch = 100;

        [Tooltip("These Mixer Groups Pitches are changed to the set Audio Pitch."),
        SerializeField]
        private AudioMixerGroupPitchData[] m_arTargetPitchMixerGroups;

        [Tooltip("These Mixer Groups Pitches are changed to the inverse of the set Audio Pitch so they still sound normal."),
        SerializeField]
        private AudioMixerGroupPitchData[] m_arInversePitchMixerGroups;

        private const float c_fDefaultPitch = 1;

        internal float fNormalizedAudioPitch => m_fAudioPitch / 100;

        internal AudioMixerGroupPitchData[] arTargetPitchMixerGroups => m_arTargetPitchMixerGroups;
        internal AudioMixerGroupPitchData[] arInversePitchMixerGroups => m_arInversePitchMixerGroups;

        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new TimeWarpEntityEffectImplementation(this, _effectImplementationData);
        }

        /// <summary>
        /// Lerps the set time scale until the lerp duration is reached.
        /// </summary>
        internal void EnableTimeWarp()
        {
            // The lerp starts from the current pitch of the first target group, or from 1 when
            // there are no target groups. Only the first group is read, so every target group is
            // lerped from that one value.
            float fStartPitch = m_arTargetPitchMixerGroups.Length > 0 ? m_arTargetPitchMixerGroups[0].fGetPitch() : c_fDefaultPitch;
            GameTime.SetGameTimeScale(m_fTimeScale, m_fLerpDuration, (_fUpdateProgress, _fTimeScale) =>
            {
                float fLerpedPitch = Mathf.Lerp(fStartPitch, fNormalizedAudioPitch, _fUpdateProgress);
                SetMixerGroupPitches(m_arTargetPitchMixerGroups, fLerpedPitch);

                // The reciprocal of the lerped pitch lets the inverse groups offset the change: a
                // lerped pitch of 0.5 sets them to 2.
                float fInversePitch = c_fDefaultPitch * (c_fDefaultPitch / fLerpedPitch);
                SetMixerGroupPitches(m_arInversePitchMixerGroups, fInversePitch);
            });
        }

        /// <summary>
        /// Lerps the time scale back to normal until the lerp duration is reached.
        /// </summary>
        internal void DisableTimeWarp()
        {
            // With no target groups, the start falls back to the normalized warp pitch rather than
            // 1, so the inverse groups are lerped back from the warped reciprocal.
            float fStartPitch = m_arTargetPitchMixerGroups.Length > 0 ? m_arTargetPitchMixerGroups[0].fGetPitch() : fNormalizedAudioPitch;
            GameTime.SetGameTimeScale(1, m_fLerpDuration, (_fUpdateProgress, _fTimeScale) =>
            {
                float fLerpedPitch = Mathf.Lerp(fStartPitch, c_fDefaultPitch, _fUpdateProgress);
                SetMixerGroupPitches(m_arTargetPitchMixerGroups, fLerpedPitch);

                float fInversePitch = c_fDefaultPitch * (c_fDefaultPitch / fLerpedPitch);
                SetMixerGroupPitches(m_arInversePitchMixerGroups, fInversePitch);

            });

        }

        /// <summary>
        /// Sets the pitches of all of the AudioMixerGroups in this array.
        /// </summary>
        private void SetMixerGroupPitches(AudioMixerGroupPitchData[] _arMixerGroups, float _fPitch)
        {
            // Null entries are skipped, and each remaining group writes its own pitch parameter.
            for (int i = 0; i < _arMixerGroups.Length; i++)
            {
                AudioMixerGroupPitchData mixerGroup = _arMixerGroups[i];
                if (mixerGroup != null)
                {
                    mixerGroup.SetPitch(_fPitch);
                }
            }
        }

        /// <summary>
        /// Used to store information about what Parameters within a AudioMixerGroup should be modified when the Pitch is changed.
        /// </summary>
        [System.Serializable]
        internal class AudioMixerGroupPitchData
        {
            [SerializeField]
            private AudioMixerGroup m_audioMixerGroup;

            [SerializeField]
            private string m_strPitchParameterName;

            /// <summary>
            /// Does nothing when no mixer group or parameter name is set.
            /// </summary>
            internal void SetPitch(float _fPitch)
            {
                if (m_audioMixerGroup == null || string.IsNullOrEmpty(m_strPitchParameterName))
                    return;

                m_audioMixerGroup.audioMixer.SetFloat(m_strPitchParameterName, _fPitch);
            }

            /// <summary>
            /// An unset group reports 1, the default pitch, so EnableTimeWarp then lerps from
            /// normal pitch.
            /// </summary>
            internal float fGetPitch()
            {
                if (m_audioMixerGroup == null || string.IsNullOrEmpty(m_strPitchParameterName))
                    return 1.0f;

                m_audioMixerGroup.audioMixer.GetFloat(m_strPitchParameterName, out float _fPitch);
                return _fPitch;
            }
        }
    }
}
