using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// Swaps the entity's data-sheet instance and keeps its visual out of pool culling until
    /// removal.
    /// </summary>
    public class TransformKeywordImplementation : KeywordImplementation<TransformKeyword>
    {
        private EntityController m_entityControllerCache = null;

        public TransformKeywordImplementation(TransformKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        protected override bool bAddParameterToDictionary(KeywordParameter _parameter)
        {
            // Inject target when parameter value is null.
            if (_parameter.eParameterType == KeywordParameter.ParameterType.EntityDataSheet && _parameter.m_entityDataSheet == null)
            {
                // Same fallback as Mimic: the caster's snap target, or null, in which case apply
                // does nothing.
                _parameter.m_entityDataSheet = m_implementationData.m_entityTarget.EntityCursor?.CurrentSnapTargetEntity?.DataSheet;
            }

            return base.bAddParameterToDictionary(_parameter);
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            if (_parameter.m_entityDataSheet != null)
            {
                _entityTarget.SetEntityDataSheetInstance(_parameter.m_entityDataSheet, false);
                // Must be paired with the unblock on removal, which always runs.
                _entityTarget.SubComponent<EntityVisualComponent>().BlockVisualPoolCulling();

                m_entityControllerCache = _entityTarget.EntityController;
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SubComponent<EntityVisualComponent>().UnblockVisualPoolCulling();

            // If the entity gets removed from an effect that's being reapplied by a very next effect 
            // via unique keyword group, the Transform is kept alive, as the Transmute effect will be
            // applied by that one to the entitied that are affected by that one but not by the previous one.

            // Was removed by Transform
            if (_keywordRemovalData != null
                && _keywordRemovalData.m_eRemovalReason == KeywordRemovalData.RemovalReason.ParentKeywordEffectRemoved
                && _keywordRemovalData.m_parentEffectGroupRemovalData.m_eRemovalReason == EntityEffectRemovalData.RemovalReason.UniqueKeyword
                && _keywordRemovalData.m_parentEffectGroupRemovalData.m_removedByUniqueKeyword == Keyword)
            {
                Debug.Log("Transform Keyword removed by other Transform Effect! Not reverting!");
            }
            else
            {
                _entityTarget.RevertEntityToOriginal();
            }

            m_entityControllerCache = null;
        }
    }
}
