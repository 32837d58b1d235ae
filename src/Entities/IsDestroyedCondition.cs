/*
 * Tests the target's destroyed flag with Is or IsNot. Re-evaluation is driven by entity destroyed
 * events, but only those sent by the listener target.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;
    using UnityEngine.Assertions;

    public class IsDestroyedCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (m_eTComparer is IsComparer.Is) return _entityTarget.bDestroyed;
            // IsNot is met by any entity whose destroyed flag is false; other comparer values give
            // false.
            if (m_eTComparer is IsComparer.IsNot) return !_entityTarget.bDestroyed;

            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            // Returns message data with an empty text rather than null.
            return new EffectBlockMessageData() { m_strText = string.Empty };
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityDestroyedEvent>(OnEntityDestroyed);
        }

        private void OnEntityDestroyed(EntityDestroyedEvent _event)
        {
            // Destroy events from any other entity return early without re-evaluating.
            if (_event.m_entitySender != m_eventListenerTarget) return;

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Removes the handler that StartEventListener registered on the same singleton event
            // manager.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityDestroyedEvent>(OnEntityDestroyed);
        }
    }
}
