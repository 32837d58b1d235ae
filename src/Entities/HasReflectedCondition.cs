/*
 * Reads the checked entity's bHasReflected flag, inverted by HasNot, and re-evaluates on the
 * static Entity.s_EntityHasReflectedEvent.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;

namespace ELLEDEX.Entities
{
    public class HasReflectedCondition : EntityDataConditionBase<HasComparer, VoidComparer>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (m_eTComparer == HasComparer.Has)
            {
                return _entityTarget.bHasReflected;
            }
            else if (m_eTComparer == HasComparer.HasNot)
            {
                return !_entityTarget.bHasReflected;
            }

            // Comparer values other than Has and HasNot give false.
            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The empty initializer leaves every field at its default, the same as a plain
            // constructor call.
            EffectBlockMessageData defaultData = new EffectBlockMessageData()
            {
            };

            return defaultData;
        }

        #region Event Listener
        protected override void StartEventListener()
        {
            // The event is static on Entity and its handler takes no arguments, so a reflection by
            // any entity re-evaluates this condition, and the listener target isn't used.
            Entity.s_EntityHasReflectedEvent += OnEntityHasReflected;
        }

        void OnEntityHasReflected()
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            Entity.s_EntityHasReflectedEvent -= OnEntityHasReflected;
        }
        #endregion
    }
}
