/*
 * Fades a serialized UI Image toward a target alpha when the game event fires, using Unity's
 * Graphic.CrossFadeAlpha to run the fade.
 */
using ELLEDEX.GenericGameEvents;
using UnityEngine;
using UnityEngine.UI;
using WelroRix.Unity;

namespace ELLEDEX.GenericGameEvents
{
    public class CrossFadeAlphaGameEvent : GenericGameEventBase
    {
        #region Variables for Inspector Binding

        [SerializeField] private Image m_image = null;
        /// <summary>
        /// Target alpha, limited to 0..1 in the inspector; 0 fades the image fully out and 1 fades
        /// it fully in.
        /// </summary>
        [SerializeField, Range(0, 1)] private float m_fAlpha = 0f;
        [SerializeField, Min(0)] private float m_fDuration = 0.5f;
        [SerializeField] private bool m_bIgnoreTimeScale = true;

        #endregion Variables for Inspector Binding

        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_image == null)
            {
                return;
            }

            // With m_bIgnoreTimeScale true, the fade runs on unscaled time, so it still finishes
            // while Time.timeScale is 0.
            m_image.CrossFadeAlpha(m_fAlpha, m_fDuration, m_bIgnoreTimeScale);
        }
        #endregion
    }
}
