/*
 * Holds an artifact's version of an ability's area settings. It inherits every area field from
 * AbilityAreaData and pairs most of them with a boolean that says whether the artifact supplies
 * its own value or keeps the ability's. The referenced ability and a power level choose which of
 * the ability's area data sets counts as the original. Read-only properties expose those original
 * values, with fallbacks when none exist. Overridden hide, show, disable and color members of the
 * base class decide, per field, whether the artifact's own editable value or the original is
 * presented. Public getters at the end expose the flags to other code.
 */
using System;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AbilityArea;
using ELLEDEX.Audio;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.EntityDataEnums;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Artifacts
{
    /// <summary>
    /// Serializable so Unity can store it inside another object. Every m_bModify* flag starts
    /// false, so a fresh instance marks nothing as modified until a flag is switched on.
    /// </summary>
    [Serializable]
    public class ArtifactAbilityAreaData : AbilityAreaData
    {
        /// <summary>
        /// Marker placed on each read-only property that reports the ability's original value for a
        /// field.
        /// </summary>
        [IncludeMyAttributes]
        class UnmodifiedAreaDataAttribute : Attribute
        {}
        
        /// <summary>
        /// Marker placed on each private serialized m_bModify* flag, setting these flags apart from
        /// the area fields inherited from the base class.
        /// </summary>
        [IncludeMyAttributes]
        class AreaModificationCheckboxAttribute : Attribute
        {}
        
        /// <summary>
        /// Ability whose area settings this data is measured against; HideInInspector keeps it out
        /// of the default inspector. While null, the actual-value properties fall back to this
        /// object's own fields, and every unmodified property returns its default.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private AbilityBase m_ability = null;

        /// <summary>
        /// Selects which of the ability's area data sets UnmodifiedAreaData returns; the mapping is
        /// in that property's switch.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private AbilityUsageData.AbilityPowerlevel m_areasPowerLevel;

        /// <summary>
        /// Each flag in this block pairs with an inherited field. True means this object's own
        /// value is the one edited and highlighted. False means the ability's original value is
        /// presented in its place.
        /// </summary>
        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyDuration = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyStopAfterFirstActivation = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyActivationDelay = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyApplyEffectsWithinSameGroup = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyCanApplyWithoutTargetOnTick = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyHasCustomTickRate = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyIgnoreTargets = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyDontApplyEffectGroupsOnEnter = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyMovementType = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyOverrideDispostionMask = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyStickyCopyTargetRotation = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyClampCursor = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyMovementSpeed = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyRotationSpeed = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyVfxAreaPreview = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyVfxAreaPreviewDuringDelay = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyVfxOnStart = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyVfxWhileActive = false;

        /// <summary>
        /// Flag for the VFX played while the area sits at its end radius. It is exposed publicly as
        /// bModifyVfxWhileAtEndRadius and drives that field through a show condition instead of a
        /// hide condition.
        /// </summary>
        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyWhileAtEndRadius = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyVfxOnEnd = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyAreaAbilityLine = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyAudio3dSettings = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifySfxOnStart = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifySfxWhileActive = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifySfxOnEnd = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyHitThroughObstacles = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyHitThroughWalls = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyHitThroughEntities = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyReflective = false;

        [SerializeField]
        [AreaModificationCheckbox]
        private bool m_bModifyDestructive = false;

        /// <summary>
        /// These shape flags are public and carry neither [SerializeField] nor
        /// [AreaModificationCheckbox]. Unity still serializes them because they are public fields
        /// of a [Serializable] class. Area type and shape stay hidden regardless, through
        /// v_bHideAreaType and v_bHideAreaShape.
        /// </summary>
        [DebugWatch]
        public bool m_bModifyAreaType = false;

        [DebugWatch]
        public bool m_bModifyBoxSize = false;

        [DebugWatch]
        public bool m_bModifySphereRadius = false;

        [DebugWatch]
        public bool m_bModifyChangeSphereRadiusOverTime = false;

        [DebugWatch]
        public bool m_bModifySphereEndRadius = false;

        [DebugWatch]
        public bool m_bModifySphereRadiusChangeDuration = false;

        [DebugWatch]
        public bool m_bModifyFanRadius = false;

        [DebugWatch]
        public bool m_bModifyFanHeight = false;

        [DebugWatch]
        public bool m_bModifyFanAngle = false;

        [DebugWatch]
        public bool m_bModifyFanVertices = false;

        [DebugWatch]
        public bool m_bModifyFanScaleOverTime = false;
        
        [DebugWatch]
        public bool m_bModifyFanEndScale = false;
        
        [DebugWatch]
        public bool m_bModifyFanScaleChangeDuration = false;

        /// <summary>
        /// Picks the ability's original area data for the configured power level. None and Minimum
        /// both use AreaData, Medium uses MediumAreaData and Maximum uses MaxAreaData. With no
        /// ability, the ?. operator yields null. Every unmodified property below treats null as
        /// "use the default".
        /// </summary>
        private AbilityAreaData UnmodifiedAreaData
        {
            get
            {
                switch (m_areasPowerLevel)
                {
                    case AbilityUsageData.AbilityPowerlevel.None:
                    case AbilityUsageData.AbilityPowerlevel.Minimum:
                        return m_ability?.AreaData;
                    case AbilityUsageData.AbilityPowerlevel.Medium:
                        return m_ability?.MediumAreaData;
                    case AbilityUsageData.AbilityPowerlevel.Maximum:
                        return m_ability?.MaxAreaData;
                }
                
                // Reached only for a power level value not listed in the switch; callers then see
                // the same null as with no ability.
                return null;
            }
        }

        /// <summary>
        /// The ?: applies to the whole || expression, so this object's eDuration wins when the flag
        /// is set or no ability exists. Otherwise the ability's AreaData duration is used, whatever
        /// m_areasPowerLevel selects. Example: flag false, ability Lingering and own eDuration
        /// Instant give Lingering.
        /// </summary>
        Duration eActualDurationType => m_bModifyDuration || m_ability == null ? eDuration : m_ability.AreaData.eDuration;

        /// <summary>
        /// Same rule as eActualDurationType, applied to movement type; the movement-dependent show
        /// conditions below read this value.
        /// </summary>
        MovementType eActualMovementType =>
            m_bModifyMovementType || m_ability == null ? eMovementType : m_ability.AreaData.eMovementType;

        /// <summary>
        /// Same rule for the custom tick rate toggle; it decides whether the tick rate itself is
        /// editable or shows the original.
        /// </summary>
        bool bActualHasCustomTickRate =>
            m_bModifyHasCustomTickRate || m_ability == null ? bHasCustomTickRate : m_ability.AreaData.bHasCustomTickRate;

        /// <summary>
        /// Maps a flag to a highlight color: false gives AbilityBase.UnmodifiedColor and true gives
        /// AbilityBase.ModifiedColor.
        /// </summary>
        private Color GetColor(bool _bValue)
        {
            if (!_bValue)
            {
                return AbilityBase.UnmodifiedColor;
            }

            return AbilityBase.ModifiedColor;
        }
        
        /// <summary>
        /// Area type and shape are never offered for editing here.
        /// </summary>
        protected override bool v_bHideAreaType => true;

        protected override bool v_bHideAreaShape => true;

        protected override Color GetAreaTypeColor => base.GetAreaTypeColor;

        /// <summary>
        /// The duration field is hidden unless the artifact overrides it, which lets
        /// eUnmodifiedDuration stand in for it.
        /// </summary>
        protected override bool bHideDuration => !m_bModifyDuration;

        /// <summary>
        /// Linger duration is relevant only when the actual duration is Lingering, whether that
        /// value comes from this object or from the ability.
        /// </summary>
        protected override bool v_bShowLingerDuration => eActualDurationType == Duration.Lingering;

        protected override bool v_bHideLingerDuration => !m_bModifyDuration;

        /// <summary>
        /// Falls back to Duration.Instant when UnmodifiedAreaData is null, meaning no ability or an
        /// unmatched power level.
        /// </summary>
        [UnmodifiedAreaData]
        private Duration eUnmodifiedDuration => UnmodifiedAreaData == null ? Duration.Instant : UnmodifiedAreaData.eDuration;

        /// <summary>
        /// This and the other Get*Color overrides tint their field through GetColor with the
        /// matching flag, so overridden fields stand out.
        /// </summary>
        protected override Color GetDurationColor => GetColor(m_bModifyDuration);

        /// <summary>
        /// Shows the original linger duration only where the linger field applies and duration is
        /// not overridden. With the flag on, the editable field takes its place.
        /// </summary>
        private bool bShowUnmodifiedLingerDuration => v_bShowLingerDuration && !m_bModifyDuration;

        [UnmodifiedAreaData]
        private float eUnmodifiedLingerDuration => UnmodifiedAreaData == null ? 0 : UnmodifiedAreaData.fLingerDuration;

        /// <summary>
        /// Stop-after-first-activation only matters for areas that last over time, meaning
        /// Lingering or Continuous.
        /// </summary>
        protected override bool v_bShowStopAfterFirstActivation =>
            eActualDurationType == Duration.Lingering || eActualDurationType == Duration.Continuous;

        protected override bool bHideStopAfterFirstActivation => !m_bModifyStopAfterFirstActivation;

        private bool bShowUnmodifiedStopAfterFirstActivation =>
            v_bShowStopAfterFirstActivation && !m_bModifyStopAfterFirstActivation;

        [UnmodifiedAreaData]
        private bool bUnmodifiedStopAfterFirstActivation =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bStopAfterFirstActivation;

        protected override Color GetStopAfterColor => GetColor(m_bModifyStopAfterFirstActivation);

        protected override bool v_bHideActivationDelay => !m_bModifyActivationDelay;

        /// <summary>
        /// Activation delay has no duration condition. The original is therefore shown exactly when
        /// the editable field is hidden.
        /// </summary>
        private bool bShowUnmodifiedActivationDelay => !m_bModifyActivationDelay;

        [UnmodifiedAreaData]
        private float eUnmodifiedActivtationDelay => UnmodifiedAreaData == null ? 0 : UnmodifiedAreaData.fActivationDelay;

        protected override Color GetActivationDelayColor => GetColor(m_bModifyActivationDelay);

        protected override bool v_bShowApplyEffectsWithinSameGroup =>
            eActualDurationType == Duration.Lingering || eActualDurationType == Duration.Continuous;

        protected override bool bHideApplyEffectsWithinSameGroup => !m_bModifyApplyEffectsWithinSameGroup;

        private bool bShowUnmodifiedApplyEffectsWithinSameGroup =>
            v_bShowApplyEffectsWithinSameGroup && !m_bModifyApplyEffectsWithinSameGroup;

        [UnmodifiedAreaData]
        private bool bUnmodifiedApplyEffectsWithinSameGroup =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bApplyEffectsWithinSameGroup;

        protected override Color GetApplyWithinSameGroupColor => GetColor(m_bModifyApplyEffectsWithinSameGroup);

        /// <summary>
        /// Same Continuous-or-Lingering condition as the other over-time settings, judged from the
        /// actual duration.
        /// </summary>
        protected override bool v_bShowCanApplyWithoutTargetOnTick =>
            eActualDurationType == Duration.Continuous || eActualDurationType == Duration.Lingering;

        protected override bool v_bHideCanApplyWithoutTargetOnTick => !m_bModifyCanApplyWithoutTargetOnTick;

        [UnmodifiedAreaData]
        private bool bUnmodifiedCanApplyWithoutTargetOnTick => UnmodifiedAreaData == null ?
            false : UnmodifiedAreaData.bCanApplyWithoutTargetOnTick;

        protected override Color GetCanApplyWithoutTargetOnTickColor => GetColor(m_bModifyCanApplyWithoutTargetOnTick);

        protected override bool v_bShowHasCustomTickRate =>
            eActualDurationType == Duration.Lingering || eActualDurationType == Duration.Continuous;

        protected override bool v_bHideHasCustomTickRate => !m_bModifyHasCustomTickRate;

        /// <summary>
        /// The original tick-rate toggle shows only for over-time durations with the flag off.
        /// </summary>
        private bool bShowUnmodifiedHasCustomTickRate => v_bShowHasCustomTickRate && !m_bModifyHasCustomTickRate;
        protected override Color GetHasCustomTickRateColor => GetColor(m_bModifyHasCustomTickRate);

        /// <summary>
        /// Reads m_ability.AreaData directly instead of UnmodifiedAreaData, so the medium and max
        /// data sets do not feed this value. !m_ability relies on the type's own bool conversion
        /// for the null check.
        /// </summary>
        [UnmodifiedAreaData]
        private bool eUnmodifiedHasCustomTickRate => !m_ability ? false : m_ability.AreaData.bHasCustomTickRate;

        /// <summary>
        /// &amp;&amp; binds tighter than ||. The original tick rate shows when the original toggle
        /// row is shown, or when the toggle is overridden to false. Example: flag true and own
        /// bHasCustomTickRate false make bActualHasCustomTickRate false. This is then true while
        /// v_bShowCustomTickRate is false.
        /// </summary>
        private bool bShowUnmodifiedCustomTickRate =>
            bShowUnmodifiedHasCustomTickRate || m_bModifyHasCustomTickRate && !bActualHasCustomTickRate;

        /// <summary>
        /// The editable tick rate appears only when the artifact overrides the toggle and turns it
        /// on; v_bDisableCustomTickRate is its exact negation.
        /// </summary>
        protected override bool v_bShowCustomTickRate => m_bModifyHasCustomTickRate && bActualHasCustomTickRate;

        protected override bool v_bDisableCustomTickRate => !bActualHasCustomTickRate || !m_bModifyHasCustomTickRate;

        /// <summary>
        /// Colored by the actual toggle value rather than by a modify flag. The tick rate is
        /// therefore highlighted whenever a custom rate is in effect, including one taken from the
        /// ability.
        /// </summary>
        protected override Color GetCustomTickRateColor => GetColor(bActualHasCustomTickRate);

        /// <summary>
        /// Like eUnmodifiedHasCustomTickRate, this reads the ability's base AreaData and returns 0
        /// without an ability.
        /// </summary>
        [UnmodifiedAreaData]
        private float eUnmodifiedCustomTickRate => !m_ability ? 0 : m_ability.AreaData.fCustomTickRate;

        protected override bool v_bHideIgnoreTargets => !m_bModifyIgnoreTargets;

        private bool bShowUnmodifiedIgnoreTargets => !m_bModifyIgnoreTargets;

        [UnmodifiedAreaData]
        private bool bUnmodifiedIgnoreTargets => UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bIgnoreTargets;

        protected override Color GetIgnoreTargetsColor => GetColor(m_bModifyIgnoreTargets);

        protected override bool v_bHideDontApplyEffectGroupsOnEnter => !m_bModifyDontApplyEffectGroupsOnEnter;

        private bool bShowUnmodifiedDontApplyEffectGroupsOnEnter => !m_bModifyDontApplyEffectGroupsOnEnter;

        [UnmodifiedAreaData]
        private bool bUnmodifiedDontApplyEffectGroupsOnEnter => UnmodifiedAreaData == null ?
            false : UnmodifiedAreaData.bDontApplyEffectGroupsOnEnter;

        protected override Color GetDontApplyEffectGroupsOnEnterColor => GetColor(m_bModifyDontApplyEffectGroupsOnEnter);

        /// <summary>
        /// Movement type uses a disable condition rather than a hide condition. It is public
        /// because an override must keep the base member's accessibility.
        /// </summary>
        public override bool v_bDisableMovementType => !m_bModifyMovementType;

        protected override Color GetMovementTypeColor => GetColor(m_bModifyMovementType);

        private bool bShowUnmodifiedMovementType => !m_bModifyMovementType;

        /// <summary>
        /// Defaults to MovementType.Evading without original data, so with no ability the
        /// unmodified value reports Evading.
        /// </summary>
        [UnmodifiedAreaData]
        private MovementType eUnmodifiedMovementType =>
            UnmodifiedAreaData == null ? MovementType.Evading : UnmodifiedAreaData.eMovementType;

        /// <summary>
        /// Same flag-or-no-ability rule as the other actual properties, applied to the disposition
        /// mask override toggle.
        /// </summary>
        bool bActualOverrideDisposition  =>
            m_bModifyOverrideDispostionMask || m_ability == null ? bOverrideDispositionMask : m_ability.AreaData.bOverrideDispositionMask;
        
        /// <summary>
        /// The disposition override applies only to Seeking and Evading movement, judged from the
        /// actual movement type.
        /// </summary>
        protected override bool v_bShowOverrideDispositionMask => eActualMovementType == MovementType.Seeking ||
                                                        eActualMovementType == MovementType.Evading;

        protected override bool v_bHideOverrideDispositionMask => !m_bModifyOverrideDispostionMask;

        /// <summary>
        /// Disabled unless the artifact overrides the toggle and the resulting value is true; this
        /// is the negation of v_bShowDispositionMaskOverride.
        /// </summary>
        protected override bool bDisableDispositionMaskOverride => !bActualOverrideDisposition || !m_bModifyOverrideDispostionMask;

        protected override bool v_bShowDispositionMaskOverride => m_bModifyOverrideDispostionMask && bActualOverrideDisposition;

        private bool bShowUnmodifiedOverrideDispositionMask => !m_bModifyOverrideDispostionMask;

        /// <summary>
        /// Same precedence as bShowUnmodifiedCustomTickRate. The original mask shows when the
        /// toggle is not overridden, or when it is overridden to false.
        /// </summary>
        private bool bShowUnmodifiedDispostionMaskOverride =>
            bShowUnmodifiedOverrideDispositionMask || m_bModifyOverrideDispostionMask && !bActualOverrideDisposition;

        [UnmodifiedAreaData]
        private bool eUnmodifiedOverrideDispostionMask => UnmodifiedAreaData == null ?
            false : UnmodifiedAreaData.bOverrideDispositionMask;

        /// <summary>
        /// Defaults to DispositionPreset.All without original data.
        /// </summary>
        [UnmodifiedAreaData]
        private DispositionPreset eUnmodifiedDispostionMaskOverride => UnmodifiedAreaData == null ?
            DispositionPreset.All : UnmodifiedAreaData.DispositionMaskOverride;

        protected override Color GetOverrideDispositionMaskColor => GetColor(m_bModifyOverrideDispostionMask);

        /// <summary>
        /// Colored by the actual toggle value, in the same way as the custom tick rate.
        /// </summary>
        protected override Color GetDispositionMaskOverrideColor => GetColor(bActualOverrideDisposition);

        /// <summary>
        /// Copying the target's rotation is offered only for Sticky movement.
        /// </summary>
        protected override bool v_bShowStickyCopyTargetRotation => eActualMovementType == MovementType.Sticky;

        protected override bool v_bHideShowStickyCopyTargetRotation => !m_bModifyStickyCopyTargetRotation;

        private bool bShowUnmodifiedSticky => v_bShowStickyCopyTargetRotation && !m_bModifyStickyCopyTargetRotation;

        [UnmodifiedAreaData]
        private bool eUnmodifiedStickyCopyTargetRotation =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bStickyCopyTargetRotation;

        protected override Color GetStickyCopyTargetRotationColor => GetColor(m_bModifyStickyCopyTargetRotation);

        protected override bool v_bHideClampCursorToTarget => !m_bModifyClampCursor;

        private bool bShowUnmodifiedClampToCursor => !m_bModifyClampCursor;

        [UnmodifiedAreaData]
        private bool eUnmodifiedClampToCursor =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bClampCursorToTarget;

        protected override Color GetClampCursorToTargetColor => GetColor(m_bModifyClampCursor);

        /// <summary>
        /// Movement and rotation speeds are shown for every movement type except Static and Sticky;
        /// both speed rows and their originals share this condition.
        /// </summary>
        protected override bool v_bShowSpeedValues => eActualMovementType != MovementType.Static &&
                                                      eActualMovementType != MovementType.Sticky;

        protected override bool v_bHideMovementSpeed => !m_bModifyMovementSpeed;

        private bool bShowUnmodifiedMovementSpeed => v_bShowSpeedValues && !m_bModifyMovementSpeed;

        [UnmodifiedAreaData]
        private float eUnmodifiedMovementSpeed => UnmodifiedAreaData == null ? 0 : UnmodifiedAreaData.fMovementSpeed;

        protected override Color GetMovementSpeedColor => GetColor(m_bModifyMovementSpeed);

        public override bool v_bHideRotationSpeed => !m_bModifyRotationSpeed;

        private bool bShowUnmodifiedRotationSpeed => v_bShowSpeedValues && !m_bModifyRotationSpeed;

        [UnmodifiedAreaData]
        private float eUnmodifiedRotationSpeed => UnmodifiedAreaData == null ? 0 : UnmodifiedAreaData.fRotationSpeed;

        protected override Color GetRotationSpeedColor => GetColor(m_bModifyRotationSpeed);

        /// <summary>
        /// The VFX and SFX entries from here on have no duration or movement condition. Each
        /// editable field is hidden while its flag is off, and the original object reference is
        /// shown instead, with null as the fallback.
        /// </summary>
        protected override bool v_bHideVfxAreaPreview => !m_bModifyVfxAreaPreview;

        private bool bShowUnmodifiedVfxAreaPreview => !m_bModifyVfxAreaPreview;

        [UnmodifiedAreaData]
        private AutoRecycleParticleSystem eUnmodifiedVfxAreaPreview =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.VfxAreaPreview;

        protected override Color GetVfxAreaPreviewColor => GetColor(m_bModifyVfxAreaPreview);

        protected override bool v_bHideVfxAreaPreviewDuringDelay => !m_bModifyVfxAreaPreviewDuringDelay;

        private bool bShowUnmodifiedVfxAreaPreviewDuringDelay => !m_bModifyVfxAreaPreviewDuringDelay;

        [UnmodifiedAreaData]
        private AutoRecycleParticleSystem eUnmodifiedVfxAreaPreviewDuringDelay =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.VfxAreaPreviewDuringDelay;

        protected override Color GetVfxAreaPreviewColorDuringDelay => GetColor(m_bModifyVfxAreaPreviewDuringDelay);

        protected override bool v_bHideVfxOnStart => !m_bModifyVfxOnStart;

        private bool bShowUnmodifiedVfxOnStart => !m_bModifyVfxOnStart;

        [UnmodifiedAreaData]
        private AutoRecycleParticleSystem eUnmodifiedVfxOnStart =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.VfxOnStart;

        protected override Color GetVfxOnStartColor => GetColor(m_bModifyVfxOnStart);

        protected override bool v_bHideVfxWhileActive => !m_bModifyVfxWhileActive;

        private bool bShowUnmodifiedVfxWhileActive => !m_bModifyVfxWhileActive;

        [UnmodifiedAreaData]
        private AutoRecycleParticleSystem eUnmodifiedVfxWhileActive =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.VfxWhileActive;

        protected override Color GetVfxWhileActiveColor => GetColor(m_bModifyVfxWhileActive);

        protected override bool v_bShowAtEndRadius => m_bModifyWhileAtEndRadius;

        /// <summary>
        /// The original end-radius VFX shows whenever the flag is off, with no check on whether the
        /// area changes radius.
        /// </summary>
        private bool bShowUnmodifiedWhileAtEndRadius => !m_bModifyWhileAtEndRadius;

        [UnmodifiedAreaData]
        private AutoRecycleParticleSystem eUnmodifiedWhileAtEndRadiusC =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.VfxWhileAtEndRadius;

        protected override Color GetVfxWhileAtEndRadiusColor => GetColor(m_bModifyWhileAtEndRadius);

        protected override bool v_bHideVfxOnEnd => !m_bModifyVfxOnEnd;

        private bool bShowUnmodifiedVfxOnEnd => !m_bModifyVfxOnEnd;

        [UnmodifiedAreaData]
        private AutoRecycleParticleSystem eUnmodifiedVfxOnEnd =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.VfxOnEnd;

        protected override Color GetVfxOnEndColor => GetColor(m_bModifyVfxOnEnd);
        
        /// <summary>
        /// The ability line setting applies only to Lingering or Continuous areas.
        /// </summary>
        protected override bool v_bShowAreaAbilityLine => eActualDurationType == Duration.Lingering ||
                                                eActualDurationType == Duration.Continuous;

        protected override bool v_bHideAbilityAreaLine => !m_bModifyAreaAbilityLine;

        /// <summary>
        /// Requires both the flag off and an over-time duration, unlike the VFX rows above.
        /// </summary>
        private bool bShowUnmodifiedAreaAbilityLine => !m_bModifyAreaAbilityLine && v_bShowAreaAbilityLine;

        [UnmodifiedAreaData]
        private AbilityLine eUnmodifiedAreaAbilityLine =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.AreaAbilityLine;

        protected override Color GetAbilityLineColor => GetColor(m_bModifyAreaAbilityLine);

        protected override bool v_bHideAudio3dSettings => !m_bModifyAudio3dSettings;

        private bool bShowUnmodifiedAudio3dSettings => !m_bModifyAudio3dSettings;

        [UnmodifiedAreaData]
        private Audio3DSettings eUnmodifiedAudio3DSettings =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.Audio3dSettings;

        protected override Color GetAudio3dSettingsColor => GetColor(m_bModifyAudio3dSettings);

        protected override bool v_bHideSfxOnStart => !m_bModifySfxOnStart;

        private bool bShowUnmodifiedSfxOnStart => !m_bModifySfxOnStart;

        [UnmodifiedAreaData]
        private AudioClipData eUnmodifiedSfxOnStart =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.SfxOnStart;

        protected override Color GetSfxOnStartColor => GetColor(m_bModifySfxOnStart);

        protected override bool v_bHideSfxWhileActive => !m_bModifySfxWhileActive;

        private bool bShowUnmodifiedSfxWhileActive => !m_bModifySfxWhileActive;

        [UnmodifiedAreaData]
        private AudioClipData eUnmodifiedSfxWhileActive =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.SfxWhileActive;

        protected override Color GetSfxWhileActiveColor => GetColor(m_bModifySfxWhileActive);

        protected override bool v_bHideSfxOnEnd => !m_bModifySfxOnEnd;

        private bool bShowUnmodifiedSfxOnEnd => !m_bModifySfxOnEnd;

        [UnmodifiedAreaData]
        private AudioClipData eUnmodifiedSfxOnEnd =>
            UnmodifiedAreaData == null ? null : UnmodifiedAreaData.SfxOnEnd;

        protected override Color GetSfxOnEndColor => GetColor(m_bModifySfxOnEnd);

        /// <summary>
        /// The three hit-through settings use show conditions equal to their flags. Each editable
        /// field therefore appears exactly when its original is hidden.
        /// </summary>
        protected override bool v_bShowHitThroughObstacles => m_bModifyHitThroughObstacles;

        private bool bShowUnmodifiedHitThroughObstacles => !m_bModifyHitThroughObstacles;

        [UnmodifiedAreaData]
        private bool bUnmodifiedHitThroughObstacles =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bHitThroughObstacles;

        protected override Color GetHitThroughObstaclesColor => GetColor(m_bModifyHitThroughObstacles);

        
        protected override bool v_bShowHitThroughWalls => m_bModifyHitThroughWalls;

        private bool bShowUnmodifiedHitHitThroughWalls => !m_bModifyHitThroughWalls;

        [UnmodifiedAreaData]
        private bool bUnmodifiedHitThroughWalls =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bHitThroughWalls;

        protected override Color GetHitThroughWallsColor => GetColor(m_bModifyHitThroughWalls);

        protected override bool v_bShowHitThroughEntities => m_bModifyHitThroughEntities;

        private bool bShowUnmodifiedHitThroughEntities => !m_bModifyHitThroughEntities;

        [UnmodifiedAreaData]
        private bool bUnmodifiedHitThroughEntities =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bHitThroughEntities;

        protected override Color GetHitThroughEntitiesColor => GetColor(m_bModifyHitThroughEntities);

        /// <summary>
        /// Reflective and destructive follow the hide-while-unmodified pattern, with false as the
        /// fallback original.
        /// </summary>
        protected override bool v_bHideReflective => !m_bModifyReflective;

        private bool bShowUnmodifiedReflective => !m_bModifyReflective;

        [UnmodifiedAreaData]
        private bool eUnmodifiedReflective =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bReflective;

        protected override Color GetReflectiveColor => GetColor(m_bModifyReflective);

        protected override bool v_bHideDestructive => !m_bModifyDestructive;

        private bool bShowUnmodifiedDestructive => !m_bModifyDestructive;

        [UnmodifiedAreaData]
        private bool eUnmodifiedDestructive =>
            UnmodifiedAreaData == null ? false : UnmodifiedAreaData.bDestructive;

        protected override Color GetDestructiveColor => GetColor(m_bModifyDestructive);

        /// <summary>
        /// Read-only access to the private modify flags for code outside this class, which cannot
        /// reach the serialized fields themselves.
        /// </summary>
        public bool bModifyDuration => m_bModifyDuration;

        public bool bModifyStopAfterFirstActivation => m_bModifyStopAfterFirstActivation;

        public bool bModifyActivationDelay => m_bModifyActivationDelay;

        public bool bModifyApplyEffectsWithinSameGroup => m_bModifyApplyEffectsWithinSameGroup;

        public bool bModifyHasCustomTickRate => m_bModifyHasCustomTickRate;

        public bool bModifyIgnoreTargets => m_bModifyIgnoreTargets;

        public bool bModifyMovementType => m_bModifyMovementType;

        public bool bModifyOverrideDispositionMask => m_bModifyOverrideDispostionMask;

        public bool bModifyStickyCopyTargetRotation => m_bModifyStickyCopyTargetRotation;

        public bool bModifyClampCursor => m_bModifyClampCursor;

        public bool bModifyMovementSpeed => m_bModifyMovementSpeed;

        public bool bModifyRotationSpeed => m_bModifyRotationSpeed;

        public bool bModifyVfxAreaPreview => m_bModifyVfxAreaPreview;

        public bool bModifyVfxAreaPreviewDuringDelay => m_bModifyVfxAreaPreviewDuringDelay;

        public bool bModifyVfxOnStart => m_bModifyVfxOnStart;

        public bool bModifyVfxWhileActive => m_bModifyVfxWhileActive;

        public bool bModifyVfxOnEnd => m_bModifyVfxOnEnd;

        /// <summary>
        /// Named after the VFX field, but backed by m_bModifyWhileAtEndRadius.
        /// </summary>
        public bool bModifyVfxWhileAtEndRadius => m_bModifyWhileAtEndRadius;

        public bool bModifyAreaAbilityLine => m_bModifyAreaAbilityLine;

        public bool bModifyAudio3dSettings => m_bModifyAudio3dSettings;

        public bool bModifySfxOnStart => m_bModifySfxOnStart;

        public bool bModifySfxWhileActive => m_bModifySfxWhileActive;

        public bool bModifySfxOnEnd => m_bModifySfxOnEnd;

        public bool bModifyHitThroughObstacles => m_bModifyHitThroughObstacles;

        public bool bModifyHitThroughWalls => m_bModifyHitThroughWalls;

        public bool bModifyHitThroughEntities => m_bModifyHitThroughEntities;

        public bool bModifyReflective => m_bModifyReflective;

        public bool bModifyDestructive => m_bModifyDestructive;
    }
}
