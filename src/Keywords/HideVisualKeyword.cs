/*
 * Hides an entity's rendering while the keyword is active. Apply sets the render visibility block
 * on the target, and remove clears it.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "HideVisualKeyword", menuName = "Entities/Keywords/HideVisual")]
    public class HideVisualKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new HideVisualKeywordImplementation(this, _implementationData);
        }
    }

    public class HideVisualKeywordImplementation : KeywordImplementation<HideVisualKeyword>
    {
        //==================================================================================================================================//

        public HideVisualKeywordImplementation(HideVisualKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Blocks rendering through the entity's visibility flag instead of turning renderers
            // off directly.
            _entityTarget.SetRenderVisibilityBlocked(true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // Clears the block unconditionally. Whether a block set by other code is kept depends
            // on how SetRenderVisibilityBlocked combines callers.
            _entityTarget.SetRenderVisibilityBlocked(false);
        }
    }
}
