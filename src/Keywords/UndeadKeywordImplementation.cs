using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining an undead keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "UndeadKeyword", menuName = "Entities/Keywords/Undead")]
    public class UndeadKeyword : DamageModifierKeywordBase
    {
        /// <summary>
        /// Each application gets its own implementation instance.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Undead reuses the damage modifier behaviour with its own asset values.
            return new UndeadKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Applies and removes the undead keyword implementation.
    /// </summary>
    public class UndeadKeywordImplementation : DamageModifierKeywordImplementation
    {
        //Constructors
        #region

        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public UndeadKeywordImplementation(DamageModifierKeywordBase _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
    }
}
