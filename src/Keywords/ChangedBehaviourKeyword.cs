/*
 * Keyword asset made from the Create menu whose parameter is a behaviour preset. Each
 * GetKeywordImplementation call returns a new ChangedBehaviourKeywordImplementation bound to this
 * asset.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "ChangedBehaviourKeyword", menuName = "Entities/Keywords/Parameters/ChangedBehaviour")]
    public class ChangedBehaviourKeyword : KeywordBase
    {
        public override KeywordParameter.ParameterType eGetKeywordParameterType()
        {
            // The implementation reads m_aiDestinationPriorityPreset from a parameter of this
            // type.
            return KeywordParameter.ParameterType.BehaviourPreset;
        }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new ChangedBehaviourKeywordImplementation(this, _implementationData);
        }
    }
}
