/*
 * Defines a keyword that makes its bearer untargetable. Once applied, its implementation registers
 * itself with the target's EntityTargetable as a condition that fails for any queried entity
 * carrying this keyword. It unregisters on removal. Registration waits for the next change the
 * keyword handler reports.
 */
using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Keywords;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "UntargetableKeyword", menuName = "Entities/Keywords/Untargetable")]
    public class UntargetableKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new UntargetableKeywordImplementation(this, _implementationData);
        }
    }

    public class UntargetableKeywordImplementation : KeywordImplementation<UntargetableKeyword>, IEntityTargetableCondition
    {
        private Entity m_entityTarget;
        public event Action IOnTargetableConditionStateChanged;

        public UntargetableKeywordImplementation(UntargetableKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {}

        /// <summary>
        /// Looks only at the queried entity and ignores the sender.
        /// </summary>
        public bool bITargetableConditionFulfilled(Entity _entitySender, Entity _entityQuery)
        {
            return !_entityQuery.bHasKeyword<UntargetableKeyword>();
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            m_entityTarget = _entityTarget;
            // The condition is not added here but in OnAfterApply, on the first
            // OnActiveKeywordsChanged event after this call, whichever keyword that event
            // concerns.
            _entityTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged += OnAfterApply;
        }
        
        private void OnAfterApply(KeywordImplementationBase _keywordChanged, bool _bApplied)
        {
            // Unsubscribes first so the condition is added only once, even though the handler
            // keeps raising the event.
            m_entityTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged -= OnAfterApply;
            m_entityTarget.SubComponent<EntityTargetable>().AddTargetableCondition(this, true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SubComponent<EntityTargetable>().RemoveTargetableCondition(this);
        }
    }
}
