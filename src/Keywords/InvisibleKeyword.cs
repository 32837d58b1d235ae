/*
 * Invisible keyword asset that holds a serialized override material. Each call produces a new
 * InvisibleKeywordImplementation.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "InvisibleKeyword", menuName = "Entities/Keywords/Invisible")]
    public class InvisibleKeyword : KeywordBase
    {
        [SerializeField]
        private Material m_overrideMaterial = null;
        /// <summary>
        /// The implementation reads this to swap the entity's material while the keyword is active.
        /// </summary>
        internal Material OverrideMaterial => m_overrideMaterial;

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new InvisibleKeywordImplementation(this, _implementationData);
        }
    }
}
