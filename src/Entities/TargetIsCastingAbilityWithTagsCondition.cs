/*
 * Tests whether the target is casting an ability that carries any of the configured tags and has
 * been casting for at least a threshold time, with Has or HasNot. Re-evaluation listens for cast
 * and cast update events from the entity event manager. It reacts only when the sender is the
 * listener target's current cursor snap target.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;
    using SubComponents;
    using System.Linq;
    using UnityEngine;

    public class TargetIsCastingAbilityWithTagsCondition : EntityDataConditionBase<HasComparer, EntityTag[]>
    {
        /// <summary>
        /// The lowest fTimeCastingAbility at which a matching tag counts; at 0 or below, any
        /// non-negative casting time passes.
        /// </summary>
        [SerializeField] private float m_fCastDurationThreshhold;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (!_entityTarget.bTryGetSubComponent(out EntityAbilityHandler abilityHandler)) { return false; }

            if (m_eTComparer is HasComparer.Has)
            {
                return bHasTag(abilityHandler);
            }
            else if (m_eTComparer is HasComparer.HasNot)
            {
                // HasNot is also true when the target is not casting or is below the threshold,
                // because bHasTag returns false in those cases.
                return !bHasTag(abilityHandler);
            }

            return false;
        }

        private bool bHasTag(EntityAbilityHandler _targetAbilityHandler)
        {
            var bHasTag = false;

            // The loop does not stop at the first match, and any configured tag that is found sets
            // the result. An empty tag array gives false, so Has fails and HasNot passes. For
            // example, configured tags [A, B], ability tags [B, C], and casting time 1.2 with
            // threshold 1 give true.
            for (var i = 0; i < m_eTCompareValue.Length; i++)
            {
                if (_targetAbilityHandler.AbilityDataInUse != null
                    && _targetAbilityHandler.AbilityDataInUse.Ability.arAbilityTags != null
                    && bInCastThreshhold(_targetAbilityHandler)
                    && _targetAbilityHandler.AbilityDataInUse.Ability.arAbilityTags.Contains(m_eTCompareValue[i]))
                {
                    bHasTag = true;
                }
            }
            return bHasTag;
        }

        private bool bInCastThreshhold(EntityAbilityHandler _targetAbilityHandler)
        {
            return _targetAbilityHandler.fTimeCastingAbility >= m_fCastDurationThreshhold;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData() { m_strText = string.Empty };
        }

        protected override void StartEventListener()
        {
            // The null-conditional skips registration when no event manager instance exists.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.AddListener<EntityCastEvent>(OnEntityCastedEvent);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.AddListener<EntityUpdateCastEvent>(OnEntityCastUpdateEvent);
        }

        
        private void OnEntityCastUpdateEvent(EntityUpdateCastEvent _event)
        {
            // A null cursor makes the comparison false, so the event is ignored.
            if ((m_eventListenerTarget.EntityCursor?.tCurrentSnapTarget == _event.m_entitySender))
            {
                UpdateEventBasedConditionMetState();
            }
        }

        private void OnEntityCastedEvent(EntityCastEvent _event)
        {
            if ((m_eventListenerTarget.EntityCursor?.tCurrentSnapTarget == _event.m_entitySender))
            {
                UpdateEventBasedConditionMetState();
            }
        }



        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.RemoveListener<EntityCastEvent>(OnEntityCastedEvent);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.RemoveListener<EntityUpdateCastEvent>(OnEntityCastUpdateEvent);
        }
    }
}
