using System;
using WelroRix.Extensions;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Data defining how to apply damage to an entity. Implements instant damage, damage per second, and damage over duration.
    /// </summary>
    [Serializable]
    public class EntityDamageEffectData : EntityEffectDataBase
    {
        /*********************************************************
        *	                  P U B L I C                         *
        ********************************************************/

        /// <summary> Instant damage to apply to the entity. </summary>
        public DamageData InstantDamage => m_instantDamage;

        /// <summary> Damage to apply each second to the entity. </summary>
        public DamageData DamagePerSecond => m_damagePerSecond;

        /// <summary> Damage to apply independent of time. </summary>
        public DamageData DamageOverDuration => m_damageOverDuration;


        #if UNITY_EDITOR
        private Color DamageInstantUsedColor
        {
            get
            {
                return bHasInstantDamage ? Color.green : GUI.color;
            }
        }

        private Color DamagePerSecondsUsedColor
        {
            get
            {
                return bGroupIsContinuousOrPersistent && bTimingContinuous ? Color.green : GUI.color;
            }
        }

        private Color DamageOverDurationUsedColor
        {
            get
            {
                return bGroupIsTemporary && bTimingContinuous ? Color.green : GUI.color;
            }
        }

        private void OnDamageDataValueChanged()
        {
            if (m_instantDamage.m_eHealthType == EntityHealth.HealthType.None)
                m_instantDamage.m_eHealthType = EntityHealth.HealthType.All;

            if (m_damagePerSecond.m_eHealthType == EntityHealth.HealthType.None)
                m_damagePerSecond.m_eHealthType = EntityHealth.HealthType.All;

            if (m_damageOverDuration.m_eHealthType == EntityHealth.HealthType.None)
                m_damageOverDuration.m_eHealthType = EntityHealth.HealthType.All;
        }
        #endif


       

        /// <summary> Used to configure this entity effect in the editor. </summary>
        private EntityEffectDataEnums.EffectTiming m_eEditorTiming;

        /// <summary> Used to configure this entity effect in the editor. </summary>
        private EntityEffectDataEnums.DurationType m_eGroupDuration;

        private bool bGroupIsTemporary
        {
            get
            {
                return m_eGroupDuration == EntityEffectDataEnums.DurationType.Temporary;
            }
        }
        
        private bool bGroupIsContinuous
        {
            get
            {
                return m_eGroupDuration == EntityEffectDataEnums.DurationType.Continuous;
            }
        }

        private bool bGroupIsContinuousOrPersistent
        {
            get
            {
                return bGroupIsContinuous || m_eGroupDuration == EntityEffectDataEnums.DurationType.Persistent;
            }
        }

        private bool bHasInstantDamage
        {
            get
            {
                return m_eEditorTiming.HasFlag(EntityEffectDataEnums.EffectTiming.OnStart) || m_eEditorTiming.HasFlag(EntityEffectDataEnums.EffectTiming.OnCancel) || m_eEditorTiming.HasFlag(EntityEffectDataEnums.EffectTiming.OnFinish);
            }
        }

        private bool bTimingContinuous
        {
            get
            {
                return m_eEditorTiming.HasFlag(EntityEffectDataEnums.EffectTiming.Continuous);
            }
        }
        
        public bool bAppliesDamageType(DamageType _eDamageType)
        {
            if (m_instantDamage.m_fDamage > 0 && m_instantDamage.m_eDamageType == _eDamageType)
                return true;
            
            if(m_damageOverDuration.m_fDamage > 0 && m_damageOverDuration.m_eDamageType == _eDamageType)
                return true;
            
            if(m_damagePerSecond.m_fDamage > 0 && m_damagePerSecond.m_eDamageType == _eDamageType)
                return true;

            return false;
        }

        public bool bAppliesAnyDamage()
        {
            if(m_instantDamage.m_fDamage > 0)
                return true;
            
            if(m_damageOverDuration.m_fDamage > 0)
                return true;
            
            if(m_damagePerSecond.m_fDamage > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Create an instance of this data type that handles actually applying the effect.
        /// </summary>
        /// <param name="_effectImplementationData">Required data object for applying the effect data.</param>
        /// <returns>The instance of this data type.</returns>
        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new EntityDamageEffectImplementation(this, _effectImplementationData);
        }
        
        
        
        /*********************************************************
       *	            P R I V A T E | P R O T E C T E D         *
       ********************************************************/
       
        [SerializeField] private DamageData m_instantDamage = new DamageData(EntityHealth.HealthType.All);
        [SerializeField, Tooltip("Damage Per Second is only used when the group's timing is continuous or persistent.")] 
        private DamageData m_damagePerSecond = new DamageData(EntityHealth.HealthType.All);
        [SerializeField, Tooltip("Damage Over Duration is only used when the group's timing is temporary.")] 
        private DamageData m_damageOverDuration = new DamageData(EntityHealth.HealthType.All);
    }
}
