/*
 * Lightweight keyword asset with no settings of its own. Each GetKeywordImplementation call
 * returns a new LightweightKeywordImplementation for the given data.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "LightweightKeyword", menuName = "Entities/Keywords/Lightweight")]
    public class LightweightKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new LightweightKeywordImplementation(this, _implementationData);
        }
    }
}
