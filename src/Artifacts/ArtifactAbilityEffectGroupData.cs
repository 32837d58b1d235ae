/*
 * Holds an artifact's overrides of one ability effect group. It derives from
 * AbilityEffectGroupData, so it carries its own copy of the base fields, plus a hidden reference
 * to the source group data and one m_bModify flag per editable field. Each field's editable input
 * stays hidden until its flag is set, and the flag picks the field's colour through GetColor.
 * While the flag is clear, a read-only 'Unmodified' property shows the source's value instead. The
 * 'Actual' properties choose between the local value and the source value by those same flags, and
 * their results decide which dependent inputs appear. Child groups are locked, so extra ones go in
 * a separate add list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Sirenix.OdinInspector;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.EntityAbilities;
using Sirenix.Serialization;

namespace ELLEDEX.Artifacts
{
    [Serializable]
    public class ArtifactAbilityEffectGroupData : AbilityEffectGroupData
    {
        /// <summary>
        /// The source group data this object modifies. The activation timing, application delay,
        /// effect group, child groups, override-duration and override-duration-type unmodified
        /// getters test it for null and fall back to this object's inherited fields.
        /// bActualOverrideDurationType, bActualDurationType, bActualOverrideDuration and
        /// eUnmodifiedDurationTypeOverride read it directly when their flag is clear, so they need
        /// it assigned before they are read.
        /// </summary>
        [SerializeField] [HideInInspector] private AbilityEffectGroupData m_originalData;

        //==============================
        // Override duration
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyOverrideDurationType = false;

        private bool bDisableOverrideDuration = false;

        //==========

        // Type of duration used
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyDurationTypeOverride = false;

        //==========

        // Handles when the effect group activates
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyActivationTiming = false;

        //==========

        // Override duration
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyOverrideDuration = false;

        //==========

        // Duration of the override, in seconds
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyDurationOverride = false;

        //==========

        // Deplay on application
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyApplicationDelay = false;

        //==========

        // Effect Group
        [SerializeField] [ArtifactAbilityEffectGroupData.EffectGroupCheckboxAttribute] private bool m_bModifyEffectGroup = false;

        //==========

        // Child Effect Groups
        [SerializeField] private List<EntityEffectGroup> m_liAddChildEffectGroups = new List<EntityEffectGroup>();

        //==============================
        // Override duration
        protected override bool v_bShowOverrideDurationType
        {
            // This follows bActualOverrideDuration, which is the local flag once
            // m_bModifyOverrideDuration is set and otherwise the source's flag. The duration-type
            // toggle therefore depends on whether an override duration is in effect, not on the
            // duration-type flag itself.
            get
            {
                // Show the input, if there is already an original override duration true
                if (bActualOverrideDuration)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// This hides the editable toggle until the artifact opts in.
        /// bShowUnmodifiedOverrideDurationType below uses the same negated flag, so the editable
        /// input and the read-only copy swap places whenever the checkbox changes.
        /// </summary>
        protected override bool v_bHideOverrideDurationType
        {
            get { return !m_bModifyOverrideDurationType; }
        }

        private bool bShowUnmodifiedOverrideDurationType
        {
            get { return !m_bModifyOverrideDurationType; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private bool bUnmodifiedOverrideDurationType
        {
            // This returns true when the source overrides the duration type. When the source does
            // not override it, or when there is no source, it returns this object's own
            // m_bOverrideDurationType. A false source value therefore never masks a locally stored
            // true.
            get
            {
                if (m_originalData != null)
                {
                    if (m_originalData.bOverrideDurationType)
                    {
                        return m_originalData.bOverrideDurationType;
                    }
                    else
                    {
                        return m_bOverrideDurationType;
                    }
                }
                else
                {
                    return m_bOverrideDurationType;
                }
            }
        }

        protected override Color GetOverrideDurationTypeColor
        {
            get { return GetColor(m_bModifyOverrideDurationType); }
        }

        //==========

        private bool bActualOverrideDurationType
        {
            // This is the effective duration-type override flag: the local value once modified,
            // otherwise the source's value. It drives v_bShowDurationTypeOverride.
            get
            {
                if(m_bModifyOverrideDurationType)
                {
                    return m_bOverrideDurationType;
                }
                else
                {
                    return m_originalData.bOverrideDurationType;
                }
            }
        }

        //==========

        // Type of duration used
        private EntityEffectDataEnums.DurationType bActualDurationType
        {
            // The duration type is resolved in three steps, and the first step is keyed to
            // m_bModifyOverrideDurationType. If that flag is set, the local override is used.
            // Otherwise the source's override is used when the source overrides, and failing that
            // the source effect group's own type. With a null group the result is Temporary.
            // Example: flag clear, source not overriding, group null gives Temporary.
            get
            {
                if (m_bModifyOverrideDurationType)
                {
                    return m_eDurationTypeOverride;
                }
                else
                {
                    if (m_originalData.bOverrideDurationType)
                    {
                        return m_originalData.eDurationTypeOverride;
                    }
                    else
                    {
                        if (m_originalData.EffectGroup != null)
                        {
                            return m_originalData.EffectGroup.eDurationType;
                        }
                        else return EntityEffectDataEnums.DurationType.Temporary;
                    }
                }
            }
        }

        /// <summary>
        /// This feeds bShowUnmodifiedDurationOverride, so the read-only override-duration flag is
        /// listed only for a temporary effect.
        /// </summary>
        private bool bActualDurationIsTemporary
        {
            get
            {
                return bActualDurationType == EntityEffectDataEnums.DurationType.Temporary;
            }
        }

        //==========

        // Type of duration used
        protected override bool v_bShowDurationTypeOverride
        {
            // The duration-type picker appears only while the effective override flag is on,
            // whether that flag comes from this object or from the source.
            get { return bActualOverrideDurationType; }
        }

        protected override bool v_bHideDurationTypeOverride
        {
            get { return !m_bModifyDurationTypeOverride; }
        }

        private bool bShowUnmodifiedDurationTypeOverride
        {
            // The read-only copy needs two conditions: the artifact is not modifying this field,
            // and the field would be shown at all.
            get { return !m_bModifyDurationTypeOverride && v_bShowDurationTypeOverride; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private EntityEffectDataEnums.DurationType eUnmodifiedDurationTypeOverride
        {
            // This matches the unmodified branch of bActualDurationType, except that it falls back
            // to Instant rather than Temporary when the source has no effect group.
            get
            {
                if (m_originalData.bOverrideDurationType)
                {
                    return m_originalData.eDurationTypeOverride;
                }
                else
                {
                    if (m_originalData.EffectGroup != null)
                    {
                        return m_originalData.EffectGroup.eDurationType;
                    }
                    else return EntityEffectDataEnums.DurationType.Instant;
                }
            }
        }

        protected override Color GetDurationTypeOverrideColor
        {
            get { return GetColor(m_bModifyDurationTypeOverride); }
        }

        protected override bool bShowDurationTypeOverrideInfobox
        {
            get
            {
                // The infobox needs three things together: the artifact has taken over the type,
                // set it to Instant, and left the local override duration at exactly 0. For
                // example, Instant with 0 gives true and Instant with 0.5 gives false. With the
                // modify flag clear the result is false.
                return (m_bModifyDurationTypeOverride && m_eDurationTypeOverride == EntityEffectDataEnums.DurationType.Instant) && m_fDurationOverride == 0;
            }
        }

        //==========

        // Handles when the effect group activates
        protected override bool v_bHideActivationTiming
        {
            get { return !m_bModifyActivationTiming; }
        }

        protected override Color GetActivationTimingColorDurationOverride
        {
            get { return GetColor(m_bModifyActivationTiming); }
        }

        private bool bShowUnmodifiedActivationTiming
        {
            get { return !m_bModifyActivationTiming; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private ActivationTiming eUnmodifiedActivationTiming
        {
            // This is the source's activation timing, or this object's own timing when there is no
            // source.
            get
            {
                if (m_originalData != null)
                {
                    return m_originalData.eActivationTiming;
                }
                else
                {
                    return m_eActivationTiming;
                }
            }
        }

        //==========

        private Color GetColor(bool _bValue)
        {
            // Maps a modify flag onto AbilityBase's shared pair of colours, so every colour getter
            // in this class marks changed fields the same way.
            if (!_bValue)
                return AbilityBase.UnmodifiedColor;
            else
                return AbilityBase.ModifiedColor;
        }

        //==========

        // Override duration
        protected override bool v_bHideOverrideDuration
        {
            get { return !m_bModifyOverrideDuration; }
        }

        private bool bShowUnmodifiedDurationOverride
        {
            // The source's override-duration flag is shown only while the artifact leaves it alone
            // and the resolved duration type is Temporary.
            get { return !m_bModifyOverrideDuration && bActualDurationIsTemporary; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private bool fUnmodifiedDurationOverride
        {
            get
            {
                if (m_originalData != null)
                {
                    return m_originalData.bOverrideDuration;
                }
                else
                {
                    return m_bOverrideDuration;
                }
            }
        }

        protected override Color GetOverrideDurationColor
        {
            get { return GetColor((m_bModifyOverrideDuration)); }
        }

        //==========

        private bool bActualOverrideDuration
        {
            // This is the effective override-duration flag. Both v_bShowOverrideDurationType and
            // v_bShowDurationOveride read it, so this one value controls two inputs.
            get
            {
                if(m_bModifyOverrideDuration)
                {
                    return m_bOverrideDuration;
                }
                else
                {
                    return m_originalData.bOverrideDuration;
                }
            }
        }

        //==========

        // Duration of the override, in seconds
        protected override bool v_bShowDurationOveride
        {
            get { return bActualOverrideDuration; }
        }

        protected override bool v_bHideDurationOverride
        {
            get { return !m_bModifyDurationOverride; }
        }

        private bool m_bShowUnmodifiedOverrideDuration
        {
            // The read-only duration in seconds appears only when it is not locally modified and
            // an override duration is in effect.
            get { return !m_bModifyDurationOverride && v_bShowDurationOveride; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private float fUnmodifiedOverrideDuration
        {
            // This is the source's override duration in seconds, or the inherited local value when
            // there is no source.
            get
            {
                if (m_originalData != null)
                {
                    return m_originalData.fDurationOverride;
                }
                else
                {
                    return m_fDurationOverride;
                }
            }
        }

        protected override Color GetDurationOverrideColor
        {
            get { return GetColor(m_bModifyDurationOverride); }
        }

        //==========

        // Deplay on application
        protected override bool v_bHideApplicationDelay
        {
            get { return !m_bModifyApplicationDelay; }
        }

        protected override Color GetApplicationDelayColor
        {
            get { return GetColor(m_bModifyApplicationDelay); }
        }

        private bool m_bShowUnmodifiedApplicationDelay
        {
            get { return !m_bModifyApplicationDelay; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private float fUnmodifiedApplicationDelay
        {
            // This is the source's application delay, or the local one when there is no source.
            get
            {
                if (m_originalData != null)
                {
                    return m_originalData.fApplicationDelay;
                }
                else
                {
                    return m_fApplicationDelay;
                }
            }
        }

        //==========

        // Effect Group
        protected override bool v_bHideEffectGroup
        {
            get { return !m_bModifyEffectGroup; }
        }

        protected override Color GetEffectGroupColor
        {
            get { return GetColor(m_bModifyEffectGroup); }
        }

        private bool m_bShowUnmodifiedEffectGroup
        {
            get { return !m_bModifyEffectGroup; }
        }

        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private EntityEffectGroup UnmodifiedEffectGroup
        {
            // This is the source's effect group, or the inherited m_effectGroup when there is no
            // source.
            get
            {
                if(m_originalData != null)
                {
                    return m_originalData.EffectGroup;
                }
                else
                {
                    return m_effectGroup;
                }
            }
        }

        //==========

        // Child Effect Groups
        [ArtifactAbilityEffectGroupData.UnmodifiedEffectGroupData]
        private List<EntityEffectGroup> liUnmodifiedChildEffectGroups
        {
            // This is the source's child groups, or the inherited list when there is no source. It
            // is read-only display, since the inherited list cannot be edited here.
            get
            {
                if (m_originalData != null)
                {
                    return m_originalData.liChildEffectGroups;
                }
                return m_liChildEffectGroups;
            }
        }

        /// <summary>
        /// Child groups are locked and hidden unconditionally. An artifact can only append groups
        /// through m_liAddChildEffectGroups, not edit the inherited list.
        /// </summary>
        protected override bool bDisableChildEffectGroupsModification
        {
            get { return true; }
        }

        protected override bool v_bHideChildEffectGroups
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the field's own list object, so callers can add to or read the appended groups
        /// directly.
        /// </summary>
        public List<EntityEffectGroup> liAddChildEffectGroups
        {
            get { return m_liAddChildEffectGroups; }
        }

        private Color AdditionalChildEffectGroupColor
        {
            // The add list is coloured as modified as soon as it holds an entry. For example,
            // Count 0 gives the unmodified colour and Count 2 gives the modified colour.
            get { return GetColor(bHasAdditionalChildEffectGroups); }
        }

        private bool bHasAdditionalChildEffectGroups
        {
            get { return m_liAddChildEffectGroups.Count > 0; }
        }

        //==============================

        public bool bModifyOverrideDurationType { get { return m_bModifyOverrideDurationType; } }
        public bool bModifyDurationTypeOverride { get { return m_bModifyDurationTypeOverride; } }
        public bool bModifyActivationTiming { get { return m_bModifyActivationTiming; } }
        public bool bModifyOverrideDuration { get { return m_bModifyOverrideDuration; } }
        public bool bModifyDurationOverride { get { return m_bModifyDurationOverride; } }
        public bool bModifyApplicationDelay { get { return m_bModifyApplicationDelay; } }
        public bool bModifyEffectGroup { get { return m_bModifyEffectGroup; } }
        /// <summary>
        /// Unlike the other flags, adding child groups has no checkbox. It counts as modified
        /// whenever the add list is non-empty.
        /// </summary>
        public bool bModifyAddChildEffectGroups { get { return liAddChildEffectGroups.Count > 0; } }

        //==============================
        // Custom Attribute Classes
        // =============================
        [IncludeMyAttributes]
        private class EffectGroupCheckboxAttribute : Attribute { }

        /// <summary>
        /// Empty marker attribute for the read-only source-value properties, paired with
        /// EffectGroupCheckboxAttribute above, which marks the modify flags.
        /// </summary>
        [IncludeMyAttributes]
        private class UnmodifiedEffectGroupData : Attribute { }
    }
}
