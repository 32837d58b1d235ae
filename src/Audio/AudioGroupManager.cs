/*
 * Keeps one GroupPlayback per zone group, created on the group's first Play, and drives all of
 * them from Update, which the owner must call each frame. Play and Stop only set flags and queue
 * values. Update then moves m_fFade toward 1 or 0 at the group's fade durations, scales the source
 * volume by it, and moves to the next clip when one ends. A finished fade-out goes through
 * EndFadeOut, which pauses or stops the source and then starts any playlist queued during the
 * fade.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// Plays one playlist per audio zone group on its own AudioSource. Switching or stopping a
    /// group fades the playing clip out first; a new playlist fades in.
    /// </summary>
    public class AudioGroupManager
    {
        /// <summary>
        /// Per-group state. m_fFade runs from 0 to 1 and multiplies the playlist volume. m_playlist
        /// is null while the group is idle. m_bPaused marks a paused source that keeps its playlist
        /// so it can resume.
        /// </summary>
        private class GroupPlayback
        {
            public AudioZoneGroup m_group;
            public AudioSource m_audioSource;
            public AudioPlaylist m_playlist;
            public bool m_bShuffle;
            public bool m_bLoop;
            public bool m_bPauseAfterFadeOut;
            public int m_iClipIndex;
            public float m_fFade;
            public bool m_bFadingOut;
            public bool m_bPaused;

            // Started once the fade-out of the playing playlist has ended.
            public AudioPlaylist m_pendingPlaylist;
            /// <summary>
            /// Options for m_pendingPlaylist, which EndFadeOut passes to StartPlaylist.
            /// </summary>
            public bool m_bPendingShuffle;
            public bool m_bPendingLoop;
            public bool m_bPendingPauseAfterFadeOut;
        }

        private readonly Transform m_tParent;
        /// <summary>
        /// Nothing in this class removes entries, so each group keeps its GameObject and source
        /// once created.
        /// </summary>
        private readonly Dictionary<AudioZoneGroup, GroupPlayback> m_dictPlaybacks = new Dictionary<AudioZoneGroup, GroupPlayback>();

        public AudioGroupManager(Transform _tParent)
        {
            m_tParent = _tParent;
        }

        public void Play(AudioZoneGroup _group, AudioPlaylist _playlist, bool _bShuffle, bool _bLoop, bool _bPauseAfterFadeOut)
        {
            // An empty playlist is ignored, because StartClip and the % in iGetNextClipIndex need
            // at least one clip.
            if (_group == null || _playlist == null || _playlist.iClipCount == 0)
            {
                return;
            }

            GroupPlayback playback = GetOrCreatePlayback(_group);

            // The same playlist keeps its clip: a fade-out is turned back into a fade-in and a
            // paused source resumes where it stopped.
            if (playback.m_playlist == _playlist)
            {
                playback.m_pendingPlaylist = null;
                playback.m_bFadingOut = false;
                playback.m_bShuffle = _bShuffle;
                playback.m_bLoop = _bLoop;
                playback.m_bPauseAfterFadeOut = _bPauseAfterFadeOut;
                // Loop is written to the source here, because StartClip may not run on this path.
                playback.m_audioSource.loop = _bLoop;

                if (playback.m_bPaused)
                {
                    playback.m_bPaused = false;
                    playback.m_audioSource.UnPause();
                }
                else if (!playback.m_audioSource.isPlaying)
                {
                    // A stopped source restarts its current clip and keeps its fade value, so
                    // Update fades it in from where it was.
                    StartClip(playback);
                }
                return;
            }

            // Another playlist still audible is faded out before the new one starts.
            if (playback.m_playlist != null && !playback.m_bPaused && playback.m_fFade > 0f)
            {
                playback.m_bFadingOut = true;
                // Calling Play again during the fade-out only replaces the queued playlist and its
                // options.
                playback.m_pendingPlaylist = _playlist;
                playback.m_bPendingShuffle = _bShuffle;
                playback.m_bPendingLoop = _bLoop;
                playback.m_bPendingPauseAfterFadeOut = _bPauseAfterFadeOut;
                return;
            }

            // Reached on a first play, after a finished stop, or when the old playlist is paused
            // or already at fade 0. Nothing is audible in those cases, so the new playlist
            // replaces the old one at once.
            StartPlaylist(playback, _playlist, _bShuffle, _bLoop, _bPauseAfterFadeOut);
        }

        public void Stop(AudioZoneGroup _group)
        {
            if (_group == null || !m_dictPlaybacks.TryGetValue(_group, out GroupPlayback playback) || playback.m_playlist == null)
            {
                return;
            }

            // With nothing queued, EndFadeOut stops or pauses instead of switching. A paused group
            // is left as it is.
            playback.m_pendingPlaylist = null;
            if (!playback.m_bPaused)
            {
                playback.m_bFadingOut = true;
            }
        }

        public void Update(float _fDeltaTime)
        {
            foreach (GroupPlayback playback in m_dictPlaybacks.Values)
            {
                // Idle and paused groups are skipped, so their fade and volume stay frozen.
                if (playback.m_playlist == null || playback.m_bPaused)
                {
                    continue;
                }

                if (playback.m_bFadingOut)
                {
                    // Example: with fFadeOutDuration 2 and a 0.5 s frame, the fade drops by 0.25
                    // per frame, so it goes from 1 to 0 in four frames.
                    playback.m_fFade = fStep(playback.m_fFade, -_fDeltaTime, playback.m_group.fFadeOutDuration);
                    if (playback.m_fFade <= 0f)
                    {
                        EndFadeOut(playback);
                        // This skips the volume line below, which matters because m_playlist may
                        // be null after EndFadeOut.
                        continue;
                    }
                }
                else
                {
                    playback.m_fFade = fStep(playback.m_fFade, _fDeltaTime, playback.m_group.fFadeInDuration);

                    // A clip that ended without looping hands over to the next one of the playlist.
                    if (!playback.m_audioSource.isPlaying)
                    {
                        // A looping source keeps isPlaying true, so only non-looping playlists
                        // advance here.
                        playback.m_iClipIndex = iGetNextClipIndex(playback);
                        StartClip(playback);
                    }
                }

                // Example: a playlist volume of 0.8 at fade 0.5 gives a volume of 0.4.
                playback.m_audioSource.volume = playback.m_playlist.fVolume * playback.m_fFade;
            }
        }

        /// <summary>
        /// Moves the fade by delta/duration and clamps it to 0..1. A zero duration jumps straight
        /// to 0 for a negative delta or to 1 otherwise. Example: duration 1, fade 0.3, delta 0.1
        /// gives 0.4.
        /// </summary>
        private static float fStep(float _fFade, float _fDeltaTime, float _fDuration)
        {
            if (_fDuration <= 0f)
            {
                return _fDeltaTime < 0f ? 0f : 1f;
            }

            return Mathf.Clamp01(_fFade + _fDeltaTime / _fDuration);
        }

        /// <summary>
        /// The source pauses only when that was asked for and nothing is queued. A paused group
        /// keeps m_playlist, so Play with the same playlist resumes it. Otherwise m_playlist is
        /// cleared, which marks the group idle for Play, Stop and Update.
        /// </summary>
        private void EndFadeOut(GroupPlayback _playback)
        {
            _playback.m_fFade = 0f;
            _playback.m_bFadingOut = false;
            _playback.m_audioSource.volume = 0f;

            if (_playback.m_bPauseAfterFadeOut && _playback.m_pendingPlaylist == null)
            {
                _playback.m_audioSource.Pause();
                _playback.m_bPaused = true;
            }
            else
            {
                _playback.m_audioSource.Stop();
                _playback.m_playlist = null;
            }

            if (_playback.m_pendingPlaylist != null)
            {
                AudioPlaylist next = _playback.m_pendingPlaylist;
                _playback.m_pendingPlaylist = null;
                // The queue is cleared before StartPlaylist, so the queued playlist starts only
                // once.
                StartPlaylist(_playback, next, _playback.m_bPendingShuffle, _playback.m_bPendingLoop, _playback.m_bPendingPauseAfterFadeOut);
            }
        }

        private void StartPlaylist(GroupPlayback _playback, AudioPlaylist _playlist, bool _bShuffle, bool _bLoop, bool _bPauseAfterFadeOut)
        {
            _playback.m_playlist = _playlist;
            _playback.m_bShuffle = _bShuffle;
            _playback.m_bLoop = _bLoop;
            _playback.m_bPauseAfterFadeOut = _bPauseAfterFadeOut;
            _playback.m_bPaused = false;
            _playback.m_bFadingOut = false;
            _playback.m_fFade = 0f;
            // Integer Random.Range excludes the upper bound, so a shuffled start picks from 0 to
            // iClipCount-1.
            _playback.m_iClipIndex = _bShuffle ? Random.Range(0, _playlist.iClipCount) : 0;
            StartClip(_playback);
        }

        private static void StartClip(GroupPlayback _playback)
        {
            AudioSource audioSource = _playback.m_audioSource;
            audioSource.clip = _playback.m_playlist.GetClip(_playback.m_iClipIndex);
            audioSource.loop = _playback.m_bLoop;
            // A new playlist has fade 0, so its clip starts silent and Update raises the volume.
            audioSource.volume = _playback.m_playlist.fVolume * _playback.m_fFade;
            audioSource.Play();
        }

        private static int iGetNextClipIndex(GroupPlayback _playback)
        {
            int iCount = _playback.m_playlist.iClipCount;
            if (_playback.m_bShuffle && iCount > 1)
            {
                // Any clip but the one that just ended.
                int iIndex = Random.Range(0, iCount - 1);
                // Example: with 4 clips and the last index 2, Range(0,3) gives 0 to 2, and a 2
                // shifts to 3. The results are 0, 1 or 3 with equal odds.
                return iIndex >= _playback.m_iClipIndex ? iIndex + 1 : iIndex;
            }

            // In order with wrap-around: index 3 of 4 goes to 0. A shuffled playlist of a single
            // clip also takes this path and repeats that clip.
            return (_playback.m_iClipIndex + 1) % iCount;
        }

        private GroupPlayback GetOrCreatePlayback(AudioZoneGroup _group)
        {
            if (m_dictPlaybacks.TryGetValue(_group, out GroupPlayback playback))
            {
                return playback;
            }

            GameObject goSource = new GameObject("AudioGroup_" + _group.name);
            goSource.transform.SetParent(m_tParent, false);
            AudioSource audioSource = goSource.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // The source is 2D and routed to the group's mixer group.
            audioSource.spatialBlend = 0f;
            audioSource.outputAudioMixerGroup = _group.OutputMixerGroup;

            playback = new GroupPlayback { m_group = _group, m_audioSource = audioSource };
            m_dictPlaybacks.Add(_group, playback);
            return playback;
        }
    }
}
