using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// Keyword with no behaviour of its own.
    /// </summary>
    [CreateAssetMenu(fileName = "ReflectiveKeyword", menuName = "Entities/Keywords/Reflective")]
    public class ReflectiveKeyword : KeywordBase
    {
        /// <summary>
        /// Each application gets its own implementation instance.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            return new ReflectiveKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Reflective keyword
    /// </summary>
    public class ReflectiveKeywordImplementation : KeywordImplementation<ReflectiveKeyword>
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public ReflectiveKeywordImplementation(ReflectiveKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) { }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) { }
        #endregion
    }
}
