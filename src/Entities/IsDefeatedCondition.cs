/*
 * Tests the target's defeated flag with Is or IsNot, and re-evaluates when the listener target
 * sends an entity defeated event.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;

    public class IsDefeatedCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            // The text is empty rather than null, so callers receive a message with nothing to
            // show.
            return new EffectBlockMessageData() { m_strText = string.Empty };
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer is IsComparer.Is) return _checkTarget.bDefeated;
            if (m_eTComparer is IsComparer.IsNot) return !_checkTarget.bDefeated;

            // Comparer values other than Is and IsNot give false, whether or not the entity is
            // defeated.
            return false;
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityDefeatedEvent>(OnEntityDefeated);
        }

        private void OnEntityDefeated(EntityDefeatedEvent _event)
        {
            // Defeat events from other entities are ignored, so only the listener target's own
            // defeat triggers re-evaluation.
            if (_event.m_entitySender != m_eventListenerTarget) return;

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityDefeatedEvent>(OnEntityDefeated);
        }
    }
}
