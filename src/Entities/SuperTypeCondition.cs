/*
 * Checks whether a target's supertype, read from its runtime data sheet instance, is or is not a
 * configured supertype. In event-based mode it listens on the shared entity event manager for
 * runtime data sheet changes and recomputes only for the entity it listens to. StopEventListener
 * removes that handler from the same singleton.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using ELLEDEX.Entities.DataConditions;

namespace ELLEDEX.Entities
{
    public class SuperTypeCondition : EntityDataConditionBase<IsComparer, EntityDataEnums.Supertype>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case IsComparer.Is:
                    // Reads eSupertype from the runtime instance, which is why a runtime data
                    // sheet change is the event that prompts a recheck.
                    return _entityTarget.DataSheetInstance.eSupertype == m_eTCompareValue;

                case IsComparer.IsNot:
                    return _entityTarget.DataSheetInstance.eSupertype != m_eTCompareValue;

                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // Unlike the subtype text, this one appends the supertype's enum name in upper case
            // after the comparer prefix.
            return new EffectBlockMessageData() { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.SuperTypeConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) + " " + m_eTCompareValue.ToString().ToUpper() };
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityRuntimeDataSheetChangedEvent>(OnRuntimeDataSheetChanged);
        }

        void OnRuntimeDataSheetChanged(EntityRuntimeDataSheetChangedEvent _event)
        {
            // Changes sent by other entities are ignored; only the listened-to entity causes a
            // recheck.
            if (_event.m_entitySender != m_eventListenerTarget)
            {
                return;
            }

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Must be removed from the same singleton it was added to, or the handler stays
            // registered after the condition stops.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityRuntimeDataSheetChangedEvent>(OnRuntimeDataSheetChanged);
        }
    }

}
