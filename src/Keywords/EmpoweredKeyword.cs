/*
 * Keyword asset that keeps the base parameter type. Each GetKeywordImplementation call returns a
 * new EmpoweredKeywordImplementation tied to this asset and the given data.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "EmpoweredKeyword", menuName = "Entities/Keywords/Parameters/Empowered")]
    public class EmpoweredKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new EmpoweredKeywordImplementation(this, _implementationData);
        }
    }
}
