/*
 * Stores global ability tuning as a Unity asset: fixed ability references, timings, interrupt
 * flags, projectile tracking settings, three potency scaling sets, tooltip colors and localized
 * names. It derives from Odin's SerializedScriptableObject. Every value is set in the inspector
 * and most are read through read-only properties, while two public bool fields can be changed by
 * any holder of the asset. The functions map inputs onto these stored values: GetAbilityPotency
 * compares the tier of an ability's owner with its target's tier to pick a scaling set, and the
 * name and color lookups map tier or ability-type enums to localized strings or colors.
 */
using ELLEDEX.AbilityArea;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName ="AbilityConstants", menuName= "GameConstants/Abilities")]
    public class AbilityConstants : SerializedScriptableObject
    {
        /// <summary>
        /// Plain asset references to the abilities returned by RevertTransformAbility and
        /// RevertPossessAbility. They are null until assigned in the inspector.
        /// </summary>
        [UnityEngine.SerializeField] private AbilityBase m_revertTransformAbility;
        [UnityEngine.SerializeField] private AbilityBase m_revertPossessAbility;

        /// <summary>
        /// These durations are handed to callers exactly as entered. Nothing in this asset clamps
        /// zero or negative values.
        /// </summary>
        [SerializeField] private float m_fSelectFirstExtraSpellHoldDuration = 0.5f;
        [SerializeField] private float m_fAutoStowWandTime = 6.0f;
        [UnityEngine.SerializeField] private float m_fContinuousAbilityTickRate;

        [UnityEngine.SerializeField] private float m_fAbilityChargeToRecoveryTransition = 0.05f;
        [UnityEngine.SerializeField] private float m_fAbilityChargeToContinuousTransition = 0.05f;
        [UnityEngine.SerializeField] private float m_fAbilityCooldown;
        /// <summary>
        /// As multipliers, a value of 1 would leave the scaled activation unchanged. The defaults
        /// raise it by half for chilled and halve it for agile.
        /// </summary>
        [UnityEngine.SerializeField] private float m_fChilledAbilityActivationMultiplier = 1.5f;
        [UnityEngine.SerializeField] private float m_fAgileAbilityActivationMultiplier = 0.5f;
        [UnityEngine.SerializeField] private bool m_bAutoLockDuringRecovery;

        [SerializeField] private Color m_utilitySpellTooltipColor;
        [SerializeField] private Color m_offensiveSpellTooltipColor;
        [UnityEngine.SerializeField] private Color m_consumableTooltipColor;

        [SerializeField] private bool m_bInternalInterruptsInvokeRecovery = true;
        /// <summary>
        /// The two interrupt flags are independent. With both set, a player is interrupted by
        /// either kind of damage; with the defaults, only health damage interrupts.
        /// </summary>
        [SerializeField, UnityEngine.Tooltip("If true, Players are interrupted when health damage is taken.")]
        private bool m_bPlayerInterruptOnDamageTaken = true;
        [UnityEngine.SerializeField, UnityEngine.Tooltip("If true, Players are interrupted when shield damage is taken.")]
        private bool m_bPlayerInterruptOnShieldDamageTaken = false;

        /// <summary>
        /// Projectile tracking settings: the layer mask to test, the box scale, a range of 15 and a
        /// start offset of 3. They are only stored here and read by callers through the properties
        /// below.
        /// </summary>
        [UnityEngine.SerializeField] private LayerMask m_projectileTrackingMask;
        [SerializeField] private Vector3 m_v3ProjectileTrackingBoxScale = Vector3.one;
        [SerializeField] private float m_fProjectileTrackingRange = 15f;
        [SerializeField] private float m_fProjectileTrackingOverlapStartOffset = 3.0f;

        /// <summary>
        /// Prefab reference exposed through AbilityAreaPrefab. It stays null until assigned in the
        /// inspector.
        /// </summary>
        [UnityEngine.SerializeField] private ELLEDEX.AbilityArea.AbilityAreaObject p_abilityAreaPrefab;
        [SerializeField] private float m_fTrajectoryHeight = 3f;

        /// <summary>
        /// Unlike the other settings, these two are public fields, so any code holding the asset
        /// can change them at runtime. Because the asset instance is shared, every reader of it
        /// then sees the new value.
        /// </summary>
        public bool m_bDisablePoweredAbilities = false;
        public bool m_bCastAbilityWithSelection = true;

        //Potency Identifier
        public enum AbilityPotencyIdentifier
        {
            LowPotency, BasePotency, HighPotency
        }

        /// <summary>
        /// The three scaling sets that GetAbilityPotency chooses between by comparing the owner's
        /// tier with the target's tier.
        /// </summary>
        [UnityEngine.SerializeField] private AbilityPotency m_lowPotencyScaling;
        [UnityEngine.SerializeField] private AbilityPotency m_basePotencyScaling;
        [UnityEngine.SerializeField] private AbilityPotency m_highPotencyScaling;
        
        /// <summary>
        /// Localized tier names that GetLocalizedTierString looks up through its switch on the tier
        /// enum.
        /// </summary>
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameNoTier;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameTier1;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameTier2;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameTier3;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameTier4;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameMaxTier;

        /// <summary>
        /// Names for the only two ability types that GetLocalizedTypeString can return without
        /// throwing.
        /// </summary>
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameOffensiveSpell;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_localizedNameUtilitySpell;

        /// <summary>
        /// A serializable value type holding one set of scale factors. Because it is a struct, the
        /// properties that return it hand out copies, so callers cannot change the asset's stored
        /// scaling through them.
        /// </summary>
        [System.Serializable]
        public struct AbilityPotency
        {
            /// <summary>
            /// GetAbilityPotency chooses among the three sets by the field they are stored in and
            /// does not read this identifier.
            /// </summary>
            [UnityEngine.SerializeField] private AbilityPotencyIdentifier m_eAbilityPotencyIdentifier;
            [UnityEngine.SerializeField] private float m_fChannelingCostModifier;
            [UnityEngine.SerializeField] private float m_fChannelingTimeModifier;
            [UnityEngine.SerializeField] private float m_fChargeTimeModifier;
            [UnityEngine.SerializeField] private float m_fEffectGroupDurationModifier;

            [UnityEngine.SerializeField] private float m_fInstantDamageModifier;
            [UnityEngine.SerializeField] private float m_fDamagePerSecondModifier;
            [UnityEngine.SerializeField] private float m_fDamageOverDurationModifier;
            [UnityEngine.SerializeField] private float m_fExplosionForceModifier;
            [UnityEngine.SerializeField] private Vector3 m_v3LocalForceModifier;
            [UnityEngine.SerializeField] private float m_fDisableMovementDuration;

            [UnityEngine.SerializeField] private float m_fHitpointModifier;

            //---------------------------------------------------------------------
            #region Properties
            public AbilityPotencyIdentifier eAbilityPotencyIdentifier { get { return m_eAbilityPotencyIdentifier; } }
            public float fChannelingCostModifier { get { return m_fChannelingCostModifier; } }
            public float fChannelingTimeModifier { get { return m_fChannelingTimeModifier; } }
            public float fChargeTimeModifier { get { return m_fChargeTimeModifier; } }
            public float fEffectGroupDurationModifier { get { return m_fEffectGroupDurationModifier; } }
            public float fInstantDamageModifier { get { return m_fInstantDamageModifier; } }
            public float fDamagePerSecondModifier { get { return m_fDamagePerSecondModifier; } }
            public float fDamageOverDurationModifier { get { return m_fDamageOverDurationModifier; } }
            public float fExplosionForceModifier { get { return m_fExplosionForceModifier; } }
            public Vector3 v3LocalForceModifier { get { return m_v3LocalForceModifier; } }
            public float fDisableMovementDuration { get { return m_fDisableMovementDuration; } }
            public float fHitpointModifier { get { return m_fHitpointModifier; } }
            #endregion

        }

        //---------------------------------------------------------------------
        #region Properties
        public AbilityBase RevertTransformAbility { get { return m_revertTransformAbility; } }
        public AbilityBase RevertPossessAbility { get { return m_revertPossessAbility; } }

        public float fSelectFirstExtraSpellHoldDuration { get { return m_fSelectFirstExtraSpellHoldDuration; } }

        public float fAutoStowWandTime { get { return m_fAutoStowWandTime; } }

        public float fContinuousAbilityTickRate { get { return m_fContinuousAbilityTickRate; } }
       
        public float fAbilityCooldown { get { return m_fAbilityCooldown; } }

        public float fAbilityChargeToRecoveryTransition { get { return m_fAbilityChargeToRecoveryTransition; } }

        public float fAbilityChargeToContinuousTransition { get { return m_fAbilityChargeToContinuousTransition; } }

        public float fChilledAbilityActivationMultiplier { get { return m_fChilledAbilityActivationMultiplier; } }

        public float fAgileAbilityActivationMultiplier { get { return m_fAgileAbilityActivationMultiplier; } }

        public bool bAutoLockDuringRecovery { get { return m_bAutoLockDuringRecovery; } }

        //---------------------------------------------------------------------

        public Color ConsumableTooltipColor { get { return m_consumableTooltipColor; } }

        public bool bInternalInterruptsInvokeRecovery { get { return m_bInternalInterruptsInvokeRecovery; } }

        public bool bPlayerInterruptOnDamageTaken { get { return m_bPlayerInterruptOnDamageTaken; } }

        public bool bPlayerInterruptOnShieldDamageTaken { get { return m_bPlayerInterruptOnShieldDamageTaken; } }

        //---------------------------------------------------------------------

        public LayerMask ProjectileTrackingMask { get { return m_projectileTrackingMask; } }

        public Vector3 v3ProjectileTrackingBoxScale { get { return m_v3ProjectileTrackingBoxScale; } }

        public float fProjectileTrackingRange { get { return m_fProjectileTrackingRange; } }

        public float fProjectileTrackingOverlapStartOffset { get { return m_fProjectileTrackingOverlapStartOffset; } }

        public AbilityAreaObject AbilityAreaPrefab { get { return p_abilityAreaPrefab; } }

        public float fTrajectoryHeight { get { return m_fTrajectoryHeight; } }
        //---------------------------------------------------------------------

        public AbilityPotency LowPotencyScaling { get { return m_lowPotencyScaling; } }
        public AbilityPotency BasePotencyScaling { get { return m_basePotencyScaling; } }
        public AbilityPotency HighPotencyScaling { get { return m_highPotencyScaling; } }
        #endregion

        //---------------------------------------------------------------------
        #region Public Functions
        public AbilityPotency GetAbilityPotency(int _iOwnerAbilityTier, int _iTargetEntityTier)
        {
            // A tier of 0 on either side, or equal tiers, gives base scaling. Otherwise the
            // comparison decides: owner 2 against target 3 gives low potency, and owner 3 against
            // target 1 gives high potency.
            if (_iOwnerAbilityTier == _iTargetEntityTier || _iOwnerAbilityTier == 0 || _iTargetEntityTier == 0)
                return m_basePotencyScaling;

            else if (_iOwnerAbilityTier < _iTargetEntityTier)
                return m_lowPotencyScaling;

            else if (_iOwnerAbilityTier > _iTargetEntityTier)
                return m_highPotencyScaling;

            return m_basePotencyScaling;
        }

        //---------------------------------------------------------------------

        public string strTierName(EntityDataEnums.Tier _eTier)
        {
            // The null-conditional call returns null instead of throwing if the looked-up
            // LocalizedString reference is null. An unlisted tier still throws inside the lookup.
            return GetLocalizedTierString(_eTier)?.GetLocalizedString();
        }

        private UnityEngine.Localization.LocalizedString GetLocalizedTierString(EntityDataEnums.Tier _eTier)
        {
            switch (_eTier)
            {
                case EntityDataEnums.Tier.NoTier:
                    return m_localizedNameNoTier;
                case EntityDataEnums.Tier.Tier1:
                    return m_localizedNameTier1;
                case EntityDataEnums.Tier.Tier2:
                    return m_localizedNameTier2;
                case EntityDataEnums.Tier.Tier3:
                    return m_localizedNameTier3;
                case EntityDataEnums.Tier.Tier4:
                    return m_localizedNameMaxTier;
                case EntityDataEnums.Tier.MaxTier:
                    return m_localizedNameMaxTier;

                // Any tier value outside the listed cases, such as an out-of-range enum cast,
                // throws instead of returning null.
                default:
                    throw new System.NotImplementedException();
            }
        }

        //---------------------------------------------------------------------

        public string strTypeName(AbilityBase.AbilityType _eType)
        {
            // This uses the same null-tolerant pattern as strTierName, but the inner lookup throws
            // for every type except the two spell types before the null check is reached.
            return GetLocalizedTypeString(_eType)?.GetLocalizedString();
        }

        private UnityEngine.Localization.LocalizedString GetLocalizedTypeString(AbilityBase.AbilityType _eType)
        {
            switch (_eType)
            {
                case AbilityBase.AbilityType.OffensiveSpell:
                    return m_localizedNameOffensiveSpell;
                case AbilityBase.AbilityType.UtilitySpell:
                    return m_localizedNameUtilitySpell;
                case AbilityBase.AbilityType.EntityAbility:
                    // Entity and global abilities have no localized type name here. Asking for
                    // them throws NotImplementedException, so callers must pass only offensive or
                    // utility spells.
                    throw new System.NotImplementedException();
                case AbilityBase.AbilityType.GlobalAbility:
                    throw new System.NotImplementedException();
                default:
                    throw new System.NotImplementedException();
            }
        }

        //---------------------------------------------------------------------

        public Color GetAbilityTypeTooltipColor(AbilityBase.AbilityType _eType)
        {
            // Unlike the name lookup, the color lookup never throws: every type other than the two
            // spell types falls back to white.
            switch (_eType)
            {
                case AbilityBase.AbilityType.OffensiveSpell:
                    return m_offensiveSpellTooltipColor;
                case AbilityBase.AbilityType.UtilitySpell:
                    return m_utilitySpellTooltipColor;
                default:
                    return Color.white;
            }
        }
        #endregion
    }
}
