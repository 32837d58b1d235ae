/*
 * Transform keyword asset that asks for an entity data sheet parameter. Each call returns a new
 * TransformKeywordImplementation, which swaps the entity's data sheet instance to that sheet.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "TransformKeyword", menuName = "Entities/Keywords/Parameters/Transform")]
    public class TransformKeyword : KeywordBase
    {
        public override KeywordParameter.ParameterType eGetKeywordParameterType()
        {
            return KeywordParameter.ParameterType.EntityDataSheet;
        }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new TransformKeywordImplementation(this, _implementationData);
        }
    }
}
