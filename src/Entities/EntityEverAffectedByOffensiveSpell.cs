/*
 * Reports whether the checked entity's EntityHealth has recorded damage from an offensive ability
 * of the player, with IsNot inverting it. The compare value type is VoidComparer and is never
 * read, so only the comparer is configured. Re-evaluation runs on the listener target's
 * OnBeforeTakeDamage event.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities
{
    public class EntityEverAffectedByOffensiveSpell : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == IsComparer.Is)
            {
                // SubComponent is called without a presence check, so the checked entity must have
                // an EntityHealth.
                return _checkTarget.SubComponent<EntityHealth>().bHasTakenDamageByOffensiveAbilityOfPlayer;
            }
            else if (m_eTComparer == IsComparer.IsNot)
            {
                return !_checkTarget.SubComponent<EntityHealth>().bHasTakenDamageByOffensiveAbilityOfPlayer;
            }

            // Comparer values other than Is and IsNot give false.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage += OnBeforeTakeDamage;
        }

        /// <summary>
        /// The damage event argument isn't used; every incoming damage call triggers re-evaluation.
        /// </summary>
        void OnBeforeTakeDamage(EntityTakeDamageEvent _takeDamageEvent) {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnBeforeTakeDamage -= OnBeforeTakeDamage;
        }
        #endregion
    }
}
