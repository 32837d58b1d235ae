/*
 * Stores how an effect group is applied: an optional duration type override, an optional duration
 * override, a delay, the main group and a list of child groups. Each serialized field has a public
 * getter and a setter that writes it unchecked. Alongside them sit private show flags, protected
 * virtual hide hooks and colour getters. Subclasses override the hooks to hide a member or change
 * its colour; by default nothing is hidden and every colour is the current GUI.color. The duration
 * type override decides whether a duration override is allowed or expected.
 */
using System;
using System.Collections.Generic;
using WelroRix.Unity.Extensions;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ELLEDEX.Entities
{
    [System.Serializable]
    public class EffectGroupData
    {
        #region variables

        [SerializeField] protected bool m_bOverrideDurationType = false;
        public bool bOverrideDurationType => m_bOverrideDurationType;
        
        protected virtual bool v_bShowOverrideDurationType => true;
        
        protected virtual bool v_bHideOverrideDurationType => false;
        
        bool bShowOverrideDurationType
        {
            get
            {
                return !v_bHideOverrideDurationType;
            }
        }
        
        protected virtual Color GetOverrideDurationTypeColor => GUI.color;

        [SerializeField] protected EntityEffectDataEnums.DurationType m_eDurationTypeOverride;

        public EntityEffectDataEnums.DurationType eDurationTypeOverride 
        {
            get => m_eDurationTypeOverride;
        }
        
        protected virtual bool v_bShowDurationTypeOverride => m_bOverrideDurationType;
        protected virtual bool v_bHideDurationTypeOverride => false;

        /// <summary>
        /// Shown only while a subclass does not hide it and, by default, only while
        /// m_bOverrideDurationType is set.
        /// </summary>
        bool bShowDurationTypeOverride => !v_bHideDurationTypeOverride && v_bShowDurationTypeOverride;
        
        protected virtual Color GetDurationTypeOverrideColor => GUI.color;

        /// <summary>
        /// Keeps m_bOverrideDuration in step with the type override. A non-Temporary type override
        /// clears it, and an active Temporary type override sets it. Example: override on with
        /// Temporary gives true, override on with another type gives false, and override off leaves
        /// it unchanged.
        /// </summary>
        void OnDurationTypeOverridden()
        {
            if (bNonTemporaryEffectGroup)
            {
                m_bOverrideDuration = false;
                
                return;
            }
            
            if (bRequiresDurationOverride)
            {
                m_bOverrideDuration = true;
            }
        }
        
        /// <summary>
        /// True when the duration type is overridden to anything other than Temporary; in that case
        /// bShowOverrideDuration hides the duration toggle and OnDurationTypeOverridden clears it.
        /// </summary>
        protected bool bNonTemporaryEffectGroup => m_bOverrideDurationType && m_eDurationTypeOverride != EntityEffectDataEnums.DurationType.Temporary;

        /// <summary>
        /// Flags a Temporary type override whose duration override is still 0, a value
        /// bCorrectDurationOverride rejects because it needs more than 0.
        /// </summary>
        protected virtual bool bShowDurationTypeOverrideInfobox => bRequiresDurationOverride && m_eDurationTypeOverride == EntityEffectDataEnums.DurationType.Temporary && m_fDurationOverride == 0;

        /// <summary>
        /// Mirrors m_bOverrideDurationType, because overriding the type to Temporary calls for a
        /// duration override.
        /// </summary>
        protected bool bRequiresDurationOverride => m_bOverrideDurationType;

        [SerializeField] protected bool m_bOverrideDuration = false;

        bool bShowOverrideDuration => !v_bHideOverrideDuration && !bNonTemporaryEffectGroup;
        protected virtual bool v_bHideOverrideDuration => false;
        protected virtual Color GetOverrideDurationColor => GUI.color;
        
        /// <summary>
        /// Min(0f) limits only inspector edits; SetDurationOverride stores a negative value as
        /// given.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        protected float m_fDurationOverride = 0;

        bool bShowDurationOverride => v_bShowDurationOveride && !v_bHideDurationOverride;
        protected virtual bool v_bShowDurationOveride => m_bOverrideDuration;
        protected virtual bool v_bHideDurationOverride => false;
        protected virtual Color GetDurationOverrideColor => GUI.color;
        bool bCorrectDurationOverride => m_fDurationOverride > 0;
        
        [Tooltip("The time an Entity needs to be within the Ability Area for this Effect Group to be applied.")]
        [SerializeField]
        [Min(0f)]
        protected float m_fApplicationDelay = 0;
        bool bShowApplicationDelay => !v_bHideApplicationDelay;
        protected virtual bool v_bHideApplicationDelay => false;
        protected virtual Color GetApplicationDelayColor => GUI.color;
        
        [SerializeField] protected EntityEffectGroup m_effectGroup;
        bool bShowEffectGroup => !v_bHideEffectGroup;
        protected virtual bool v_bHideEffectGroup => false;
        protected virtual Color GetEffectGroupColor => GUI.color;
        
        /// <summary>
        /// Starts empty rather than null, so AddChildEffectGroup can append at once; it does not
        /// check for duplicates.
        /// </summary>
        [SerializeField] protected List<EntityEffectGroup> m_liChildEffectGroups = new List<EntityEffectGroup>();
        
        bool bShowChildEffectGroups => !v_bHideChildEffectGroups;
        protected virtual bool v_bHideChildEffectGroups => false;
        protected virtual bool bDisableChildEffectGroupsModification => false;
        
        #endregion
        
        #region accessors
        
        public bool bOverrideDuration => m_bOverrideDuration;

        public float fDurationOverride => m_fDurationOverride;

        public float fApplicationDelay => m_fApplicationDelay;

        public EntityEffectGroup EffectGroup => m_effectGroup;

        /// <summary>
        /// Returns the live list, so callers that change it change this data.
        /// </summary>
        public List<EntityEffectGroup> liChildEffectGroups => m_liChildEffectGroups;
        
        #endregion
        
        #region modifiers

        public void SetOverrideDurationType(bool _bOverrideDurationType)
        {
            m_bOverrideDurationType = _bOverrideDurationType;
        }

        public void SetDurationTypeOverride(EntityEffectDataEnums.DurationType _eDurationTypeOverride)
        {
            m_eDurationTypeOverride = _eDurationTypeOverride;
        }

        public void SetOverrideDuration(bool _bOverrideDuration)
        {
            m_bOverrideDuration = _bOverrideDuration;
        }

        public void SetDurationOverride(float _fDurationOverride)
        {
            m_fDurationOverride = _fDurationOverride;
        }

        public void SetApplicationDelay(float _fApplicationDelay)
        {
            m_fApplicationDelay = _fApplicationDelay;
        }

        public void SetEffectGroup(EntityEffectGroup _effectGroup)
        {
            m_effectGroup = _effectGroup;
        }

        public void AddChildEffectGroup(EntityEffectGroup _childEffectGroup)
        {
            m_liChildEffectGroups.Add(_childEffectGroup);
        }
        
        #endregion
    }
}
