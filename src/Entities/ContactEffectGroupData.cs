/*
 * Holds the settings for an effect group triggered by contact: the group data, a cooldown and a
 * disposition preset, each serialized and exposed through a read-only property.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [System.Serializable]
    public class ContactEffectGroupData
    {
        [SerializeField] EffectGroupData m_effectGroupData = new EffectGroupData();
        public EffectGroupData EffectGroupData => m_effectGroupData;
    
        /// <summary>
        /// Defaults to 0.5 for new instances; the class has no setter, so only serialized data
        /// changes it.
        /// </summary>
        [SerializeField] float m_fContactEffectCooldown = 0.5f;
        public float fContactEffectCooldown => m_fContactEffectCooldown;

        [SerializeField] private EntityDataEnums.DispositionPreset m_eContactDispositionPreset;
        public EntityDataEnums.DispositionPreset eContactDispositionPreset => m_eContactDispositionPreset;
    }
}
