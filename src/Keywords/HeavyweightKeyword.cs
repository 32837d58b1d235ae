/*
 * Marks an entity as heavyweight in its collision handler while the keyword is active. Apply turns
 * the heavyweight state on and remove turns it off. Each call passes this implementation instance
 * as the second argument.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "HeavyweightKeyword", menuName = "Entities/Keywords/Heavyweight")]
    public class HeavyweightKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new HeavyweightKeywordImplementation(this, _implementationData);
        }
    }

    public class HeavyweightKeywordImplementation : KeywordImplementation<HeavyweightKeyword>
    {
        //==================================================================================================================================//

        public HeavyweightKeywordImplementation(HeavyweightKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Entities without an EntityCollisionHandler are skipped, and nothing fails.
            if(_entityTarget.bTryGetSubComponent(out EntityCollisionHandler collisionHandler))
            {
                // Passing this instance tells the handler which caller is changing the state.
                // Remove passes the same instance.
                collisionHandler.ModifyHeavyweightState(true, this);
            }
        } 

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityCollisionHandler collisionHandler))
            {
                // Uses the same lookup as apply, so entities that were skipped on apply are
                // skipped here too.
                collisionHandler.ModifyHeavyweightState(false, this);
            }
        }
    }
}
