/*
 * Plays an Animation component's clip, optionally swapping in an override clip for one playback.
 * The current default clip is cached, the override is added and made the default, and after the
 * played clip's length a coroutine on the shared Coroutiner removes the override and restores the
 * cached clip.
 */
using WelroRix.Unity;
using System.Collections;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class TriggerAnimationClipGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private Animation m_animation = null;
        [SerializeField]
        private AnimationClip m_animationClipOverride = null;

        /// <summary>
        /// Default clip held before the override was applied, restored once the override has
        /// played.
        /// </summary>
        private AnimationClip m_animationCache = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_animation == null)
                return;

            if(m_animationClipOverride != null)
            {
                if(m_animation.clip != null)
                {
                    m_animationCache = m_animation.clip;
                }

                m_animation.AddClip(m_animationClipOverride, m_animationClipOverride.name);
                m_animation.clip = m_animationClipOverride;
            }

            m_animation.Play();

            // The duration comes from the clip that is now the default. Example: a 1.5 second
            // override is removed after 1.5 seconds of scaled time.
            Coroutiner.Instance.StartCoroutine(coroRemoveOverride(m_animation.clip.length));
        }

        private IEnumerator coroRemoveOverride(float _fClipDuration)
        {
            yield return new WaitForSeconds(_fClipDuration);

            RevertAnimationCompoonent();
        }

        /// <summary>
        /// Reverts the actual component to the previous state before the event 
        /// was triggered and removes/caches the override clip.
        /// </summary>
        private void RevertAnimationCompoonent()
        {
            if (m_animationClipOverride != null)
            {
                m_animation.RemoveClip(m_animationClipOverride);
                // Cleared so that, with nothing cached, the component is left without a default
                // clip rather than keeping the removed override.
                m_animation.clip = null;
            }

            if (m_animationCache != null)
            {
                m_animation.clip = m_animationCache;
                m_animationCache = null;
            }
        }
    }
}
