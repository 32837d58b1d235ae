/*
 * Immunity keyword asset. Each GetKeywordImplementation call creates a new
 * ImmuneKeywordImplementation tied to this asset and the supplied implementation data.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "ImmuneKeyword", menuName = "Entities/Keywords/Parameters/Immune")]
    public class ImmuneKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new ImmuneKeywordImplementation(this, _implementationData);
        }
    }
}
