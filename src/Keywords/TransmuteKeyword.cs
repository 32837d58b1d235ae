/*
 * Transmute keyword asset that asks for an entity material data parameter. Each call returns a new
 * TransmuteKeywordImplementation, which transmutes the entity's material using that data.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "TransmuteKeyword", menuName = "Entities/Keywords/Parameters/Transmute")]
    public class TransmuteKeyword : KeywordBase
    {
        public override KeywordParameter.ParameterType eGetKeywordParameterType()
        {
            return KeywordParameter.ParameterType.EntityMaterialData;
        }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new TransmuteKeywordImplementation(this, _implementationData);
        }
    }
}
