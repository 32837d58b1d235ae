/*
 * Holds Addressables label references in a ScriptableObject asset, set in the Inspector and
 * exposed read-only, so loading code can look up groups of assets by label instead of writing
 * label strings into code.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.Entities
{
    public class AddressableConstants : ScriptableObject
    {
        [SerializeField] private AssetLabelReference m_spellsLabel;
        [SerializeField] private AssetLabelReference m_artifactLabel;
        [SerializeField] private AssetLabelReference m_consumablesLabel;
        [SerializeField] private AssetLabelReference m_statmodsLabel;
        [SerializeField] private AssetLabelReference m_lostSchoolmatesLabels;
        /// <summary>
        /// Unlike the other labels this is an array, and its length and order are set in the asset.
        /// </summary>
        [SerializeField] private AssetLabelReference[] m_arMilestoneLabels;
        

        public AssetLabelReference ConsumablesLabel => m_consumablesLabel;
        public AssetLabelReference SpellLabel => m_spellsLabel;
        public AssetLabelReference ArtifactLabel => m_artifactLabel;
        public AssetLabelReference StatmodsLabel => m_statmodsLabel;
        public AssetLabelReference LostSchoolmatesLabel => m_lostSchoolmatesLabels;
        public AssetLabelReference[] ArMilestoneLabels => m_arMilestoneLabels;
    }
}
