/*
 * Holds damage tuning as an Odin SerializedScriptableObject, which lets the inspector edit the
 * damage-type-to-icon Dictionary that Unity's built-in serializer would skip. Multipliers, a
 * resilient threshold, damage-number scaling bounds and a health sprite are read through
 * properties. GetDamageTypeIcon is the only lookup.
 */
using System.Collections.Generic;
using ELLEDEX.Entities.SubComponents;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "DamageConstants", menuName = "GameConstants/Damage")]
    public class DamageConstants : SerializedScriptableObject
    {
        [UnityEngine.SerializeField] private float m_fResilientDamageThreshhold;
        [UnityEngine.SerializeField] private float m_fEmpoweredDamageMultiplier = 2f;
        [UnityEngine.SerializeField] private float m_fVulnerableDamageMultiplier = 2f;

        /// <summary>
        /// The scale of 1.5 and the thresholds of 10 and 100 are only stored here; how a damage
        /// amount maps to a displayed scale is left to callers.
        /// </summary>
        [UnityEngine.SerializeField] private float m_fMaxDamageNumberScale = 1.5f;
        [UnityEngine.SerializeField, UnityEngine.Tooltip("Maximum scale used to scale damage numbers.")]
        private float m_fMinDamageNumberThreshhold = 10f;
        [UnityEngine.SerializeField, UnityEngine.Tooltip("Maximum scale used to scale damage numbers.")]
        private float m_fMaxDamageNumberThreshhold = 100f;

        [UnityEngine.SerializeField] private UnityEngine.Sprite m_healthSprite;

        /// <summary>
        /// Initialized inline so that lookups on a new asset work before any entry has been added.
        /// </summary>
        [UnityEngine.SerializeField] private Dictionary<Damage.DamageType, UnityEngine.Sprite> m_dictDamageTypeIcons = new Dictionary<Damage.DamageType, UnityEngine.Sprite>();

        public float fResilientDamageThreshhold { get { return m_fResilientDamageThreshhold; } }
        public float fEmpoweredDamageMultiplier { get { return m_fEmpoweredDamageMultiplier; } }
        public float fVulnerableDamageMultiplier { get { return m_fVulnerableDamageMultiplier; } }

        public float fMaxDamageNumberScale { get { return m_fMaxDamageNumberScale; } }
        public float fMinDamageNumberThreshhold { get { return m_fMinDamageNumberThreshhold; } }
        public float fMaxDamageNumberThreshhold { get { return m_fMaxDamageNumberThreshhold; } }

        public UnityEngine.Sprite HealthSprite { get { return m_healthSprite; } }

        //---------------------------------------------------------------------
        #region Public Functions
        
        public Sprite GetDamageTypeIcon(Damage.DamageType _eDamageType)
        {
            // TryGetValue leaves icon null when the type has no entry, so an unmapped damage type
            // yields a null sprite instead of an exception. Callers must handle that null.
            m_dictDamageTypeIcons.TryGetValue(_eDamageType, out Sprite icon);
            return icon;
        }
        #endregion
    }   
}
