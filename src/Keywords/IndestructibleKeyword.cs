/*
 * Asset and implementation for the Indestructible keyword. Apply and remove are both empty, so the
 * keyword changes no entity state here. Its effect can only come from other code checking whether
 * an entity carries it.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "IndestructibleKeyword", menuName = "Entities/Keywords/Indestructible")]
    public class IndestructibleKeyword : KeywordBase
    {
        /// <summary>
        /// Each application gets a new implementation built from that application's data.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new IndestructibleKeywordImplementation(this, _implementationData);
        }
    }

    public class IndestructibleKeywordImplementation : KeywordImplementation<IndestructibleKeyword>
    {
        //==================================================================================================================================//

        public IndestructibleKeywordImplementation(IndestructibleKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) { }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) { }
    }
}
