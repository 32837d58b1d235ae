/*
 * Compares a target's weight class from its runtime data sheet instance against a configured
 * EntityWeight.Weight with Smaller, Equal or Greater. In event-based mode it subscribes to
 * weight-change events on the shared entity event manager. It recomputes only for events sent by
 * the entity it listens to, and StopEventListener removes the same handler.
 */
using ELLEDEX.AbilityEffects;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;

namespace ELLEDEX.Entities
{
    public class WeightCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<NumericComparer, EntityWeight.Weight>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case NumericComparer.Smaller:
                    // Smaller and Greater follow the numeric order of the Weight enum values.
                    return _entityTarget.DataSheetInstance.Weight.eWeight < m_eTCompareValue;

                case NumericComparer.Equal:
                    return _entityTarget.DataSheetInstance.Weight.eWeight == m_eTCompareValue;

                case NumericComparer.Greater:
                    return _entityTarget.DataSheetInstance.Weight.eWeight > m_eTCompareValue;

                // Other comparer values give false.
                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // Only the comparer-specific prefix is shown, without the weight name.
            return new EffectBlockMessageData() { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.WeightConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) };
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityWeightChangedEvent>(OnEntityWeightChanged);
        }


        private void OnEntityWeightChanged(EntityWeightChangedEvent _event)
        {
            // The shared manager delivers every entity's weight changes; those from other senders
            // are skipped.
            if (_event.m_entitySender != m_eventListenerTarget)
            {
                return;
            }

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityWeightChangedEvent>(OnEntityWeightChanged);
        }
    }

}
