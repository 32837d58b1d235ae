using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    public class TransmuteKeywordImplementation : KeywordImplementation<TransmuteKeyword>
    {
        public TransmuteKeywordImplementation(TransmuteKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            _entityTarget.TransmuteEntityMaterial(_parameter.m_entityMaterialData);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // If the entity gets removed from an effect that's being reapplied by a very next effect 
            // via unique keyword group, the Transmutation is kept alive, as the Transmute effect will be
            // applied by that one to the entitied that are affected by that one but not by the previous one.

            // Was removed by Transmute.
            if (_keywordRemovalData != null
                && _keywordRemovalData.m_eRemovalReason == KeywordRemovalData.RemovalReason.ParentKeywordEffectRemoved
                && _keywordRemovalData.m_parentEffectGroupRemovalData.m_eRemovalReason == EntityEffectRemovalData.RemovalReason.UniqueKeyword
                && _keywordRemovalData.m_parentEffectGroupRemovalData.m_removedByUniqueKeyword == Keyword)
            {
                Debug.Log("Transmute removed by other Transmute effect! Not reverting!");
            }
            else
            {
                _entityTarget.RevertEntityMaterialTransmutation();
            }
        }
    }
}
