/*
 * Asset and implementation for the Defeated keyword. Apply and remove are both empty, so adding or
 * removing the keyword changes no entity state here. Any effect can only come from code that
 * checks whether an entity carries it.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "DefeatedKeyword", menuName = "Entities/Keywords/Defeated")]
    public class DefeatedKeyword : KeywordBase
    {
        /// <summary>
        /// Each application gets its own implementation built from the data passed in.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new DefeatedKeywordImplementation(this, _implementationData);
        }
    }

    public class DefeatedKeywordImplementation : KeywordImplementation<DefeatedKeyword>
    {
        //==================================================================================================================================//

        public DefeatedKeywordImplementation(DefeatedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) { }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) { }
    }
}
