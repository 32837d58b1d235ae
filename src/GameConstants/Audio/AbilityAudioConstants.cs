/*
 * A configuration asset that holds the audio prefab, 3D settings and clips for ability
 * interruptions and consumable refills. GetAbilityInterruptionSfx maps the reason an ability use
 * finished to one of the interruption clips, or to null.
 */
using ELLEDEX.Audio;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GameConstants.Audio
{
    [CreateAssetMenu(fileName = "AbilityAudioConstants", menuName = "GameConstants/Audio/Abilities")]
    public class AbilityAudioConstants : ScriptableObject
    {
        /// <summary>
        /// Prefab exposed through AutoRecycleAudioSourcePrefab; the audio source used to play these
        /// clips.
        /// </summary>
        [SerializeField]
        private AutoRecycleAudioSource p_autoRecycleAudioSourcePrefab;

        #region  Interruption
        /// <summary>
        /// 3D settings shared by every interruption clip below.
        /// </summary>
        [SerializeField]
        private Audio3DSettings m_interruptionAudio3DSettings;

        [SerializeField]
        private AudioClipData m_sfxInterruptManually;
        [SerializeField]
        private AudioClipData m_sfxInterruptIncapacitated;
        [SerializeField]
        private AudioClipData m_sfxInterruptOutOfResource;
        [SerializeField]
        private AudioClipData m_sfxInterruptTargetLoss;
        #endregion
        #region Consumables
        /// <summary>
        /// 3D settings for the consumable refill clip.
        /// </summary>
        [SerializeField]
        private Audio3DSettings m_consumablesAudio3DSettings;

        [SerializeField]
        private AudioClipData m_sfxConsumableRefill;
        #endregion

        #region Properties
        public AutoRecycleAudioSource AutoRecycleAudioSourcePrefab => p_autoRecycleAudioSourcePrefab;
        public Audio3DSettings InterruptionAudio3DSettings => m_interruptionAudio3DSettings;
        public Audio3DSettings ConsumablesAudio3DSettings => m_consumablesAudio3DSettings;

        public AudioClipData SfxConsumableRefill => m_sfxConsumableRefill;
        #endregion

        public AudioClipData GetAbilityInterruptionSfx(EntityAbilityHandler.FinishUsingAbilityMode _eInterruptMode)
        {
            switch (_eInterruptMode)
            {
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually:
                    return m_sfxInterruptManually;
                // Incapacitation, special-effect interruption and taking damage all share the
                // incapacitated clip, so changing that one asset changes all three sounds.
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedIncapacitated:
                    return m_sfxInterruptIncapacitated;
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedBySpecialEffect:
                    return m_sfxInterruptIncapacitated;
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedDamageTaken:
                    return m_sfxInterruptIncapacitated;
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource:
                    return m_sfxInterruptOutOfResource;
                case EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss:
                    return m_sfxInterruptTargetLoss;
                // Any mode not listed here, including ones that are not interruptions, yields
                // null, and callers must allow for no clip.
                default:
                    return null;
            }
        }
    }
}
