/*
 * Mimic keyword asset that asks for an entity data sheet parameter and builds a new
 * MimicKeywordImplementation per call. That sheet supplies the visual the entity copies.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "MimicKeyword", menuName = "Entities/Keywords/Parameters/Mimic")]
    public class MimicKeyword : KeywordBase
    {
        public override KeywordParameter.ParameterType eGetKeywordParameterType()
        {
            return KeywordParameter.ParameterType.EntityDataSheet;
        }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new MimicKeywordImplementation(this, _implementationData);
        }
    }
}
