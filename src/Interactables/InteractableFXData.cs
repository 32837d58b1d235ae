/*
 * Defines a ScriptableObject asset, created from the Interactable FX Data menu, that holds the
 * sound clips for each interactable state plus shared 3D audio settings. State classes read it
 * through an interactable's FXData. On entering a state they play a one-shot clip and start a loop
 * clip that becomes the state machine's current loop, for example ActivationDelayOneShotSfx with
 * ActivationDelayLoopSfx, and ActivationOneShotSfx with ActiveLoopSfx.
 */
using ELLEDEX.Audio;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.Interactables
{
    [CreateAssetMenu(fileName = "InteractableFXData_", menuName = "Interactable FX Data")]
    public class InteractableFXData : ScriptableObject
    {
        public Audio3DSettings Audio3DSettings { get => m_audio3DSettings; }
        
        [SerializeField]
        //Doesn't play during time between interaction and the start of the activation damage.
        private AudioClipData m_chargeOneShotSfx;
        [SerializeField]
        //plays during time between interaction and the start of the activation damage.
        [FormerlySerializedAs("m_chargeSfx")]
        private AudioClipData m_chargeLoopSfx;
        [SerializeField]
        private AudioClipData m_activationDelayOneShotSfx;
        /// <summary>
        /// Values stored under the names given in FormerlySerializedAs still load into these
        /// fields, so those names have to stay for assets saved with them.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs( "m_activationDelaySfx")]
        private AudioClipData m_activationDelayLoopSfx;
        [SerializeField]
        [FormerlySerializedAs("m_activationSfx")]
        private AudioClipData m_activationOneShotSfx;
        [SerializeField]
        private AudioClipData m_activeLoopSfx;
        [SerializeField]
        private AudioClipData m_deactivationDelayOneShotSfx;
        [SerializeField]
        [FormerlySerializedAs("m_deactivationDelaySfx")]
        private AudioClipData m_deactivationDelayLoopSfx;
        [SerializeField]
        [FormerlySerializedAs("m_deactivationSfx")]
        private AudioClipData m_deactivationOneShotSfx;
        [SerializeField]
        private AudioClipData inactiveLoopSfx;

        /// <summary>
        /// Starts as a new instance, so a freshly created asset does not hold null settings.
        /// </summary>
        [SerializeField]
        private Audio3DSettings m_audio3DSettings = new Audio3DSettings();

        public AudioClipData ChargeOneShotSfx { get => m_chargeOneShotSfx; }
        public AudioClipData ChargeLoopSfx { get => m_chargeLoopSfx; }
        public AudioClipData ActivationDelayOneShotSfx { get => m_activationDelayOneShotSfx; }
        public AudioClipData ActivationDelayLoopSfx { get => m_activationDelayLoopSfx; }

        public AudioClipData ActiveLoopSfx { get => m_activeLoopSfx; }

        public AudioClipData ActivationOneShotSfx { get => m_activationOneShotSfx; }
        public AudioClipData DeactivationDelayOneShotSfx { get => m_deactivationDelayOneShotSfx; }
        public AudioClipData DeactivationDelayLoopSfx { get => m_deactivationDelayLoopSfx; }
        public AudioClipData InactiveLoopSfx { get => inactiveLoopSfx; }
        public AudioClipData DeactivationOneShotSfx { get => m_deactivationOneShotSfx; }
    }
}
