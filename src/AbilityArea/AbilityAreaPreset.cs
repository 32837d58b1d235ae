/*
 * Wraps one AbilityAreaData in a ScriptableObject asset, created from the Abilities/AreaPreset
 * menu.
 */
using UnityEngine;

namespace ELLEDEX.AbilityArea {
    [CreateAssetMenu(fileName = "AbilityAreaPreset_", menuName = "Abilities/AreaPreset")]
    public class AbilityAreaPreset : ScriptableObject {
        [SerializeField] private AbilityAreaData m_areaData;
        public AbilityAreaData AreaData => m_areaData;
        /// <summary>
        /// Lets a preset be passed wherever AbilityAreaData is expected; a null preset throws on
        /// the dereference.
        /// </summary>
        public static implicit operator AbilityAreaData(AbilityAreaPreset _preset) => _preset.AreaData;
    }
}
