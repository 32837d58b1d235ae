/*
 * Makes the keyworded entity look like another entity by overriding its visuals with a data
 * sheet's visual data. On removal it restores the visual of whichever sheet the entity currently
 * uses. A null data sheet parameter is filled from the entity cursor's current snap target before
 * the parameter is stored.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    public class MimicKeywordImplementation : KeywordImplementation<MimicKeyword>
    {
        public MimicKeywordImplementation(MimicKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        protected override bool bAddParameterToDictionary(KeywordParameter _parameter)
        {
            // Inject target when parameter value is null.
            if (_parameter.eParameterType == KeywordParameter.ParameterType.EntityDataSheet && _parameter.m_entityDataSheet == null)
            {
                // If there is no cursor or no snap target, the sheet stays null and apply then
                // skips the override.
                _parameter.m_entityDataSheet = m_implementationData.m_entityTarget.EntityCursor?.CurrentSnapTargetEntity?.DataSheet;
            }

            return base.bAddParameterToDictionary(_parameter);
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            if (_parameter.m_entityDataSheet != null)
            {
                _entityTarget.OverrideVisual(_parameter.m_entityDataSheet.VisualDataSO, false);
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // At this point active keywords have already been removed, in order to determine whether transform is still there we have to slightly cheat.
            if (_entityTarget.bHasKeyword<TransformKeyword>())
            {
                // A Transform keyword that is still present means the transformed sheet instance
                // decides the look, so its visual is used instead of the original sheet's.
                _entityTarget.OverrideVisual(_entityTarget.DataSheetInstance.VisualDataSO, true);
            }
            else
            {
                _entityTarget.OverrideVisual(_entityTarget.DataSheet.VisualDataSO, true);
            }
        }
    }
}
