/*
 * Every public overload funnels into Play. Play spawns an AutoRecycleAudioSource from the prefab
 * held in the game constants at the given pose, sets the clip and the loop flag, copies the clip
 * settings and the 3D settings onto the AudioSource, and starts it. Null settings fall back to
 * shared default instances, so a caller can pass only a clip.
 */
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// Plays gameplay sounds on pooled audio sources set up with the clip's settings. One-shots
    /// return to the pool when done; loops play until StopPlaying is called on the returned
    /// source. A missing clip plays nothing and returns null.
    /// </summary>
    public class GameplaySFXHelper : MonoBehaviourSingleton<GameplaySFXHelper>
    {
        /// <summary>
        /// Shared defaults for callers that pass null. Here they are only passed to ApplyTo.
        /// </summary>
        private static readonly AudioClipSettings s_defaultClipSettings = new AudioClipSettings();
        private static readonly Audio3DSettings s_default3DSettings = new Audio3DSettings();

        /// <summary>
        /// Plays at the world origin; whether it is heard as 3D is up to the clip's spatial blend.
        /// </summary>
        public AutoRecycleAudioSource PlayOneShot(AudioClipData _audioClipData, Audio3DSettings _audio3DSettings = null, Object _sourceObject = null)
        {
            // A null pose means the sound is placed at the origin with no rotation.
            return PlayOneShot(_audioClipData, Vector3.zero, Quaternion.identity, _audio3DSettings, _sourceObject);
        }

        public AutoRecycleAudioSource PlayOneShot(AudioClipData _audioClipData, Object _parent)
        {
            // _parent becomes the source object used in the error log, not a transform to follow.
            // The call resolves to the origin overload, so the sound plays at the world origin.
            return PlayOneShot(_audioClipData, null, _parent);
        }

        public AutoRecycleAudioSource PlayOneShot(AudioClipData _audioClipData, Vector3 _v3WorldPosition, Quaternion _qRotation, Audio3DSettings _audio3DSettings = null, Object _sourceObject = null)
        {
            if (_audioClipData == null)
            {
                // Null data returns null before the clip check in Play is reached.
                return null;
            }

            return Play(_audioClipData.m_audioClip, _audioClipData.m_settings, _v3WorldPosition, _qRotation, null, _audio3DSettings, _sourceObject, false);
        }

        public AutoRecycleAudioSource PlayOneShot(AudioClip _audioClip, AudioClipSettings _clipSettings, Vector3 _v3WorldPosition, Quaternion _qRotation, Audio3DSettings _audio3DSettings = null, Object _sourceObject = null)
        {
            return Play(_audioClip, _clipSettings, _v3WorldPosition, _qRotation, null, _audio3DSettings, _sourceObject, false);
        }

        /// <summary>
        /// With a transform to follow, the source is its child and moves with it.
        /// </summary>
        public AutoRecycleAudioSource PlayLoop(AudioClipData _audioClipData, Vector3 _v3WorldPosition, Quaternion _qRotation, Transform _transformToFollow = null, Audio3DSettings _audio3DSettings = null, Object _sourceObject = null)
        {
            if (_audioClipData == null)
            {
                return null;
            }

            return Play(_audioClipData.m_audioClip, _audioClipData.m_settings, _v3WorldPosition, _qRotation, _transformToFollow, _audio3DSettings, _sourceObject, true);
        }

        public AutoRecycleAudioSource PlayLoop(AudioClip _audioClip, AudioClipSettings _clipSettings, Vector3 _v3WorldPosition, Quaternion _qRotation, Transform _transformToFollow = null, Audio3DSettings _audio3DSettings = null, Object _sourceObject = null)
        {
            return Play(_audioClip, _clipSettings, _v3WorldPosition, _qRotation, _transformToFollow, _audio3DSettings, _sourceObject, true);
        }

        private AutoRecycleAudioSource Play(AudioClip _audioClip, AudioClipSettings _clipSettings, Vector3 _v3WorldPosition, Quaternion _qRotation,
            Transform _transformToFollow, Audio3DSettings _audio3DSettings, Object _sourceObject, bool _bLoop)
        {
            if (_audioClip == null)
            {
                return null;
            }

            // The prefab is looked up on every call. A missing prefab is logged against the source
            // object, and nothing plays.
            AutoRecycleAudioSource prefab = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityAudioConstants.AutoRecycleAudioSourcePrefab;
            if (prefab == null)
            {
                Debug.LogError($"No audio source prefab to play {_audioClip.name} of {_sourceObject}.", _sourceObject);
                return null;
            }

            // _transformToFollow is passed to Spawn. The one-shot paths always pass null.
            AutoRecycleAudioSource instance = UnityObjectPooler.Spawn(prefab, _v3WorldPosition, _qRotation, _transformToFollow);

            AudioSource audioSource = instance.AudioSource;
            audioSource.clip = _audioClip;
            // Loop is set before the settings are applied. AudioClipSettings.ApplyTo writes only
            // volume, pitch, spatial blend and mixer group, so the clip and loop set here remain.
            audioSource.loop = _bLoop;
            (_clipSettings ?? s_defaultClipSettings).ApplyTo(audioSource);
            (_audio3DSettings ?? s_default3DSettings).ApplyTo(audioSource);
            // Playing makes isPlaying true, which the pooled component records in m_bWasPlaying.
            // When a non-looping clip ends, its next Update recycles it.
            audioSource.Play();

            // The caller keeps this instance as its handle. Calling StopPlaying on it ends a loop
            // and returns the source to the pool.
            return instance;
        }
    }
}
