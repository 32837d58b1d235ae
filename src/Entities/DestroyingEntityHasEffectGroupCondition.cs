/*
 * Checks whether the entity recorded as causing a target's destruction carries a configured effect
 * group, and only for targets already destroyed. The cause comes from CachedDestroyData. The owner
 * of the damage-or-hitpoint effect implementation is preferred, and the special effect
 * implementation's owner is used only when the first is missing. A living target, or one with no
 * recorded owner, fails both Has and HasNot. Re-evaluation is driven by the global
 * BeforeEntityDestroyedEvent through UnityEventManager, so it runs when any entity is about to be
 * destroyed.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities
{
    public class DestroyingEntityHasEffectGroupCondition : EntityDataConditionBase<HasComparer, EntityEffectGroup>
    {
        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Checked first, so destroy data is only read for destroyed targets.
            if (!_checkTarget.bDestroyed) return false;

            if (m_eTComparer == HasComparer.Has)
            {
                // Both the implementation and its owner must be non-null before the owner is asked
                // about the effect group.
                if (_checkTarget.CachedDestroyData.m_entityDamageOrHitpointEffectImplementation != null &&
                   _checkTarget.CachedDestroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner != null)
                {
                    return _checkTarget.CachedDestroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner
                       .bHasEffectGroup(m_eTCompareValue);
                }
                else if (_checkTarget.CachedDestroyData.m_entitySpecialEffectImplementation != null &&
                        _checkTarget.CachedDestroyData.m_entitySpecialEffectImplementation.EntityOwner != null)
                {
                    // Fallback, used only when the damage-or-hitpoint path has no owner.
                    return _checkTarget.CachedDestroyData.m_entitySpecialEffectImplementation.EntityOwner
                       .bHasEffectGroup(m_eTCompareValue);
                }
            }
            else if (m_eTComparer == HasComparer.HasNot)
            {
                // HasNot follows the same owner order as Has, negating only the final answer.
                if (_checkTarget.CachedDestroyData.m_entityDamageOrHitpointEffectImplementation != null &&
                   _checkTarget.CachedDestroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner != null)
                {
                    return !_checkTarget.CachedDestroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner
                       .bHasEffectGroup(m_eTCompareValue);
                }
                else if (_checkTarget.CachedDestroyData.m_entitySpecialEffectImplementation != null &&
                        _checkTarget.CachedDestroyData.m_entitySpecialEffectImplementation.EntityOwner != null)
                {
                    return !_checkTarget.CachedDestroyData.m_entitySpecialEffectImplementation.EntityOwner
                       .bHasEffectGroup(m_eTCompareValue);
                }
            }

            // Reached when neither implementation has an owner, so HasNot does not turn a missing
            // cause into true.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // Registers on the shared event manager rather than on m_eventListenerTarget, so the
            // listener target plays no part in the subscription.
            UnityEventManager<EntityEvent>.Instance.AddListener<BeforeEntityDestroyedEvent>(OnBeforeEntityDestroyed);
        }

        void OnBeforeEntityDestroyed(BeforeEntityDestroyedEvent _event) {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            UnityEventManager<EntityEvent>.Instance.RemoveListener<BeforeEntityDestroyedEvent>(OnBeforeEntityDestroyed);
        }
        #endregion
    }
}
