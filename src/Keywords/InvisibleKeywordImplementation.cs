/*
 * Gives a keyworded entity the asset's override material and acts as a targetable condition on it,
 * reporting it untargetable while it has InvisibleKeyword. The condition is registered one step
 * late. Apply subscribes to the keyword handler's change event, and the first change after that
 * unsubscribes and adds the condition.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    public class InvisibleKeywordImplementation : KeywordImplementation<InvisibleKeyword>, IEntityTargetableCondition
    {
        private Entity m_entityTarget = null;

        public event Action IOnTargetableConditionStateChanged;

        public InvisibleKeywordImplementation(InvisibleKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        public bool bITargetableConditionFulfilled(Entity _entitySender, Entity _entityQuery)
        {
            // Only the query entity is checked, not the sender, so the answer depends solely on
            // whether _entityQuery carries the keyword.
            return !_entityQuery.bHasKeyword<InvisibleKeyword>();
        }

        // In Base, _entityTarget is the one with the keyword on it.
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // The entity is stored because the change callback receives only the keyword, not the
            // entity.
            m_entityTarget = _entityTarget;
            m_entityTarget.SubComponent<EntityVisualComponent>().SetOverrideMaterial(Keyword.OverrideMaterial);

            _entityTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged += OnAfterApply;
        }

        private void OnAfterApply(KeywordImplementationBase _keywordChanged, bool _bApplied)
        {
            m_entityTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged -= OnAfterApply;

            m_entityTarget.SubComponent<EntityTargetable>().AddTargetableCondition(this, true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            m_entityTarget.SubComponent<EntityVisualComponent>().ClearOverrideMaterial();
            _entityTarget.SubComponent<EntityTargetable>().RemoveTargetableCondition(this);
        }
    }
}
