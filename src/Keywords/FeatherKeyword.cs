/*
 * Forces an entity's weight to VeryLight while the keyword is active and puts back its earlier
 * weight on removal. Apply caches the weight from the entity's data sheet instance before
 * overriding it. Remove restores that cached weight and then raises it one step if WeightedKeyword
 * is present, so Weighted's effect is kept on top of the restored base.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "FeatherKeyword", menuName = "Entities/Keywords/Feather")]
    public class FeatherKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new FeatherKeywordImplementation(this, _implementationData);
        }
    }

    public class FeatherKeywordImplementation : KeywordImplementation<FeatherKeyword>
    {
        /// <summary>
        /// The weight read during apply. It holds its default value until apply has run.
        /// </summary>
        private EntityWeight.Weight m_eCachedEntityWeight;

        //==================================================================================================================================//

        public FeatherKeywordImplementation(FeatherKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {

        }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Read before SetWeight is called, so the cached value is the weight from before this
            // keyword.
            m_eCachedEntityWeight = _entityTarget.DataSheetInstance.Weight.eWeight;
            _entityTarget.SetWeight(EntityWeight.Weight.VeryLight);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SetWeight(m_eCachedEntityWeight);

            // Weighted is applied again on top of the restored base weight, because the VeryLight
            // override and the restore above both set the weight outright.
            if (_entityTarget.bHasKeyword<WeightedKeyword>())
            {
                _entityTarget.IncreaseWeight();
            }
        }
    }
}
