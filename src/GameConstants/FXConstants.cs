/*
 * Holds the particle-system prefabs and audio clip assets used as feedback for interactions,
 * reflects, hardlock input, player teleports, hub-arrival rescues and dungeon modifier toggles.
 * Each value is assigned in the inspector on one asset and read back unchanged through a matching
 * read-only property, and GameConstants exposes the asset through its FXConstants property. No
 * slot is checked for being assigned, so a property returns null whenever its field was left
 * empty, and each caller has to handle that.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Audio;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    /// <summary>
    /// The Create menu entry sits under GameConstants/FXConstants, and a new asset is named
    /// FXConstants by default.
    /// </summary>
    [CreateAssetMenu(fileName = "FXConstants", menuName = "GameConstants/FXConstants")]
    public class FXConstants : ScriptableObject
    {
        /// <summary>
        /// The instant and continuous interaction effects share the single one-shot clip below; no
        /// separate continuous interaction sound exists.
        /// </summary>
        [SerializeField]
        private AutoRecycleParticleSystem m_vfxInstantInteraction = null;

        [SerializeField]
        private AutoRecycleParticleSystem m_vfxContinuousInteraction = null;

        [SerializeField]
        private AudioClipData m_sfxInteractionOneShot = null;

        [SerializeField]
        private AutoRecycleParticleSystem m_vfxDefeatVulnerable = null;

        [SerializeField]
        private AudioClipData m_sfxReflect = null;

        [SerializeField]
        private AutoRecycleParticleSystem m_vfxReflect = null;

        /// <summary>
        /// Four separate clips, one for each hardlock step: press, confirm, disable and directional
        /// switch.
        /// </summary>
        [SerializeField]
        private AudioClipData m_pressHardlockSFX = null;

        [SerializeField]
        private AudioClipData m_confirmHardlockSFX = null;

        [SerializeField]
        private AudioClipData m_disableHardlockSFX = null;

        [SerializeField]
        private AudioClipData m_directionalHardlockSwitchSFX = null;

        /// <summary>
        /// Teleporting uses a pair of effects, one for leaving and one for arriving, instead of a
        /// single effect.
        /// </summary>
        [SerializeField]
        private AutoRecycleParticleSystem m_playerTeleportLeaveVfx = null;

        [SerializeField]
        private AutoRecycleParticleSystem m_playerTeleportArriveVfx = null;

        [SerializeField]
        private AutoRecycleParticleSystem m_playerHubArrivalRescueVfx = null;

        [SerializeField]
        private AudioClipData m_playerHubArrivalRescueSfx = null;

        [SerializeField]
        private AudioClipData m_enableDungeonModifierSfx = null;

        [SerializeField]
        private AudioClipData m_disableDungeonModifierSfx = null;

        /// <summary>
        /// Each property returns the serialized reference itself, so swapping an asset in the
        /// inspector changes what every reader gets with no code change.
        /// </summary>
        public AutoRecycleParticleSystem VfxInstantInteraction => m_vfxInstantInteraction;

        public AutoRecycleParticleSystem VfxContinuousInteraction => m_vfxContinuousInteraction;

        public AudioClipData SfxInteractionOneShot => m_sfxInteractionOneShot;

        public AutoRecycleParticleSystem VfxDefeatVulnerable => m_vfxDefeatVulnerable;

        public AudioClipData SfxReflect => m_sfxReflect;

        public AutoRecycleParticleSystem VfxReflect => m_vfxReflect;

        public AudioClipData PressHardlockSFX => m_pressHardlockSFX;

        public AudioClipData ConfirmHardlockSFX => m_confirmHardlockSFX;

        public AudioClipData DisableHardlockSFX => m_disableHardlockSFX;

        public AudioClipData DirectionalHardlockSwitchSFX => m_directionalHardlockSwitchSFX;

        public AutoRecycleParticleSystem PlayerTeleportLeaveVfx => m_playerTeleportLeaveVfx;

        public AutoRecycleParticleSystem PlayerTeleportArriveVfx => m_playerTeleportArriveVfx;

        public AutoRecycleParticleSystem PlayerHubArrivalRescueVfx => m_playerHubArrivalRescueVfx;

        public AudioClipData PlayerHubArrivalRescueSfx => m_playerHubArrivalRescueSfx;

        public AudioClipData EnableDungeonModifierSfx => m_enableDungeonModifierSfx;

        public AudioClipData DisableDungeonModifierSfx => m_disableDungeonModifierSfx;
    }
}
