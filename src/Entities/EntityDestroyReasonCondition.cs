/*
 * Tests whether the target was destroyed for a configured reason, or for a different one, by
 * reading its cached destroy data. It re-evaluates on every entity destroyed event, whichever
 * entity sent it.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;

    public class EntityDestroyReasonCondition : EntityDataConditionBase<IsComparer, EntityDestroyData.DestroyReason>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            // Returns empty message data rather than null.
            return new EffectBlockMessageData();
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Both comparers require the entity to be destroyed, so an entity that is not
            // destroyed fails Is and IsNot alike.
            if (m_eTComparer is IsComparer.Is) return _checkTarget.bDestroyed && _checkTarget.CachedDestroyData.m_eDestroyReason == m_eTCompareValue;
            // For example, an entity destroyed for reason A gives false with IsNot A and true with
            // IsNot B.
            if (m_eTComparer is IsComparer.IsNot) return _checkTarget.bDestroyed && _checkTarget.CachedDestroyData.m_eDestroyReason != m_eTCompareValue;

            return false;
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityDestroyedEvent>(OnEntityDestroyed);
        }

        private void OnEntityDestroyed(EntityDestroyedEvent _event)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityDestroyedEvent>(OnEntityDestroyed);
        }
    }
}
