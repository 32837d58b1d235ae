/*
 * Holds the serialized settings of an ability area: its shape, how long it lasts and how it ticks
 * and applies effect groups, how it moves, which particle and audio assets it uses, and what it
 * can hit through. Every setting follows one pattern: a serialized private field, a public
 * property that reads and writes it unchanged, and computed flags and colours that subclasses can
 * override. Each private bShow flag combines a virtual show condition with a virtual hide switch.
 * The show condition often depends on the chosen Duration or MovementType. ShallowCopy and
 * DeepCopy build new instances from existing data for areas created in code.
 */
using System;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;

namespace ELLEDEX.AbilityArea
{

    /// <summary>
    /// Serializable lets Unity store instances inline inside the assets or components that hold
    /// them. MovedFrom lets serialized data that names this type under the Assembly-CSharp assembly
    /// still resolve to it.
    /// </summary>
    [Serializable]
    [MovedFrom(true, sourceAssembly: "Assembly-CSharp")]
    public class AbilityAreaData
    {
        /// <summary>
        /// AbilityAreaShape offers modify hooks for sphere, box and fan colliders. Point has no
        /// matching hook.
        /// </summary>
        public enum AreaType { Point, Sphere, Box, Fan };
        [SerializeField]
        private AbilityAreaData.AreaType m_eAreaType;
        public AreaType eAreaType
        {
            get => m_eAreaType;
            set => m_eAreaType = value;
        }
        /// <summary>
        /// bShowAreaType is the negation of the overridable hide switch, so in this base class it
        /// is always true. A subclass overrides v_bHideAreaType to suppress it. Most bShow flags
        /// below use the same scheme.
        /// </summary>
        private bool bShowAreaType => !v_bHideAreaType;
        protected virtual bool v_bHideAreaType => false;
        /// <summary>
        /// The colour getters return GUI.color, the current GUI tint, so by default they leave the
        /// tint as it is. Subclasses override them to tint a single setting.
        /// </summary>
        protected virtual Color GetAreaTypeColor => GUI.color;


        /// <summary>
        /// SerializeReference stores the shape with its concrete type, so subclasses of
        /// AbilityAreaShape keep their own fields when saved. The reference may be null.
        /// v_bShowAtEndRadius checks for that, but DeepCopy does not.
        /// </summary>
        [SerializeReference]
        private AbilityAreaShape m_abilityArea;
        public AbilityAreaShape AreaShape
        {
            get => m_abilityArea;
            set => m_abilityArea = value;
        }
        private bool bShowAreaShape => !v_bHideAreaShape;
        protected virtual bool v_bHideAreaShape => false;


        /// <summary>
        /// Lingering and Continuous unlock most of the tick-related settings below. Instant areas
        /// hide them.
        /// </summary>
        public enum Duration { Instant, Lingering, Continuous };
        [SerializeField]
        private Duration m_eDuration;
        public Duration eDuration
        {
            get => m_eDuration;
            set => m_eDuration = value;
        }
        private bool bShowDuration => !bHideDuration;
        protected virtual bool bHideDuration => false;
        protected virtual Color GetDurationColor => GUI.color;


        [SerializeField]
        private float m_fLingerDuration;
        public float fLingerDuration
        {
            get => m_fLingerDuration;
            set => m_fLingerDuration = value;
        }
        /// <summary>
        /// Both parts must hold. For example, a Lingering area with the hide switch left false
        /// shows the linger duration, and a Continuous area never does.
        /// </summary>
        private bool bShowLingerDuration => v_bShowLingerDuration && !v_bHideLingerDuration;
        /// <summary>
        /// Unlike the other duration-based conditions, this one accepts only Lingering, not
        /// Continuous.
        /// </summary>
        protected virtual bool v_bShowLingerDuration => m_eDuration == Duration.Lingering;
        protected virtual bool v_bHideLingerDuration => false;


        [Tooltip("If true, the Area will disappear after it applied its Effect Groups once.")]
        [SerializeField]
        private bool m_bStopAfterFirstActivation;
        public bool bStopAfterFirstActivation
        {
            get => m_bStopAfterFirstActivation;
            set => m_bStopAfterFirstActivation = value;
        }
        private bool bShowStopAfterFirstActivation => v_bShowStopAfterFirstActivation && !bHideStopAfterFirstActivation;
        /// <summary>
        /// Repeats the Lingering-or-Continuous test inline on the field. This gives the same result
        /// as bDurationIsLingeringOrContinuous, because the eDuration property returns the field
        /// unchanged.
        /// </summary>
        protected virtual bool v_bShowStopAfterFirstActivation => m_eDuration == Duration.Lingering || m_eDuration == Duration.Continuous;
        protected virtual bool bHideStopAfterFirstActivation => false;
        protected virtual Color GetStopAfterColor => GUI.color;


        [SerializeField]
        private float m_fActivationDelay;
        public float fActivationDelay
        {
            get => m_fActivationDelay;
            set => m_fActivationDelay = value;
        }
        private bool bShowActivationDelay => !v_bHideActivationDelay;
        protected virtual bool v_bHideActivationDelay => false;
        protected virtual Color GetActivationDelayColor => GUI.color;


        [Tooltip("If true, the Area will apply its Effect Groups even when the Target is already in its Area Group.")]
        [SerializeField]
        private bool m_bApplyEffectsWithinSameGroup;
        public bool bApplyEffectsWithinSameGroup
        {
            get => m_bApplyEffectsWithinSameGroup;
            set => m_bApplyEffectsWithinSameGroup = value;
        }
        private bool bShowApplyEffectsWithinSameGroup => v_bShowApplyEffectsWithinSameGroup && !bHideApplyEffectsWithinSameGroup;
        protected virtual bool v_bShowApplyEffectsWithinSameGroup => m_eDuration == Duration.Lingering || m_eDuration == Duration.Continuous;
        protected virtual bool bHideApplyEffectsWithinSameGroup => false;
        protected virtual Color GetApplyWithinSameGroupColor => GUI.color;


        /// <summary>
        /// Shared condition used by the "can apply without target on tick" flags and the custom
        /// tick rate flags.
        /// </summary>
        private bool bDurationIsLingeringOrContinuous => eDuration == Duration.Lingering || eDuration == Duration.Continuous;


        [Tooltip("For lingering and continuous areas. If true, ability area is able to apply effect groups that require no target on tick. ")]
        [SerializeField]
        private bool m_bCanApplyWithoutTargetOnTick;
        public bool bCanApplyWithoutTargetOnTick
        {
            get => m_bCanApplyWithoutTargetOnTick;
            set => m_bCanApplyWithoutTargetOnTick = value;
        }
        private bool bShowCanApplyWithoutTargetOnTick => v_bShowCanApplyWithoutTargetOnTick && !v_bHideCanApplyWithoutTargetOnTick;
        protected virtual bool v_bShowCanApplyWithoutTargetOnTick => bDurationIsLingeringOrContinuous;
        protected virtual bool v_bHideCanApplyWithoutTargetOnTick => false;
        protected virtual Color GetCanApplyWithoutTargetOnTickColor => GUI.color;


        [SerializeField]
        private bool m_bHasCustomTickRate;
        public bool bHasCustomTickRate
        {
            get => m_bHasCustomTickRate;
            set => m_bHasCustomTickRate = value;
        }
        /// <summary>
        /// Custom tick rate settings appear only for Lingering or Continuous areas, unless a
        /// subclass hides them.
        /// </summary>
        private bool bShowHasCustomTickRate => v_bShowHasCustomTickRate && !v_bHideHasCustomTickRate;
        protected virtual bool v_bShowHasCustomTickRate => bDurationIsLingeringOrContinuous;
        protected virtual bool v_bHideHasCustomTickRate => false;
        protected virtual Color GetHasCustomTickRateColor => GUI.color;


        /// <summary>
        /// Min(.01f) only limits values entered in the Unity inspector. The fCustomTickRate setter
        /// applies no clamp, so code can still assign zero or negative values. The default is 0.5.
        /// </summary>
        [SerializeField, Min(.01f)]
        private float m_fCustomTickRate = .5f;
        public float fCustomTickRate
        {
            get => m_fCustomTickRate;
            set => m_fCustomTickRate = value;
        }
        private bool bShowCustomTickRate => v_bShowCustomTickRate;
        /// <summary>
        /// The tick rate's visibility follows the toggle's visibility chain. Continuous with the
        /// toggle off: shown but disabled. Instant: hidden, whatever the toggle says. This is
        /// separate from v_bDisableCustomTickRate below.
        /// </summary>
        protected virtual bool v_bShowCustomTickRate => bShowHasCustomTickRate;
        /// <summary>
        /// Disabled means visible but not editable. The value only becomes editable once
        /// m_bHasCustomTickRate is set.
        /// </summary>
        protected virtual bool v_bDisableCustomTickRate => !m_bHasCustomTickRate;
        protected virtual Color GetCustomTickRateColor => GUI.color;


        [Tooltip
        (
            "If true, the area does not try to apply effect groups on targets it has. " +
            "Effect Groups that do not have the ApplyWithoutTarget bool enabled will never apply when this is true." +
            "Delayed Areas will still apply effect groups to affected targets even if this bool is true."
        )]
        [SerializeField]
        private bool m_bIgnoreTargets;
        public bool bIgnoreTargets
        {
            get => m_bIgnoreTargets;
            set => m_bIgnoreTargets = value;
        }
        private bool bShowIgnoreTargets => !v_bHideIgnoreTargets;
        protected virtual bool v_bHideIgnoreTargets => false;
        protected virtual Color GetIgnoreTargetsColor => GUI.color;


        [Tooltip("If true, effect groups will not be applied on when an entity enters an ability area, but solely on tick.")]
        [SerializeField]
        private bool m_bDontApplyEffectGroupsOnEnter;
        public bool bDontApplyEffectGroupsOnEnter
        {
            get => m_bDontApplyEffectGroupsOnEnter;
            set => m_bDontApplyEffectGroupsOnEnter = value;
        }
        private bool bShowDontApplyEffectGroupsOnEnter => !v_bHideDontApplyEffectGroupsOnEnter;
        protected virtual bool v_bHideDontApplyEffectGroupsOnEnter => false;
        protected virtual Color GetDontApplyEffectGroupsOnEnterColor => GUI.color;


        /// <summary>
        /// The movement type decides which of the settings below apply. Seeking and Evading unlock
        /// the disposition mask override, Sticky unlocks rotation copying, and every type except
        /// Static and Sticky unlocks the speed values.
        /// </summary>
        public enum MovementType { Static, Seeking, Evading, Guided, Sticky };
        [SerializeField]
        private MovementType m_eMovementType;
        public MovementType eMovementType
        {
            get => m_eMovementType;
            set => m_eMovementType = value;
        }
        /// <summary>
        /// Unlike its neighbours, this flag is built from a "disable" switch rather than a "hide"
        /// switch. That switch is public, so code outside the class hierarchy can read it.
        /// </summary>
        private bool bShowMovementType => !v_bDisableMovementType;
        public virtual bool v_bDisableMovementType => false;
        protected virtual Color GetMovementTypeColor => GUI.color;


        /// <summary>
        /// True only for Seeking and Evading. Used to gate the disposition mask override.
        /// </summary>
        private bool m_bSeekingOrEvading => m_eMovementType == MovementType.Seeking || m_eMovementType == MovementType.Evading;
        [Tooltip("If true, an the dispisition mask can be overriden for seeking or evading ability areas.")]
        [SerializeField]
        private bool m_bOverrideDispositionMask;
        public bool bOverrideDispositionMask
        {
            get => m_bOverrideDispositionMask;
            set => m_bOverrideDispositionMask = value;
        }
        private bool bShowOverrideDispositionMask => v_bShowOverrideDispositionMask && !v_bHideOverrideDispositionMask;
        protected virtual bool v_bShowOverrideDispositionMask => m_bSeekingOrEvading;
        protected virtual bool v_bHideOverrideDispositionMask => false;
        protected virtual Color GetOverrideDispositionMaskColor => GUI.color;


        [SerializeField]
        private ELLEDEX.Entities.EntityDataEnums.DispositionPreset m_dispositionMaskOverride;
        public ELLEDEX.Entities.EntityDataEnums.DispositionPreset DispositionMaskOverride
        {
            get => m_dispositionMaskOverride;
            set => m_dispositionMaskOverride = value;
        }
        /// <summary>
        /// The override value is shown exactly when its toggle is shown. It is disabled until
        /// m_bOverrideDispositionMask is true, as with the tick rate pair above.
        /// </summary>
        protected virtual bool v_bShowDispositionMaskOverride => bShowOverrideDispositionMask;
        protected virtual bool bDisableDispositionMaskOverride => !m_bOverrideDispositionMask;
        protected virtual Color GetDispositionMaskOverrideColor => GUI.color;


        [SerializeField]
        private bool m_bStickyCopyTargetRotation;
        public bool bStickyCopyTargetRotation
        {
            get => m_bStickyCopyTargetRotation;
            set => m_bStickyCopyTargetRotation = value;
        }
        private bool bShowStickCopyTargetRotation => v_bShowStickyCopyTargetRotation && !v_bHideShowStickyCopyTargetRotation;
        /// <summary>
        /// Only a Sticky area shows rotation copying. For any other movement type the stored value
        /// is kept but not shown.
        /// </summary>
        protected virtual bool v_bShowStickyCopyTargetRotation => m_eMovementType == MovementType.Sticky;
        protected virtual bool v_bHideShowStickyCopyTargetRotation => false;
        protected virtual Color GetStickyCopyTargetRotationColor => GUI.color;


        [Tooltip("Made for telekinesis. While guiding this area with a hardlocked target, it will not move further away than 1 unit. When no input is given, the cursor will snap back to the target.")]
        [SerializeField]
        private bool m_bClampCursorToTarget;
        public bool bClampCursorToTarget
        {
            get => m_bClampCursorToTarget;
            set => m_bClampCursorToTarget = value;
        }
        private bool bShowClampCursorToTarget => !v_bHideClampCursorToTarget;
        protected virtual bool v_bHideClampCursorToTarget => false;
        protected virtual Color GetClampCursorToTargetColor => GUI.color;


        [Tooltip("If true, the default Cursor Ground Check Distance can be overriden. Only used with Guided & Aimed Abilities.")]
        [SerializeField]
        private bool m_bOverrideGroundHeightCheckDistance;
        public bool bOverrideGroundHeightCheckDistance
        {
            get => m_bOverrideGroundHeightCheckDistance;
            set => m_bOverrideGroundHeightCheckDistance = value;
        }
        private bool bShowOverrideGroundHeightCheckDistance => v_bShowOverrideGroundHeightCheckDistance && !v_bHideOverrideGroundHeightCheckDistance;
        /// <summary>
        /// Always true here, so in the base class the ground check override toggle is shown
        /// whenever the hide switch is false.
        /// </summary>
        protected virtual bool v_bShowOverrideGroundHeightCheckDistance => true;
        protected virtual bool v_bHideOverrideGroundHeightCheckDistance => false;
        protected virtual Color GetOverrideGroundHeightCheckDistanceColor => GUI.color;


        /// <summary>
        /// Min(0) limits inspector entry to non-negative values. The default distance is 8, and it
        /// is only editable while the override toggle is on.
        /// </summary>
        [Min(0)]
        [SerializeField]
        private float m_fGroundHeightCheckDistanceOverride = 8;
        public float fGroundHeightCheckDistanceOverride
        {
            get => m_fGroundHeightCheckDistanceOverride;
            set => m_fGroundHeightCheckDistanceOverride = value;
        }
        protected virtual bool v_bShowGroundHeightCheckDistanceOverride => bShowOverrideGroundHeightCheckDistance;
        protected virtual bool bDisableGroundHeightCheckDistanceOverride => !m_bOverrideGroundHeightCheckDistance;
        protected virtual Color GetGroundHeightCheckDistanceOverrideColor => GUI.color;


        [SerializeField]
        private float m_fMovementSpeed = 1;
        public float fMovementSpeed
        {
            get => m_fMovementSpeed;
            set => m_fMovementSpeed = value;
        }

        private bool bShowSpeedValues => v_bShowSpeedValues && !v_bHideMovementSpeed;
        /// <summary>
        /// Worked cases: Seeking, Evading and Guided give true, while Static and Sticky give false.
        /// So a Guided area shows both speeds, and a Sticky one shows neither.
        /// </summary>
        protected virtual bool v_bShowSpeedValues => m_eMovementType != MovementType.Static && m_eMovementType != MovementType.Sticky;
        protected virtual bool v_bHideMovementSpeed => false;
        protected virtual Color GetMovementSpeedColor => GUI.color;


        [SerializeField]
        private float m_fRotationSpeed = 50;
        public float fRotationSpeed
        {
            get => m_fRotationSpeed;
            set => m_fRotationSpeed = value;
        }
        /// <summary>
        /// Uses v_bShowSpeedValues directly rather than bShowSpeedValues. Because of this, hiding
        /// the movement speed through v_bHideMovementSpeed does not hide the rotation speed.
        /// </summary>
        private bool bShowRotationSpeed => v_bShowSpeedValues && !v_bHideRotationSpeed;
        /// <summary>
        /// Public, like v_bDisableMovementType, so outside code can query it.
        /// </summary>
        public virtual bool v_bHideRotationSpeed => false;
        protected virtual Color GetRotationSpeedColor => GUI.color;


        [SerializeField]
        private AutoRecycleParticleSystem p_vfxAreaPreview;
        public AutoRecycleParticleSystem VfxAreaPreview
        {
            get => p_vfxAreaPreview;
            set => p_vfxAreaPreview = value;
        }
        private bool bShowVfxAreaPreview => !v_bHideVfxAreaPreview;
        protected virtual bool v_bHideVfxAreaPreview => false;
        protected virtual Color GetVfxAreaPreviewColor => GUI.color;


        [SerializeField]
        private AutoRecycleParticleSystem p_vfxAreaPreviewDuringDelay;
        public AutoRecycleParticleSystem VfxAreaPreviewDuringDelay
        {
            get => p_vfxAreaPreviewDuringDelay;
            set => p_vfxAreaPreviewDuringDelay = value;
        }
        private bool bShowVfxAreaPreviewDuringDelay => !v_bHideVfxAreaPreviewDuringDelay;
        protected virtual bool v_bHideVfxAreaPreviewDuringDelay => false;
        protected virtual Color GetVfxAreaPreviewColorDuringDelay => GUI.color;


        [SerializeField]
        private AutoRecycleParticleSystem p_vfxOnStart;
        public AutoRecycleParticleSystem VfxOnStart
        {
            get => p_vfxOnStart;
            set => p_vfxOnStart = value;
        }
        private bool bShowVfxOnStart => !v_bHideVfxOnStart;
        protected virtual bool v_bHideVfxOnStart => false;
        protected virtual Color GetVfxOnStartColor => GUI.color;


        [SerializeField]
        private AutoRecycleParticleSystem p_vfxWhileActive;
        public AutoRecycleParticleSystem VfxWhileActive
        {
            get => p_vfxWhileActive;
            set => p_vfxWhileActive = value;
        }
        private bool bShowVfxWhileActive => !v_bHideVfxWhileActive;
        protected virtual bool v_bHideVfxWhileActive => false;
        protected virtual Color GetVfxWhileActiveColor => GUI.color;


        [SerializeField]
        private AutoRecycleParticleSystem p_vfxWhileAtEndRadius;
        public AutoRecycleParticleSystem VfxWhileAtEndRadius
        {
            get => p_vfxWhileAtEndRadius;
            set => p_vfxWhileAtEndRadius = value;
        }
        protected virtual Color GetVfxWhileAtEndRadiusColor => GUI.color;
        /// <summary>
        /// Checks for null before asking the shape. The base AbilityAreaShape returns false from
        /// bModifiesEndRadius, so only a shape subclass that overrides it can make this true. There
        /// is no separate hide switch for this asset.
        /// </summary>
        protected virtual bool v_bShowAtEndRadius => AreaShape != null && AreaShape.bModifiesEndRadius();


        [SerializeField]
        private AutoRecycleParticleSystem p_vfxOnEnd;
        public AutoRecycleParticleSystem VfxOnEnd
        {
            get => p_vfxOnEnd;
            set => p_vfxOnEnd = value;
        }
        private bool bShowVfxOnEnd => !v_bHideVfxOnEnd;
        protected virtual bool v_bHideVfxOnEnd => false;
        protected virtual Color GetVfxOnEndColor => GUI.color;


        [Tooltip("Only used for lingering and continuous areas.")]
        [SerializeField]
        private ELLEDEX.Entities.AbilityLine p_areaAbilityLine;
        public Entities.AbilityLine AreaAbilityLine
        {
            get => p_areaAbilityLine;
            set => p_areaAbilityLine = value;
        }
        private bool bShowAreaAbilityLine => !v_bHideAbilityAreaLine && v_bShowAreaAbilityLine;
        /// <summary>
        /// Same Lingering-or-Continuous test as the tick settings. An Instant area hides the
        /// ability line even if one is assigned.
        /// </summary>
        protected virtual bool v_bShowAreaAbilityLine => m_eDuration == Duration.Lingering || m_eDuration == Duration.Continuous;
        protected virtual bool v_bHideAbilityAreaLine => false;
        protected virtual Color GetAbilityLineColor => GUI.color;


        /// <summary>
        /// FormerlySerializedAs makes Unity load data saved under the field name m_audio3DSettings
        /// into this field, so existing assets keep their value.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_audio3DSettings")]
        private ELLEDEX.Audio.Audio3DSettings m_audio3dSettings;
        public Audio.Audio3DSettings Audio3dSettings
        {
            get => m_audio3dSettings;
            set => m_audio3dSettings = value;
        }
        private bool bShowAudio3dSettings => !v_bHideAudio3dSettings;
        protected virtual bool v_bHideAudio3dSettings => false;
        protected virtual Color GetAudio3dSettingsColor => GUI.color;


        [SerializeField]
        private ELLEDEX.Audio.AudioClipData m_sfxOnStart;
        public Audio.AudioClipData SfxOnStart
        {
            get => m_sfxOnStart;
            set => m_sfxOnStart = value;
        }
        private bool bShowSfxOnStart => !v_bHideSfxOnStart;
        protected virtual bool v_bHideSfxOnStart => false;
        protected virtual Color GetSfxOnStartColor => GUI.color;


        [SerializeField]
        private ELLEDEX.Audio.AudioClipData m_sfxWhileActive;
        public Audio.AudioClipData SfxWhileActive
        {
            get => m_sfxWhileActive;
            set => m_sfxWhileActive = value;
        }
        private bool bShowSfxWhileActive => !v_bHideSfxWhileActive;
        protected virtual bool v_bHideSfxWhileActive => false;
        protected virtual Color GetSfxWhileActiveColor => GUI.color;


        [SerializeField]
        private ELLEDEX.Audio.AudioClipData m_sfxOnEnd;
        public Audio.AudioClipData SfxOnEnd
        {
            get => m_sfxOnEnd;
            set => m_sfxOnEnd = value;
        }
        private bool bShowSfxOnEnd => !v_bHideSfxOnEnd;
        protected virtual bool v_bHideSfxOnEnd => false;
        protected virtual Color GetSfxOnEndColor => GUI.color;


        /// <summary>
        /// The three hit-through flags default to true. Their show conditions are fixed at true,
        /// and they have no hide switches, so only a subclass override can conceal them.
        /// </summary>
        [SerializeField]
        private bool m_bHitThroughObstacles = true;
        public bool bHitThroughObstacles
        {
            get => m_bHitThroughObstacles;
            set => m_bHitThroughObstacles = value;
        }
        protected virtual bool v_bShowHitThroughObstacles => true;
        protected virtual Color GetHitThroughObstaclesColor => GUI.color;


        [SerializeField]
        private bool m_bHitThroughWalls = true;
        public bool bHitThroughWalls
        {
            get => m_bHitThroughWalls;
            set => m_bHitThroughWalls = value;
        }
        protected virtual bool v_bShowHitThroughWalls => true;
        protected virtual Color GetHitThroughWallsColor => GUI.color;


        [SerializeField]
        private bool m_bHitThroughEntities = true;
        public bool bHitThroughEntities
        {
            get => m_bHitThroughEntities;
            set => m_bHitThroughEntities = value;
        }
        protected virtual bool v_bShowHitThroughEntities => true;
        protected virtual Color GetHitThroughEntitiesColor => GUI.color;


        [Tooltip("If true, an ability area will reflect projectiles and trajectories that enter the area.")]
        [SerializeField]
        private bool m_bReflective;
        public bool bReflective
        {
            get => m_bReflective;
            set => m_bReflective = value;
        }
        private bool bShowReflective => !v_bHideReflective;
        protected virtual bool v_bHideReflective => false;
        protected virtual Color GetReflectiveColor => GUI.color;


        [Tooltip("If true, an ability area will destroy projectiles and trajectories that enter the area.")]
        [SerializeField]
        private bool m_bDestructive;
        public bool bDestructive
        {
            get => m_bDestructive;
            set => m_bDestructive = value;
        }
        private bool bShowDestructive => !v_bHideDestructive;
        protected virtual bool v_bHideDestructive => false;
        protected virtual Color GetDestructiveColor => GUI.color;


        // Creates a new AbilityAreaData object whose values are taken from this instance. this is mostly just for constructing an AbilityAreaData from code
        // though some constructions may still be easier via a scriptable object
        public AbilityAreaData ShallowCopy()
        {
            // MemberwiseClone copies fields one by one, so reference fields such as the area shape
            // and the particle systems are shared with the original. Changing a property on the
            // copy's AreaShape therefore also affects this instance.
            return (AbilityAreaData)this.MemberwiseClone();
        }

        /// <summary>
        /// Reads every value from _copy and none from this instance, so it can be called on any
        /// instance. The result is always a plain AbilityAreaData, even when _copy is a subclass,
        /// so the subclass's overridden flags and colours do not carry over. _copy.AreaShape must
        /// be non-null, or the GetCopy call throws a NullReferenceException.
        /// </summary>
        public AbilityAreaData DeepCopy(AbilityAreaData _copy)
        {
            // Only the shape is cloned through GetCopy. Every other field is assigned directly
            // from _copy. The two ground-check entries go through their properties, which has the
            // same effect as setting the fields, because those setters only store the value.
            return new AbilityAreaData
            {
                m_eAreaType = _copy.m_eAreaType,
                AreaShape = _copy.AreaShape.GetCopy(),
                m_eDuration = _copy.m_eDuration,
                m_fLingerDuration = _copy.m_fLingerDuration,
                m_bStopAfterFirstActivation = _copy.m_bStopAfterFirstActivation,
                m_fActivationDelay = _copy.m_fActivationDelay,
                m_bApplyEffectsWithinSameGroup = _copy.m_bApplyEffectsWithinSameGroup,
                m_bCanApplyWithoutTargetOnTick = _copy.m_bCanApplyWithoutTargetOnTick,
                m_bHasCustomTickRate = _copy.m_bHasCustomTickRate,
                m_fCustomTickRate = _copy.m_fCustomTickRate,
                m_bIgnoreTargets = _copy.m_bIgnoreTargets,
                m_bDontApplyEffectGroupsOnEnter = _copy.m_bDontApplyEffectGroupsOnEnter,
                m_eMovementType = _copy.m_eMovementType,
                m_bOverrideDispositionMask = _copy.m_bOverrideDispositionMask,
                m_dispositionMaskOverride = _copy.m_dispositionMaskOverride,
                m_bStickyCopyTargetRotation = _copy.m_bStickyCopyTargetRotation,
                m_bClampCursorToTarget = _copy.m_bClampCursorToTarget,
                bOverrideGroundHeightCheckDistance = _copy.bOverrideGroundHeightCheckDistance,
                fGroundHeightCheckDistanceOverride = _copy.fGroundHeightCheckDistanceOverride,
                m_fMovementSpeed = _copy.m_fMovementSpeed,
                m_fRotationSpeed = _copy.m_fRotationSpeed,
                p_vfxAreaPreview = _copy.p_vfxAreaPreview,
                p_vfxAreaPreviewDuringDelay = _copy.p_vfxAreaPreviewDuringDelay,
                p_vfxOnStart = _copy.p_vfxOnStart,
                p_vfxWhileActive = _copy.p_vfxWhileActive,
                p_vfxWhileAtEndRadius = _copy.p_vfxWhileAtEndRadius,
                p_vfxOnEnd = _copy.p_vfxOnEnd,
                p_areaAbilityLine = _copy.p_areaAbilityLine,
                m_audio3dSettings = _copy.m_audio3dSettings,
                m_sfxOnStart = _copy.m_sfxOnStart,
                m_sfxWhileActive = _copy.m_sfxWhileActive,
                m_sfxOnEnd = _copy.m_sfxOnEnd,
                m_bReflective = _copy.m_bReflective,
                m_bDestructive = _copy.m_bDestructive,
                m_bHitThroughObstacles = _copy.m_bHitThroughObstacles,
                m_bHitThroughWalls = _copy.m_bHitThroughWalls,
                m_bHitThroughEntities = _copy.m_bHitThroughEntities,
            };
        }
    }
}
