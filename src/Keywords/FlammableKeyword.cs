/*
 * Asset and implementation for the Flammable keyword. Apply and remove are both empty, so adding
 * or removing it changes no entity state here. Any effect it has can only come from code that
 * checks whether an entity carries the keyword.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "FlammableKeyword", menuName = "Entities/Keywords/Flammable")]
    public class FlammableKeyword : KeywordBase
    {
        /// <summary>
        /// A new implementation object is made for each application and is given that application's
        /// implementation data.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new FlammableKeywordImplementation(this, _implementationData);
        }
    }

    public class FlammableKeywordImplementation : KeywordImplementation<FlammableKeyword>
    {
        //==================================================================================================================================//

        public FlammableKeywordImplementation(FlammableKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) { }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) { }
    }
}
