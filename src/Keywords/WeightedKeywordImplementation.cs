using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// Makes the entity heavier unless Feather is on it.
    /// </summary>
    [CreateAssetMenu(fileName = "WeightedKeyword", menuName = "Entities/Keywords/Weighted")]
    public class WeightedKeyword : KeywordBase
    {
        /// <summary>
        /// Each instance remembers whether it added weight.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Each application gets its own implementation instance.
            return new WeightedKeywordImplementation(this, _implementationData);
        }
    }
    
    /// <summary>
    /// Applies and removes the Weighted keyword implementation.
    /// </summary>	
    public class WeightedKeywordImplementation : KeywordImplementation<WeightedKeyword>
    {
        //Member Fields
        #region
        private bool m_bIncreasedWeight = false;
        #endregion
        
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public WeightedKeywordImplementation(WeightedKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            //Feathered Keyword will override	
            if (!_entityTarget.bHasKeyword<FeatherKeyword>())
                m_bIncreasedWeight = _entityTarget.IncreaseWeight();
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            //Only decrease weight if Feather is not applied.	
            if (!_entityTarget.bHasKeyword<FeatherKeyword>() && m_bIncreasedWeight)
                _entityTarget.DecreaseWeight();
        }
        #endregion
    }
}
