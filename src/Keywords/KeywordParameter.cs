/*
 * Describes one keyword parameter as a tagged value: m_eParameterType says which of five value
 * fields is meaningful. The typed constructors set that field and the tag together. Copying,
 * equality and hashing all switch on the tag and look only at that field, so equal parameters act
 * as one dictionary key in KeywordImplementationBase.
 */
using System;
using ELLEDEX.AbilityEffects;
using ELLEDEX.AI.Behaviors.Movement;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace ELLEDEX.Keywords
{
    [Serializable]
    [MovedFrom(true, null, "Assembly-CSharp")]
    public class KeywordParameter : IEquatable<KeywordParameter>
    {
        public enum ParameterType
        {
            None,
            DamageType,
            EntityDataSheet,
            EntityMaterialData,
            EffectType,
            BehaviourPreset,
        }
        
        /// <summary>
        /// Hidden and set only by the constructors; the parameterless constructor leaves it at its
        /// default, None.
        /// </summary>
        [SerializeField] [HideInInspector] private ParameterType m_eParameterType;
        public ParameterType eParameterType => m_eParameterType;

        /// <summary>
        /// Public fields, of which only the one matching the tag is compared, hashed or copied.
        /// </summary>
        public DamageType m_eDamageTypeValue;
        public EntityDataSheet m_entityDataSheet;
        public EntityMaterialData m_entityMaterialData;
        public AbilityEffectBase.EffectType m_effectType;
        public AIBehaviourPreset m_aiDestinationPriorityPreset;

        public KeywordParameter()
        {
            
        }
        
        public KeywordParameter(DamageType _eDamageType)
        {
            m_eDamageTypeValue = _eDamageType;
            m_eParameterType = ParameterType.DamageType;
        }

        public KeywordParameter(EntityDataSheet _entityDataSheet)
        {
            m_entityDataSheet = _entityDataSheet;
            m_eParameterType = ParameterType.EntityDataSheet;
        }

        public KeywordParameter(EntityMaterialData _entityMaterialData)
        {
            m_entityMaterialData = _entityMaterialData;
            m_eParameterType = ParameterType.EntityMaterialData;
        }

        public KeywordParameter(AbilityEffectBase.EffectType _eEffectType)
        {
            m_effectType = _eEffectType;
            m_eParameterType = ParameterType.EffectType;
        }
        
        public KeywordParameter(AIBehaviourPreset _aiDestinationPriorityPreset)
        {
            m_aiDestinationPriorityPreset = _aiDestinationPriorityPreset;
            m_eParameterType = ParameterType.BehaviourPreset;
        }

        /// <summary>
        /// Builds a new parameter with the same tag and value. The value field is assigned as it
        /// is, so a reference-type value such as a data sheet is shared with the copy. A tag
        /// outside the listed values throws NotImplementedException.
        /// </summary>
        public KeywordParameter GetDeepCopy()
        {
            switch (m_eParameterType)
            {
                case ParameterType.None:
                    return new KeywordParameter();
                case ParameterType.DamageType:
                    return new KeywordParameter(m_eDamageTypeValue);
                case ParameterType.EntityDataSheet:
                    return new KeywordParameter(m_entityDataSheet);
                case ParameterType.EntityMaterialData:
                    return new KeywordParameter(m_entityMaterialData);
                case ParameterType.EffectType:
                    return new KeywordParameter(m_effectType);
                case ParameterType.BehaviourPreset:
                    return new KeywordParameter(m_aiDestinationPriorityPreset);
            }

            throw new NotImplementedException();
        }

        public bool Equals(KeywordParameter _other)
        {
            // A null argument or a different tag is never equal. Example: a DamageType parameter
            // and an EffectType parameter differ even if both underlying values are 0.
            if (_other == null || _other.eParameterType != m_eParameterType)
                return false;
            
            switch (m_eParameterType) {
                case ParameterType.DamageType:
                    return m_eDamageTypeValue == _other.m_eDamageTypeValue;
                case ParameterType.EntityDataSheet:
                    return m_entityDataSheet == _other.m_entityDataSheet;
                case ParameterType.EntityMaterialData:
                    return m_entityMaterialData == _other.m_entityMaterialData;
                case ParameterType.EffectType:
                    return m_effectType == _other.m_effectType;
                case ParameterType.BehaviourPreset:
                    return m_aiDestinationPriorityPreset == _other.m_aiDestinationPriorityPreset;
                // None compares unequal to everything, including itself.
                case ParameterType.None:
                default:
                    return false;
            }
        }

        public override bool Equals(object obj) {
            // Casts the argument so that a KeywordParameter is compared by the typed overload
            // above.
            return Equals((KeywordParameter)obj);
        }
        
        /// <summary>
        /// Hashes only the tagged field, so parameters that are equal under Equals share a hash, as
        /// dictionary keys require.
        /// </summary>
        public override int GetHashCode()
        {
            switch (m_eParameterType) {
                case ParameterType.DamageType:
                    return m_eDamageTypeValue.GetHashCode();
                case ParameterType.EntityDataSheet:
                    // A null data sheet falls back to this object's own hash.
                    return m_entityDataSheet != null ? m_entityDataSheet.GetHashCode() : base.GetHashCode();
                case ParameterType.EntityMaterialData:
                    return m_entityMaterialData.GetHashCode();
                case ParameterType.EffectType:
                    return m_effectType.GetHashCode();
                case ParameterType.BehaviourPreset:
                    return m_aiDestinationPriorityPreset.GetHashCode();
                case ParameterType.None:
                default:
                    // None and unlisted tags use this object's own hash.
                    return base.GetHashCode();
            }
        }
    }
}
