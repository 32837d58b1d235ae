/*
 * Asset and implementation for the HiddenPurpose keyword. Apply and remove are both empty, so the
 * keyword changes no entity state here. Any effect can only come from other code checking whether
 * an entity carries it.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "HiddenPurposeKeyword", menuName = "Entities/Keywords/HiddenPurpose")]
    public class HiddenPurposeKeyword : KeywordBase
    {
        /// <summary>
        /// Each application gets its own implementation built from that application's data.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new HiddenPurposeKeywordImplementation(this, _implementationData);
        }
    }

    public class HiddenPurposeKeywordImplementation : KeywordImplementation<HiddenPurposeKeyword>
    {
        //==================================================================================================================================//

        public HiddenPurposeKeywordImplementation(HiddenPurposeKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) { }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) { }
    }
}
