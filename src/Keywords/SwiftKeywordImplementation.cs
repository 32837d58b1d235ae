using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Swift keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "SwiftKeyword", menuName = "Entities/Keywords/Swift")]
    public class SwiftKeyword_SO : KeywordBase
    {
        /// <summary>
        /// Speeds up the entity's character controller while applied.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Each application gets its own implementation instance.
            return new SwiftKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Applies and removes the Swift keyword implementation.
    /// </summary>
    public class SwiftKeywordImplementation : KeywordImplementation<SwiftKeyword_SO>
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public SwiftKeywordImplementation(SwiftKeyword_SO _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { } 
        #endregion

        //Keyword Application and Removal
        #region

        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // Passes this instance so the controller can tell swift sources apart; entities
            // without a controller are skipped.
            if (_entityTarget.bTryGetSubComponent(out EntityCharacterController char_controller))
                char_controller.ModifySwiftState(true, this);
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Must pass the same instance used on application.
            if (_entityTarget.bTryGetSubComponent(out EntityCharacterController char_controller))
                char_controller.ModifySwiftState(false, this);
        }
        #endregion
    }
}
