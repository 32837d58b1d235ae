/*
 * Builds an editor-facing override layer on top of an ability's activation data: each configurable
 * value is either taken from the referenced ability or, when its checkbox is ticked, from this
 * object's own inherited field. The "Actual" properties resolve that choice for the values that
 * decide which other fields matter (activation type, charge times, tick rate, channeling, pitch
 * increase). The protected overrides of the base's show/hide/disable/colour members are all
 * derived from those resolved values and from the checkboxes, so toggling one checkbox or changing
 * the ability's activation type changes what the rest reports. The private "Unmodified" getters
 * mirror the ability's current values and fall back to defaults when no ability is assigned.
 */
using System;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Artifacts
{
    /// <summary>
    /// Can be used to modify an <see cref="AbilityBase"/> before being injected into an <see cref="entityInteration"/>.
    /// It will only take those modifications into account that were explicitly checked by the modification checkboxes.
    /// </summary>
    [Serializable]
    public class ArtifactActivationData : AbilityBase.AbilityActivationData
    {
        /// <summary>
        /// Ability whose activation data supplies every value whose checkbox is left unticked; it
        /// is serialized but hidden in the inspector. When it is unassigned, the "Actual" resolvers
        /// mostly fall back to this object's own fields and the "Unmodified" getters return
        /// defaults.
        /// </summary>
        [SerializeField, HideInInspector] private AbilityBase m_ability;
        private AbilityBase.AbilityArcheType m_eActualAbilityArcheType;

        //------------------------------------------------------------------------------------------

        #region Activation Modification Checkboxes
        
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyActivationType = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyCustomTickRate = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyShowChargeBar = false;
        /// <summary>
        /// One checkbox governs all three charge thresholds: the charge, medium and max charge time
        /// resolvers below each test only this flag.
        /// </summary>
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyChargeTime = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyRecoveryTime = false;
        /// <summary>
        /// Covers the base, medium and max activation costs together; the three unmodified cost
        /// getters are all shown or hidden off this one flag.
        /// </summary>
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyActivationCost = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyUnlockLookDirection = false;
        /// <summary>
        /// Besides choosing the source of the channeled flag, this also affects whether the channel
        /// time is shown, because that visibility depends on the resolved channeled value.
        /// </summary>
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyIsChanneled = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyChannelTime = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyChannelCost = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyVfxChargeOnSelf = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyVfxActivateOnSelf = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyVfxEnterPowerlevel = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyVfxContinuousOnSelf = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyVfxOnTarget = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyChargeAbilityLine = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyContinousAbilityLine = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifyAudio3dSettings = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxChargeOnEnter = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxChargeLoop = false;
        /// <summary>
        /// Also decides whether the max charge pitch is relevant, since that field's visibility
        /// reads the resolved pitch-increase flag rather than its own checkbox.
        /// </summary>
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxIncreaseChargeLoopPitch = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxMaxChargePitch = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxActivateOneShot = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxEnterPowerLevel = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxContinuousLoop = false;
        [SerializeField]
        [ActivationModificationCheckbox]
        private bool m_bModifySfxOnEndOneShot = false;

        #region Custom Attributes

        /// <summary>
        /// Marker attribute with no members, applied to every checkbox field in this region so they
        /// can be picked out by attribute type.
        /// </summary>
        [IncludeMyAttributes]
        private class ActivationModificationCheckboxAttribute : Attribute
        {
        }

        /// <summary>
        /// Marker attribute with no members, applied to the read-only getters that mirror the
        /// referenced ability's values.
        /// </summary>
        [IncludeMyAttributes]
        private class UnmodifiedActivationData : Attribute
        {
        }

        #endregion
        
        #endregion

        #region Property Replacements

        /// <summary>
        /// Activation type this object will effectively use: the ability's type when the checkbox
        /// is off and an ability is assigned, otherwise the inherited field. Most visibility rules
        /// below branch on this value, so a change in the ability's type changes them even when
        /// nothing here is modified.
        /// </summary>
        internal AbilityBase.ActivationType eActualActivationType
        {
            get
            {
                // Both conditions are needed: with no ability there is nothing to inherit, so the
                // local field is used even if the checkbox is unticked.
                if (!m_bModifyActivationType && m_ability != null)
                    return m_ability.ActivationData.m_eActivationType;
                return m_eActivationType;
            }
        }
        /// <summary>
        /// True for the two continuous activation types; drives tick rate, channeling, continuous
        /// VFX and the continuous loop sound.
        /// </summary>
        private bool bActualContinuous
        {
            get => eActualActivationType == AbilityBase.ActivationType.InstantContinuous
                || eActualActivationType == AbilityBase.ActivationType.ChargedContinuous;
        }
        /// <summary>
        /// Powercharged counts as charged here, so charge-related fields stay relevant for it,
        /// unlike the charge ability line further down, which excludes it.
        /// </summary>
        private bool bActualCharged
        {
            get => (eActualActivationType == AbilityBase.ActivationType.ChargedActivation
                || eActualActivationType == AbilityBase.ActivationType.ChargedContinuous
                || eActualActivationType == AbilityBase.ActivationType.Powercharged);
        }
        /// <summary>
        /// Resolves the charge time with the same rule as the activation type. Example: checkbox
        /// off, ability charge time 2.0, local 0.5 gives 2.0; checkbox on gives 0.5.
        /// </summary>
        private float bActualChargeTime
        {
            get
            {
                if (!m_bModifyChargeTime && m_ability != null)
                    return m_ability.ActivationData.m_fChargeTime;
                return m_fChargeTime;
            }
        }
        /// <summary>
        /// Same rule as the charge time and keyed to the same checkbox, so the medium threshold
        /// can't be overridden on its own.
        /// </summary>
        private float bActualMediumChargeTime
        {
            get
            {
                if (!m_bModifyChargeTime && m_ability != null)
                    return m_ability.ActivationData.m_fMediumChargeTime;
                return m_fMediumChargeTime;
            }
        }
        private float bActualMaxChargeTime
        {
            get
            {
                if (!m_bModifyChargeTime && m_ability != null)
                    return m_ability.ActivationData.m_fMaxChargeTime;
                return m_fMaxChargeTime;
            }
        }
        /// <summary>
        /// Only the Powercharged type enables the medium/max variants of costs, effects and sounds
        /// below.
        /// </summary>
        private bool bActualPowerCharged
        {
            get => eActualActivationType == AbilityBase.ActivationType.Powercharged;
        }
        /// <summary>
        /// Whether a custom tick rate is effectively in use, resolved from the ability unless its
        /// checkbox is ticked or no ability is assigned.
        /// </summary>
        private bool bActualCustomTickRate
        {
            get
            {
                if ((!m_bModifyCustomTickRate && m_ability != null))
                    return m_ability.ActivationData.m_bCustomTickRate;
                return m_bCustomTickRate;
            }
        }

        /// <summary>
        /// Maps a flag to the shared colours defined on AbilityBase: ModifiedColor when true,
        /// UnmodifiedColor when false; every colour override in this class goes through here.
        /// </summary>
        private Color GetColor(bool _bValue)
        {
            return _bValue ? AbilityBase.ModifiedColor : AbilityBase.UnmodifiedColor;
        }

        #endregion
        #region ActivationType Overrides
        
        /// <summary>
        /// Hides the local activation type until the checkbox is ticked, so only overridden values
        /// are edited on this object.
        /// </summary>
        protected override bool v_bHideActivationType => !m_bModifyActivationType;
        /// <summary>
        /// Keeps the base class rule for disabling the activation type unchanged.
        /// </summary>
        protected override bool v_bDisableActivationType => base.v_bDisableActivationType;
        /// <summary>
        /// Opposite of the local field's visibility: the ability's type is meant to be displayed
        /// exactly when the local one is hidden.
        /// </summary>
        private bool bShowUnmodifiedActivationType => !m_bModifyActivationType;
        [UnmodifiedActivationData]
        private AbilityBase.ActivationType eUnmodifiedActivationType
        {
            get
            {
                // Without an ability there is no inherited type, so ChargedActivation is returned
                // as a default.
                if (!m_ability)
                    return AbilityBase.ActivationType.ChargedActivation;
                return m_ability.ActivationData.m_eActivationType;
            }
        }
        protected override Color GetActivationTypeColor => GetColor(m_bModifyActivationType);

        #endregion
        #region TickRate Overrides
        /// <summary>
        /// The custom tick rate option only matters for continuous activation types, whichever side
        /// supplies the type.
        /// </summary>
        private bool bShowModifyCustomTickRate => bActualContinuous;
        protected override bool v_bShowCustomTickRate => bActualContinuous;
        protected override bool v_bHideCustomTickRate => !m_bModifyCustomTickRate;
        /// <summary>
        /// The tick rate is editable only when both the checkbox is ticked and a custom tick rate
        /// is effectively in use. Example: checkbox on but the resolved custom flag false gives
        /// true, so the field is disabled.
        /// </summary>
        protected override bool bDisableTickRate => !bActualCustomTickRate || !m_bModifyCustomTickRate;
        /// <summary>
        /// Shows the local tick rate only under the same two conditions that keep it editable.
        /// </summary>
        protected override bool v_bShowTickRate => m_bModifyCustomTickRate && bActualCustomTickRate;
        /// <summary>
        /// Ability's custom-tick-rate flag is relevant to show when the type is continuous and this
        /// object does not override it.
        /// </summary>
        private bool bShowUnmodifiedCustomTickRate => v_bShowCustomTickRate && !m_bModifyCustomTickRate;
        /// <summary>
        /// Ability tick rate is relevant either when nothing is overridden or when the override
        /// turns custom tick rate off. Example: checkbox on, resolved flag false gives false ||
        /// true = true.
        /// </summary>
        private bool bShowUnmodifiedTickRate => bShowUnmodifiedCustomTickRate || (m_bModifyCustomTickRate && !bActualCustomTickRate);
        [UnmodifiedActivationData]
        private bool eUnmodifiedCustomTickRate 
        {
            get
            {
                if (!m_ability)
                    return false;
                return m_ability.ActivationData.m_bCustomTickRate;
            }
        }
        [UnmodifiedActivationData]
        private float eUnmodifiedTickRate
        {
            get
            {
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fTickRate;
            }
        }
        protected override Color GetCustomTickRateColor => GetColor(m_bModifyCustomTickRate);
        /// <summary>
        /// Unlike the other colours, this one follows the resolved custom tick rate flag rather
        /// than a checkbox.
        /// </summary>
        protected override Color GetTickRateColor => GetColor(bActualCustomTickRate);

        #endregion
        #region ShowChargeBar Overrides
        /// <summary>
        /// The charge bar setting is relevant only for charged types, including Powercharged.
        /// </summary>
        protected override bool v_bShowShowChargeBar => bActualCharged;
        protected override bool v_bDisableShowChargeBar => !m_bModifyShowChargeBar;
        /// <summary>
        /// Pairs with the disable rule above: the ability's value is relevant when charging applies
        /// and the local value is locked.
        /// </summary>
        private bool bShowUnmodifiedShowChargeBar => v_bShowShowChargeBar && !m_bModifyShowChargeBar;
        [UnmodifiedActivationData]
        private bool eUnmodifiedShowChargeBar
        {
            get
            {
                if (!m_ability)
                    return false;
                return m_ability.ActivationData.m_bShowChargeBar;
            }
        }
        protected override Color GetShowChargeBarColor => GetColor(m_bModifyShowChargeBar);

        #endregion
        #region ChargeTime Overrides
        /// <summary>
        /// Charge times are relevant for any charged type; the powered variant adds medium and max
        /// times only for Powercharged.
        /// </summary>
        protected override bool v_bShowChargeTime => bActualCharged; 
        protected override bool bDisableChargeTime => !m_bModifyChargeTime;
        protected override bool v_bShowPoweredChargeTime => bActualPowerCharged;
        /// <summary>
        /// Both unmodified charge-time flags require this object not to override charge times, so
        /// all three thresholds switch together.
        /// </summary>
        private bool bShowUnmodifiedChargeTime => v_bShowChargeTime && !m_bModifyChargeTime;
        private bool bShowUnmodifiedPoweredChargeTime => v_bShowPoweredChargeTime && !m_bModifyChargeTime;
        [UnmodifiedActivationData]
        private float fUnmodifiedChargeTime
        {
            get
            {
                // Returns zero without an ability; a zero here would also make the matching "Has"
                // check false if it were the resolved value.
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fChargeTime;
            }
        }

        [UnmodifiedActivationData]
        private float fUnmodifiedMediumChargeTime
        {
            get
            {
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fMediumChargeTime;
            }
        }
        [UnmodifiedActivationData]
        private float fUnmodifiedMaxChargeTime
        {
            get
            {
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fMaxChargeTime;
            }
        }
        protected override Color GetChargeTimeColor => GetColor(m_bModifyChargeTime);
        /// <summary>
        /// A threshold only counts as present when the type is charged and its resolved time is
        /// above zero. Example: ChargedActivation with charge time 0.0 gives false; with 1.5 gives
        /// true.
        /// </summary>
        protected override bool bHasChargeTime => bActualCharged && bActualChargeTime > 0.0f;
        protected override bool bHasMediumChargeTime => bActualCharged && bActualMediumChargeTime > 0.0f;
        protected override bool bHasMaxChargeTime => bActualCharged && bActualMaxChargeTime > 0.0f;

        #endregion
        #region RecoveryTime Overrides
        /// <summary>
        /// Recovery time applies to every activation type, so visibility depends only on the
        /// checkbox.
        /// </summary>
        protected override bool v_bHideRecoveryTime => !m_bModifyRecoveryTime;
        private bool bShowUnmodifiedRecoveryTime => !m_bModifyRecoveryTime;
        [UnmodifiedActivationData]
        private float eUnmodifiedRecoveryTime
        {
            get
            {
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fRecoveryTime;
            }
        }
        protected override Color GetRecoveryTimeColor => GetColor(m_bModifyRecoveryTime);

        #endregion
        #region ActivationCost Overrides

        protected override bool v_bHideActivationCost => !m_bModifyActivationCost;
        /// <summary>
        /// Medium and max cost fields are relevant only for Powercharged.
        /// </summary>
        protected override bool v_bShowPoweredActivationCosts => bActualPowerCharged;
        private bool bShowUnmodifiedActivationCost => !m_bModifyActivationCost;
        /// <summary>
        /// Requires both Powercharged and an unticked checkbox, so the ability's medium and max
        /// costs appear only where they can apply.
        /// </summary>
        private bool bShowUnmodifiedPoweredActivationCost => v_bShowPoweredActivationCosts && !m_bModifyActivationCost;
        [UnmodifiedActivationData]
        private int eUnmodifiedActivationCost
        {
            get
            {
                // Zero cost is returned when no ability is assigned.
                if (!m_ability)
                    return 0;
                return m_ability.ActivationData.m_iActivationCost;
            }
        }
        [UnmodifiedActivationData]
        private int eUnmodifiedMediumActivationCost
        {
            get
            {
                if (!m_ability)
                    return 0;
                return m_ability.ActivationData.m_iMediumActivationCost;
            }
        }
        [UnmodifiedActivationData]
        private int eUnmodifiedMaxActivationCost
        {
            get
            {
                if (!m_ability)
                    return 0;
                return m_ability.ActivationData.m_iMaxActivationCost;
            }
        }
        protected override Color GetActivationCostColor => GetColor(m_bModifyActivationCost);

        #endregion
        #region UnlockLookDirection Overrides

        /// <summary>
        /// Like recovery time, this setting is independent of the activation type.
        /// </summary>
        protected override bool v_bHideUnlockLookDirection => !m_bModifyUnlockLookDirection;
        private bool bShowUnmodifiedUnlockLookDirection => !m_bModifyUnlockLookDirection;
        [UnmodifiedActivationData]
        private bool bUnmodifiedUnlockLookDirection
        {
            get
            {
                if (!m_ability)
                    return false;
                return m_ability.ActivationData.m_bUnlockLookDirection;
            }
        }

        protected override Color GetUnlockLookDirectionColor => GetColor(m_bModifyUnlockLookDirection);

        #endregion
        #region AgentLookAtArea Overrides

        /// <summary>
        /// Hidden unconditionally; there is no checkbox for this value, so it is always taken from
        /// elsewhere.
        /// </summary>
        protected override bool v_bHideAgentLookAtArea => true;

        #endregion
        #region IsChanneled Overrides

        /// <summary>
        /// Effective channeled flag. When the resolved type is not continuous, the ability's flag
        /// is read whatever the checkbox says; otherwise the usual rule applies (ability value
        /// unless ticked or no ability).
        /// </summary>
        private bool bActualChanneled
        {
            get
            {
                if (!bActualContinuous || (!m_bModifyIsChanneled && m_ability != null))
                    return m_ability.ActivationData.m_bIsChanneled;
                return m_bIsChanneled;
            }
        }
        /// <summary>
        /// Channeling is only offered for continuous types.
        /// </summary>
        protected override bool v_bShowIsChanneled => bActualContinuous;
        protected override bool v_bHideIsChanneled => !m_bModifyIsChanneled;
        private bool bShowUnmodifiedIsChanneled => v_bShowIsChanneled && !m_bModifyIsChanneled;
        [UnmodifiedActivationData]
        private bool bUnmodifiedIsChanneled
        {
            get
            {
                if (!m_ability)
                    return false;
                return m_ability.ActivationData.m_bIsChanneled;
            }
        }

        protected override Color GetIsChanneledColor => GetColor(m_bModifyIsChanneled);

        #endregion
        #region ChanneledTime Overrides

        /// <summary>
        /// Channel time matters only for a continuous type that is effectively channeled, so an
        /// unticked channeled checkbox makes this follow the ability.
        /// </summary>
        protected override bool v_bShowChannelTime => bActualContinuous && bActualChanneled;
        protected override bool v_bHideChannelTime => !m_bModifyChannelTime;
        private bool bShowUnmodifiedChannelTime => v_bShowChannelTime && !m_bModifyChannelTime;
        [UnmodifiedActivationData]
        private float fUnmodifiedChannelTime
        {
            get
            {
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fChannelTime;
            }
        }

        protected override Color GetChannelTimeColor => GetColor(m_bModifyChannelTime);

        #endregion
        #region ChannelingCost Overrides

        /// <summary>
        /// Channeling cost is tied to continuous types alone and does not also require channeling
        /// to be on.
        /// </summary>
        protected override bool v_bShowChannelingCost => bActualContinuous;
        protected override bool v_bHideChannelingCost => !m_bModifyChannelCost;
        private bool bShowUnmodifiedChannelCost => v_bShowChannelingCost && !m_bModifyChannelCost;
        [UnmodifiedActivationData]
        private int fUnmodifiedChannelingCost
        {
            get
            {
                if (!m_ability)
                    return 0;
                return m_ability.ActivationData.m_iChannelingCost;
            }
        }

        protected override Color GetChannelingCostColor => GetColor(m_bModifyChannelCost);

        #endregion
        #region VfxChargeOnSelf Overrides

        /// <summary>
        /// Charge effect on self is relevant for any charged type.
        /// </summary>
        protected override bool v_bShowVfxChargeOnSelf => bActualCharged;
        protected override bool v_bHideVfxChargeOnSelf => !m_bModifyVfxChargeOnSelf;
        private bool bShowUnmodifiedVfxChargeOnSelf => v_bShowVfxChargeOnSelf && !m_bModifyVfxChargeOnSelf;
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxChargeOnSelf
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxChargeOnSelf;
            }
        }

        protected override Color GetVfxChargeOnSelfColor => GetColor(m_bModifyVfxChargeOnSelf);

        #endregion
        #region VfxActivateOnSelf
        /// <summary>
        /// Only the medium and max activate effects depend on Powercharged; the base activate
        /// effect is relevant for every type.
        /// </summary>
        protected override bool v_bShowVfxPoweredActivateOnSelf => bActualPowerCharged;
        protected override bool v_bHideVfxActivateOnSelf => !m_bModifyVfxActivateOnSelf;
        /// <summary>
        /// The ability's base activate effect is relevant whenever the checkbox is off; the powered
        /// variants below additionally need Powercharged.
        /// </summary>
        private bool bShowUnmodifiedVfxActivateOnSelf => !m_bModifyVfxActivateOnSelf;
        private bool bShowUnmodifiedVfxPoweredActivateOnSelf => v_bShowVfxPoweredActivateOnSelf && !m_bModifyVfxActivateOnSelf;
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxActivateOnSelf
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxActivateOnSelf;
            }
        }
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxMediumActivateOnSelf
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxMediumActivateOnSelf;
            }
        }
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxMaxActivateOnSelf
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxMaxActivateOnSelf;
            }
        }

        protected override Color GetVfxActivateOnSelfColor => GetColor(m_bModifyVfxActivateOnSelf);

        #endregion
        #region VfxMinPowerLevel Overrides

        /// <summary>
        /// Power level entry effects exist only for Powercharged, for min, medium and max levels.
        /// </summary>
        protected override bool v_bShowVfxEnterPowerLevel => bActualPowerCharged;
        protected override bool v_bHideVfxEnterPowerLevel => !m_bModifyVfxEnterPowerlevel;
        private bool bShowUnmodifiedVfxEnterPowerLevel => v_bShowVfxEnterPowerLevel && !m_bModifyVfxEnterPowerlevel;
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxMinEnterPowerLevel
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxEnterMinPowerLevel;
            }
        }
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxMediumEnterPowerLevel
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxEnterMediumPowerLevel;
            }
        }
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxMaxEnterPowerLevel
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxEnterMaxPowerLevel;
            }
        }

        protected override Color GetVfxEnterPowerLevelColor => GetColor(m_bModifyVfxEnterPowerlevel);

        #endregion
        #region VfxContinuousOnSelf Overrides
        /// <summary>
        /// Continuous effect on self is relevant only for continuous types.
        /// </summary>
        protected override bool v_bShowVfxContinuousOnSelf => bActualContinuous;
        protected override bool v_bHideVfxContinuousOnSelf => !m_bModifyVfxContinuousOnSelf;
        private bool bShowUnmodifiedVfxContinuousOnSelf => v_bShowVfxContinuousOnSelf && !m_bModifyVfxContinuousOnSelf;
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxVfxContinuousOnSelf
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxContinuousOnSelf;
            }
        }

        protected override Color GetVfxContinuousOnSelfColor => GetColor(m_bModifyVfxContinuousOnSelf);
        #endregion
        #region VfxOnTarget

        /// <summary>
        /// Effect on the target applies to every activation type.
        /// </summary>
        protected override bool v_bHideVfxOnTarget => !m_bModifyVfxOnTarget;
        private bool bShowUnmodifiedVfxOnTarget => !m_bModifyVfxOnTarget;
        [UnmodifiedActivationData]
        private AutoRecycleParticleSystem eUnmodifiedVfxVfxOnTarget
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_vfxOnTarget;
            }
        }

        protected override Color GetVfxOnTargetColor => GetColor(m_bModifyVfxOnTarget);
        #endregion
        #region ChargeAbilityLine Overrides

        /// <summary>
        /// Only the two plain charged types qualify; Powercharged is excluded here even though it
        /// counts as charged elsewhere.
        /// </summary>
        protected override bool v_bShowChargeAbilityLine => 
            eActualActivationType == AbilityBase.ActivationType.ChargedContinuous
                || eActualActivationType == AbilityBase.ActivationType.ChargedActivation;
        protected override bool v_bHideChargeAbilityLine => !m_bModifyChargeAbilityLine;
        private bool bShowUnmodifiedChargeAbilityLine => !m_bModifyChargeAbilityLine;
        [UnmodifiedActivationData]
        private AbilityLine eUnmodifiedChargeAbilityLine
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.ChargeAbilityLine;
            }
        }

        protected override Color GetChargeAbilityLineColor => GetColor(m_bModifyChargeAbilityLine);
        #endregion
        #region ContinuousAbilityLine Overrides

        /// <summary>
        /// Same pair of types as the continuous check.
        /// </summary>
        protected override bool v_bShowContinuousAbilityLine =>
            eActualActivationType == AbilityBase.ActivationType.ChargedContinuous
                || eActualActivationType == AbilityBase.ActivationType.InstantContinuous;
        protected override bool v_bHideContinuousAbilityLine => !m_bModifyContinousAbilityLine;
        private bool bShowUnmodifiedContinuousAbilityLine => !m_bModifyContinousAbilityLine;
        [UnmodifiedActivationData]
        private AbilityLine eUnmodifiedContinousAbilityLine
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.ContinuousAbilityLine;
            }
        }
        protected override Color GetContinuousAbilityLineColor => GetColor(m_bModifyContinousAbilityLine);

        #endregion
        #region Audio3dSettings Overrides

        /// <summary>
        /// 3D audio settings apply to every type and are gated only by their checkbox.
        /// </summary>
        protected override bool v_bHideAudio3dSettings => !m_bModifyAudio3dSettings;
        private bool bShowUnmodifiedAudio3dSettings => !m_bModifyAudio3dSettings;
        [UnmodifiedActivationData]
        private Audio3DSettings eUnmodifiedAudio3dSettings
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_audio3dSettings;
            }
        }
        protected override Color GetAudio3dSettingsColor => GetColor(m_bModifyAudio3dSettings);
        #endregion
        #region SfxChargeOnEnter Overrides

        /// <summary>
        /// Uses a disable rule instead of a hide rule: the local sound stays visible for charged
        /// types but is locked until the checkbox is ticked.
        /// </summary>
        protected override bool v_bShowSfxChargeOnEnter => bActualCharged;
        protected override bool v_bDisableSfxChargeOnEnter => !m_bModifySfxChargeOnEnter;
        private bool bShowUnmodifiedSfxChargeOnEnter => v_bShowSfxChargeOnEnter && !m_bModifySfxChargeOnEnter;
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxChargeOnEnter
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxChargeOnEnter;
            }
        }

        protected override Color GetSfxChargeOnEnterColor => GetColor(m_bModifySfxChargeOnEnter);

        #endregion
        #region SfxChargeLoop Overrides

        /// <summary>
        /// Charge loop sound applies to any charged type.
        /// </summary>
        protected override bool v_bShowSfxChargeLoop => bActualCharged;
        protected override bool v_bHideSfxChargeLoop => !m_bModifySfxChargeLoop;
        private bool bShowUnmodifiedSfxChargeLoop => v_bShowSfxChargeLoop && !m_bModifySfxChargeLoop;
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxChargeLoop
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxChargeLoop;
            }
        }

        protected override Color GetSfxChargeLoopColor => GetColor(m_bModifySfxChargeLoop);
        /// <summary>
        /// Effective pitch-increase flag, resolved from the ability unless its checkbox is ticked
        /// or no ability is assigned; it decides whether the max charge pitch matters.
        /// </summary>
        private bool bActualIncreaseChargeLoopPitch
        {
            get
            {
                if (!m_bModifySfxIncreaseChargeLoopPitch && m_ability != null)
                    return m_ability.ActivationData.m_bIncreaseChargeLoopPitch;
                return m_bIncreaseChargeLoopPitch;
            }
        }
        #endregion
        #region IncreaseChargeLoopPitch Overrides

        /// <summary>
        /// The pitch-increase option belongs to the charge loop, so it is relevant only for charged
        /// types.
        /// </summary>
        protected override bool v_bShowIncreaseChargeLoopPitch => bActualCharged;
        protected override bool v_bHideIncreaseChargeLoopPitch => !m_bModifySfxIncreaseChargeLoopPitch;
        private bool bShowUnmodifiedIncreaseChargeLoopPitch => v_bShowIncreaseChargeLoopPitch && !m_bModifySfxIncreaseChargeLoopPitch;
        [UnmodifiedActivationData]
        private bool eUnmodifiedIncreasePitch
        {
            get
            {
                if (!m_ability)
                    return false;
                return m_ability.ActivationData.m_bIncreaseChargeLoopPitch;
            }
        }
        protected override Color GetIncreaseChargeLoopPitchColor => GetColor(m_bModifySfxIncreaseChargeLoopPitch);

        #endregion
        #region MaxChargePitch Overrides

        /// <summary>
        /// Depends on the resolved pitch-increase flag, not on charging directly. Example: checkbox
        /// unticked and the ability increases pitch gives true; ticked with the local flag false
        /// gives false.
        /// </summary>
        protected override bool v_bShowMaxChargePitch => bActualIncreaseChargeLoopPitch;
        protected override bool v_bHideMaxChargePitch => !m_bModifySfxMaxChargePitch;
        private bool bShowUnmodifiedMaxChargePitch => v_bShowMaxChargePitch && !m_bModifySfxMaxChargePitch;
        [UnmodifiedActivationData]
        private float eUnmodifiedMaxCharge
        {
            get
            {
                // Zero pitch is returned without an ability.
                if (!m_ability)
                    return 0.0f;
                return m_ability.ActivationData.m_fMaxChargePitch;
            }
        }

        protected override Color GetIncreaseMaxChargePitchPitchColor => GetColor(m_bModifySfxMaxChargePitch);

        #endregion
        #region SfxActivateOneShot Overrides

        /// <summary>
        /// These two overrides are public, matching the base's declarations; the powered variants
        /// need Powercharged.
        /// </summary>
        public override bool v_bShowSfxPowerChargedActivateOneShot => bActualPowerCharged;
        public override bool v_bHideSfxActivateOneShot => !m_bModifySfxActivateOneShot;
        private bool bShowUnmodifiedSfxActivateOneShot => !m_bModifySfxActivateOneShot;
        /// <summary>
        /// Medium and max one-shots from the ability apply only when Powercharged and the checkbox
        /// is off.
        /// </summary>
        private bool bShowUnmodifiedPoweredSfxActivateOneShots => v_bShowSfxPowerChargedActivateOneShot && !m_bModifySfxActivateOneShot;
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxActivateOneShot
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxActivateOneShot;
            }
        }
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxActivateMediumOneShot
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxMediumActivateOneShot;
            }
        }
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxActivateMaxOneShot
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxMaxActivateOneShot;
            }
        }

        protected override Color GetSfxActivateOneShotColor => GetColor(m_bModifySfxActivateOneShot);
        #endregion
        #region SfxMinPowerLevel Overrides

        /// <summary>
        /// Enter-power-level sounds exist only for Powercharged.
        /// </summary>
        protected override bool v_bShowSfxEnterPowerLevel => bActualPowerCharged;
        protected override bool v_bHideSfxEnterPowerLevel => !m_bModifySfxEnterPowerLevel;
        private bool bShowUnmodifiedEnterPowerLevelSfx => v_bShowSfxEnterPowerLevel && !m_bModifySfxEnterPowerLevel;
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxEnterPowerLevel
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxEnterMinPowerLevel;
            }
        }
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxEnterMediumPowerLevel
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxEnterMediumPowerLevel;
            }
        }
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxEnterMaxPowerLevel
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxEnterMaxPowerLevel;
            }
        }
        protected override Color GetSfxEnterPowerLevelColor => GetColor(m_bModifySfxEnterPowerLevel);

        #endregion
        #region SfxContinuousLoop Overrides

        /// <summary>
        /// The continuous loop sound is relevant only for continuous types.
        /// </summary>
        protected override bool v_bShowSfxContinuousLoop => bActualContinuous;
        protected override bool v_bHideSfxContinuousLoop => !m_bModifySfxContinuousLoop;
        private bool bShowUnmodifiedContinuousLoopSfx => v_bShowSfxContinuousLoop && !m_bModifySfxContinuousLoop;
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxContinuousLoopl
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxContinuousLoop;
            }
        }

        protected override Color GetSfxContinuousLoopColor => GetColor(m_bModifySfxContinuousLoop);

        #endregion
        #region SfxOnEndOneShot Overrides

        /// <summary>
        /// Expressed as a show rule equal to the checkbox: the local end sound appears exactly when
        /// it is overridden, and the ability's otherwise.
        /// </summary>
        protected override bool v_bShowSfxOnEndOneShot => m_bModifySfxOnEndOneShot;
        private bool bShowUnmodifiedSfxOnEndOneShot => !m_bModifySfxOnEndOneShot;
        [UnmodifiedActivationData]
        private AudioClipData eUnmodifiedSfxOnEndOneShot
        {
            get
            {
                if (!m_ability)
                    return null;
                return m_ability.ActivationData.m_sfxOnEndOneShot;
            }
        }

        protected override Color GetSfxOnEndOneShotColor => GetColor(m_bModifySfxOnEndOneShot);

        #endregion
        
        #region Accessors
        
        /// <summary>
        /// Read-only views of the checkboxes, so other code can tell for each value whether to take
        /// it from this object or from the ability.
        /// </summary>
        public bool bModifyActivationType => m_bModifyActivationType;
        public bool bModifyCustomTickRate => m_bModifyCustomTickRate;
        public bool bModifyShowChargeBar => m_bModifyShowChargeBar;
        public bool bModifyChargeTime => m_bModifyChargeTime;
        public bool bModifyRecoveryTime => m_bModifyRecoveryTime;
        public bool bModifyActivationCost => m_bModifyActivationCost;
        public bool bModifyUnlockLookDirection => m_bModifyUnlockLookDirection;
        public bool bModifyIsChanneled => m_bModifyIsChanneled;
        public bool bModifyChannelTime => m_bModifyChannelTime;
        public bool bModifyChannelCost => m_bModifyChannelCost;
        public bool bModifyVfxChargeOnSelf => m_bModifyVfxChargeOnSelf;
        public bool bModifyVfxActivateOnSelf => m_bModifyVfxActivateOnSelf;
        public bool bModifyVfxEnterPowerLevel => m_bModifyVfxEnterPowerlevel;
        public bool bModifyVfxContinuousOnSelf => m_bModifyVfxContinuousOnSelf;
        public bool bModifyVfxOnTarget => m_bModifyVfxOnTarget;
        public bool bModifyChargeAbilityLine => m_bModifyChargeAbilityLine;
        public bool bModifyContinuousAbilityLine => m_bModifyContinousAbilityLine;
        public bool bModifyAudio3dSettings => m_bModifyAudio3dSettings;
        public bool bModifySfxChargeOnEnter => m_bModifySfxChargeOnEnter;
        public bool bModifySfxChargeLoop => m_bModifySfxChargeLoop;
        public bool bModifySfxIncreaseChargeLoopPitch => m_bModifySfxIncreaseChargeLoopPitch;
        public bool bModifySfxActivateOneShot => m_bModifySfxActivateOneShot;
        public bool bModifySfxEnterPowerLevel => m_bModifySfxEnterPowerLevel;
        /// <summary>
        /// Property name drops the Sfx prefix but returns the continuous loop sound checkbox.
        /// </summary>
        public bool bModifyContinuousLoop => m_bModifySfxContinuousLoop;
        public bool bModifySfxOnEndOneShot => m_bModifySfxOnEndOneShot;
        #endregion
    }
}
