/*
 * Manaflow keyword asset with no settings. Each GetKeywordImplementation call returns a new
 * ManaflowKeywordImplementation for this asset and data.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "ManaflowKeyword", menuName = "Entities/Keywords/Manaflow")]
    public class ManaflowKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new ManaflowKeywordImplementation(this, _implementationData);
        }
    }
}
