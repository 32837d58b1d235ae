using ELLEDEX.Entities.Effects.EffectGroup;
using System;
using UnityEngine;

namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Base class for any entity effect container, i.e. Buff, Debuff and CombatUpkeep. Wraps an EntityEffectGroup object that defines the properties
    /// of how this effect container applies the EntityEffects it defines it its child effects.
    /// </summary>
    [Serializable]
    public class AbilityEffectGroupData : EffectGroupData
    {
        /*********************************************************
       *	                  P U B L I C                         *
       ********************************************************/
       
        [Flags]
        public enum ActivationTiming
        {
            None                = 0,
            /// <summary>
            /// These are flags, so one group can activate at several timings. Each value is a
            /// separate bit, so new entries must use the next free power of two.
            /// </summary>
            Continuous          = 1 << 0,
            OnEnter             = 1 << 1,
            OnFinish            = 1 << 2,
            OnCancel            = 1 << 3,
            OnInterrupt         = 1 << 4,
            OnExit              = 1 << 5,
            OnStart             = 1 << 6
        }
        
        
        private bool bShowActivationTiming
        {
            get
            {
                return !v_bHideActivationTiming;
            }
        }
        
        /// <summary>
        /// Derived types override this to hide the activation timing field in the inspector.
        /// </summary>
        protected virtual bool v_bHideActivationTiming => false;
        
        protected virtual Color GetActivationTimingColorDurationOverride => GUI.color;

        public ActivationTiming eActivationTiming => m_eActivationTiming;


        public AbilityEffectGroupData() { }
        /// <summary>
        /// Create a copy of the specified data object's effect group profile, including its child effect groups.
        /// </summary>
        /// <param name="_copy">The object to copy.</param>
        public AbilityEffectGroupData(AbilityEffectGroupData _copy)
        {
            // Copies the override flags together with their values, so the copy resolves duration
            // the same way as the source.
            m_bOverrideDurationType = _copy.bOverrideDurationType;
            m_eDurationTypeOverride= _copy.eDurationTypeOverride;

            m_eActivationTiming = _copy.eActivationTiming;

            m_bOverrideDuration = _copy.bOverrideDuration;
            m_fDurationOverride = _copy.fDurationOverride;

            m_fApplicationDelay = _copy.fApplicationDelay;
            
            // This copies the effect group reference, so the copy and the source share the same
            // object.
            m_effectGroup = _copy.m_effectGroup;
            
            // Child groups are added onto the list this instance already holds, so a copy keeps
            // any children that were already present.
            foreach (var childEffectGroup in _copy.liChildEffectGroups)
            {
                m_liChildEffectGroups.Add(childEffectGroup);
            }
        }

        public void SetActivationTiming(ActivationTiming _eNewActivationTiming)
        {
            m_eActivationTiming = _eNewActivationTiming;
        }


        /// <summary>
        /// Continuous is the default, so a new group activates every tick unless it is set
        /// otherwise.
        /// </summary>
        [SerializeField] protected ActivationTiming m_eActivationTiming = ActivationTiming.Continuous;
    }
}
