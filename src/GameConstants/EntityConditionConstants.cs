/*
 * Holds the block messages shown when an entity keyword or condition stops an effect, as an Odin
 * SerializedScriptableObject so that Odin serializes the message objects alongside Unity's own
 * fields. Five plain strings cover the Barrier, Immune, Impervious, Immobilized and Static
 * keywords. Twelve message objects cover conditions, grouped by comparer kind: Is messages for
 * affiliation, material, subtype, supertype and data sheet, Numeric messages for hitpoints, size,
 * weight and range, and Has messages for keywords, affected-by and artifacts. Expression-bodied
 * properties return each field as stored.
 */
using ELLEDEX.Entities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = nameof(EntityConditionConstants), menuName = "GameConstants/Entity Conditions")]
    public class EntityConditionConstants : SerializedScriptableObject
    {
        /// <summary>
        /// Keyword messages are plain strings set in the inspector; nothing here formats or checks
        /// them.
        /// </summary>
        [SerializeField]
        private string m_barrierKeywordBlockMessage;
        [SerializeField]
        private string m_immuneKeywordBlockMessage;
        [SerializeField]
        private string m_imperviousKeywordBlockMessage;
        [SerializeField]
        private string m_immobilizedKeywordBlockMessage;
        [SerializeField]
        private string m_staticKeywordBlockMessage;
        /// <summary>
        /// Each condition field is initialized with a new message object, so a freshly created
        /// asset starts with an instance for every condition rather than an empty slot.
        /// </summary>
        [SerializeField]
        private IsComparerEffectBlockMessage m_affiliationConditionBlockMessage = new IsComparerEffectBlockMessage();
        [SerializeField]
        private NumericComparerEffectBlockMessage m_hitpointConditionBlockMessage = new NumericComparerEffectBlockMessage();
        [SerializeField]
        private IsComparerEffectBlockMessage m_materialConditionBlockMessage = new IsComparerEffectBlockMessage();
        [SerializeField]
        private NumericComparerEffectBlockMessage m_sizeConditionBlockMessage = new NumericComparerEffectBlockMessage();
        /// <summary>
        /// Serialized data is keyed by these exact field names, including the capitalized ones such
        /// as m_SubType and m_DataSheet, so renaming them without FormerlySerializedAs would leave
        /// saved values unread.
        /// </summary>
        [SerializeField]
        private IsComparerEffectBlockMessage m_SubTypeConditionBlockMessage = new IsComparerEffectBlockMessage();
        [SerializeField]
        private IsComparerEffectBlockMessage m_SuperTypeConditionBlockMessage = new IsComparerEffectBlockMessage();
        [SerializeField]
        private NumericComparerEffectBlockMessage m_weightConditionBlockMessage = new NumericComparerEffectBlockMessage();
        [SerializeField]
        private IsComparerEffectBlockMessage m_DataSheetConditionBlockMessage = new IsComparerEffectBlockMessage();
        [SerializeField]
        private HasComparerEffectBlockMessage m_keywordConditionBlockMessage = new HasComparerEffectBlockMessage();
        [SerializeField]
        private NumericComparerEffectBlockMessage m_rangeToConditionBlockMessage = new NumericComparerEffectBlockMessage();
        [SerializeField]
        private HasComparerEffectBlockMessage m_AffectedByConditionBlockMessage = new HasComparerEffectBlockMessage();
        [SerializeField]
        private HasComparerEffectBlockMessage m_artifactConditionBlockMessage = new HasComparerEffectBlockMessage();

        /// <summary>
        /// Properties pass the stored objects out directly, with no copying or null checks.
        /// </summary>
        public string BarrierKeywordBlockMessage => m_barrierKeywordBlockMessage;
        public string ImmuneKeywordBlockMessage => m_immuneKeywordBlockMessage;
        public string ImperviousKeywordBlockMessage => m_imperviousKeywordBlockMessage;
        public string ImmobilizedKeywordBlockMessage => m_immobilizedKeywordBlockMessage;
        public string StaticKeywordBlockMessage => m_staticKeywordBlockMessage;
        public IsComparerEffectBlockMessage AffiliationConditionBlockMessage => m_affiliationConditionBlockMessage;
        public NumericComparerEffectBlockMessage HitpointConditionBlockMessage => m_hitpointConditionBlockMessage;
        public IsComparerEffectBlockMessage MaterialConditionBlockMessage => m_materialConditionBlockMessage;
        public NumericComparerEffectBlockMessage SizeConditionBlockMessage => m_sizeConditionBlockMessage;
        public IsComparerEffectBlockMessage SubTypeConditionBlockMessage => m_SubTypeConditionBlockMessage;
        public IsComparerEffectBlockMessage SuperTypeConditionBlockMessage => m_SuperTypeConditionBlockMessage;
        public NumericComparerEffectBlockMessage WeightConditionBlockMessage => m_weightConditionBlockMessage;
        public IsComparerEffectBlockMessage DataSheetConditionBlockMessage => m_DataSheetConditionBlockMessage;
        public HasComparerEffectBlockMessage KeywordConditionBlockMessage => m_keywordConditionBlockMessage;
        public NumericComparerEffectBlockMessage RangeToConditionBlockMessage => m_rangeToConditionBlockMessage;
        public HasComparerEffectBlockMessage AffectedByConditionBlockMessage => m_AffectedByConditionBlockMessage;
        public HasComparerEffectBlockMessage ArtifactConditionBlockMessage => m_artifactConditionBlockMessage;
    }
}
