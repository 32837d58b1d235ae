/*
 * Micro keyword asset with no settings. Each GetKeywordImplementation call creates a new
 * MicroKeywordImplementation for this asset and data.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenuAttribute(fileName = "MicroKeyword", menuName = "Entities/Keywords/Micro")]
    public class MicroKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new MicroKeywordImplementation(this, _implementationData);
        }
    }
}
