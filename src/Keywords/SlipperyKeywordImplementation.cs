using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Slippery keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "SlipperyKeyword", menuName = "Entities/Keywords/Slippery")]
    public class SlipperyKeyword : KeywordBase
    {
        /// <summary>
        /// Makes movement use air friction while applied.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Each application gets its own implementation instance.
            return new SlipperyKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Applies and removes the Slippery keyword implementation.
    /// </summary>
    public class SlipperyKeywordImplementation : KeywordImplementation<SlipperyKeyword>
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public SlipperyKeywordImplementation(SlipperyKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // Air friction on the ground gives the sliding effect.
            _entityTarget.SetMovementFriction(EntityCharacterController.FrictionMode.AirFriction);
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Airborne also relies on air friction, so ground friction is restored only without
            // it.
            if (!_entityTarget.bHasKeyword<AirborneKeyword>())
                _entityTarget.SetMovementFriction(EntityCharacterController.FrictionMode.GroundFriction);
        }
        #endregion
    }
}
