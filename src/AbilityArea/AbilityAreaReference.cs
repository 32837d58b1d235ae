/*
 * Serializable holder that lets an ability area come either from a shared preset asset or from
 * inline data, with the preset taking priority.
 */
using WelroRix.Unity.OdinInspector;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace ELLEDEX.AbilityArea
{
    [System.Serializable]
    [MovedFrom(true, null, "Assembly-CSharp")]
    public class AbilityAreaReference
    {
        [SerializeField] [VCSInlineEditor] private AbilityAreaPreset m_areaPreset;
        [SerializeReference] private AbilityAreaData m_areaData;

        public AbilityAreaData AreaData => m_areaPreset ?? m_areaData;

        /// <summary>
        /// Dereferences _reference, so converting a null reference throws.
        /// </summary>
        public static implicit operator AbilityAreaData(AbilityAreaReference _reference) => _reference.AreaData;
    }
}
