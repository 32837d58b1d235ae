/*
 * Checks whether a target entity's affiliation is or is not a configured value, optionally using
 * its trick affiliation. In event-based mode it subscribes to the shared entity event manager. It
 * re-evaluates only when an affiliation-change event comes from the entity it listens to.
 * StartEventListener and StopEventListener must be paired so the handler is removed from the same
 * singleton it was added to.
 */
using UnityEngine;
using ELLEDEX.Database;
using ELLEDEX.AbilityEffects;
using ELLEDEX.GameConstants;
using ELLEDEX.Entities;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;

namespace ELLEDEX.Entities
{
    public class AffiliationCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<IsComparer, EntityDataEnums.Affiliation>
    {
        /// <summary>
        /// Passed straight to eGetAffiliation, so the entity decides whether the trick affiliation
        /// applies; this class only chooses which one to ask for.
        /// </summary>
        [SerializeField]
        [Tooltip("If true, the trick affiliation of the target is used (if it has one)")]
        bool m_bUseTrickAffiliation;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case IsComparer.Is:
                    return _entityTarget.eGetAffiliation(m_bUseTrickAffiliation) == m_eTCompareValue;

                case IsComparer.IsNot:
                    return (_entityTarget.eGetAffiliation(m_bUseTrickAffiliation) != m_eTCompareValue);

                // Any comparer value other than Is or IsNot yields false, the default for bool.
                default:
                    return default;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The block text is the comparer-specific prefix followed by the affiliation's enum
            // name in upper case.
            return new EffectBlockMessageData() { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.AffiliationConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) + " " + m_eTCompareValue.ToString().ToUpper() };
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityAffiliationChangedEvent>(OnEntityAffiliationChanged);
        }

        void OnEntityAffiliationChanged(EntityAffiliationChangedEvent _event)
        {
            // The event manager delivers events from every entity, so events from other senders
            // are ignored and only the listened-to entity triggers a recheck.
            if (_event.m_entitySender != m_eventListenerTarget)
            {
                return;
            }

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityAffiliationChangedEvent>(OnEntityAffiliationChanged);
        }

    }

}
