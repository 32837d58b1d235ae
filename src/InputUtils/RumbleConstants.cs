/*
 * An editor-created asset that holds one vibration setting for each of twelve gameplay moments and
 * exposes each through a read-only property. Every field starts as a new RumbleData, so a fresh
 * asset returns the RumbleData defaults (both motors at 0.5, 0.2 seconds, an empty curve, not
 * looping) until it is edited in the inspector. Because RumbleData is a class, each property
 * returns the stored object itself rather than a copy, so changing a value through a property
 * changes it for every reader of this asset.
 */
using UnityEngine;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// The controller vibrations of gameplay moments.
    /// </summary>
    [CreateAssetMenu(fileName = "RumbleConstants", menuName = "GameConstants/Input/RumbleConstants")]
    public class RumbleConstants : ScriptableObject
    {
        /// <summary>
        /// Unity fills these private fields from the saved asset data; the initialisers only set
        /// the values a newly created asset starts with.
        /// </summary>
        [SerializeField]
        private RumbleData m_onInteractionRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_onHoldInteractionRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_onPlayerTakeDamageRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_onAbilityInterruptedRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_onHardlockStateChangedRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_abilityActivationRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_continuousAbilityCastingRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_chargeAbilityRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_enterMinimumPowerLevelRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_enterMediumPowerLevelRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_enterMaximumPowerLevelRumble = new RumbleData();

        [SerializeField]
        private RumbleData m_maxPowerLevelReachedRumble = new RumbleData();

        /// <summary>
        /// Only the getter is exposed: the stored setting can be edited through it but never
        /// replaced with another object.
        /// </summary>
        public RumbleData OnInteractionRumble => m_onInteractionRumble;

        public RumbleData OnHoldInteractionRumble => m_onHoldInteractionRumble;

        public RumbleData OnPlayerTakeDamageRumble => m_onPlayerTakeDamageRumble;

        public RumbleData OnAbilityInterruptedRumble => m_onAbilityInterruptedRumble;

        public RumbleData OnHardlockStateChangedRumble => m_onHardlockStateChangedRumble;

        public RumbleData AbilityActivationRumble => m_abilityActivationRumble;

        public RumbleData ContinuousAbilityCastingRumble => m_continuousAbilityCastingRumble;

        public RumbleData ChargeAbilityRumble => m_chargeAbilityRumble;

        public RumbleData EnterMinimumPowerLevelRumble => m_enterMinimumPowerLevelRumble;

        public RumbleData EnterMediumPowerLevelRumble => m_enterMediumPowerLevelRumble;

        public RumbleData EnterMaximumPowerLevelRumble => m_enterMaximumPowerLevelRumble;

        public RumbleData MaxPowerLevelReachedRumble => m_maxPowerLevelReachedRumble;
    }
}
