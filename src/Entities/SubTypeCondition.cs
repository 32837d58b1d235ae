/*
 * Checks whether a target's subtype, read from its runtime data sheet instance, is or is not a
 * configured subtype. In event-based mode it listens on the shared entity event manager for
 * runtime data sheet changes. It recomputes only when such a change comes from the entity it
 * listens to, since the subtype is read from that sheet instance.
 */
using ELLEDEX.AbilityEffects;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;

namespace ELLEDEX.Entities
{
    public class SubTypeCondition : EntityDataConditionBase<IsComparer, EntityDataEnums.Subtype>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case IsComparer.Is:
                    return _entityTarget.DataSheetInstance.eSubtype == m_eTCompareValue;

                case IsComparer.IsNot:
                    return _entityTarget.DataSheetInstance.eSubtype != m_eTCompareValue;

                // Other comparer values give false.
                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The block text carries only the comparer prefix, not the subtype name.
            return new EffectBlockMessageData() { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.SubTypeConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) };
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityRuntimeDataSheetChangedEvent>(OnRuntimeDataSheetChanged);
        }

        void OnRuntimeDataSheetChanged(EntityRuntimeDataSheetChangedEvent _event)
        {
            // Events from every entity reach this shared manager; only those from
            // m_eventListenerTarget trigger a recheck.
            if (_event.m_entitySender != m_eventListenerTarget)
            {
                return;
            }

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityRuntimeDataSheetChangedEvent>(OnRuntimeDataSheetChanged);
        }
    }

}
