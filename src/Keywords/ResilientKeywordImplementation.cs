using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// Marks an entity as resilient while the keyword is on it.
    /// </summary>
    [CreateAssetMenu(fileName = "ResilientKeyword", menuName = "Entities/Keywords/Resilient")]
    public class ResilientKeyword : KeywordBase
    {
        /// <summary>
        /// Each application gets its own implementation instance.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            return new ResilientKeywordImplementation(this, _implementationData);
        }
    }
    
    /// <summary>
    /// Applies and removes the Resilient keyword implementation.
    /// </summary>
    public class ResilientKeywordImplementation : KeywordImplementation<ResilientKeyword>
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public ResilientKeywordImplementation(ResilientKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // A plain flag; a second Resilient removal clears it even while another remains.
            _entityTarget.SetResilient(true);
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Clears the flag regardless of other Resilient sources.
            _entityTarget.SetResilient(false);
        }
        #endregion
    }
}
