/*
 * Reads the isGrounded flag of the checked entity's character controller movement, inverted by
 * IsNot; an entity without an EntityCharacterController fails both. The listener stores the
 * controller it subscribed to in m_characterController, so the stop method detaches from that same
 * instance. The flag's change event drives re-evaluation.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.EntityCharacterController;

namespace ELLEDEX.Entities
{
    public class IsGroundedCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        /// <summary>
        /// Null when no subscription is active; only the listener methods use it, and evaluation
        /// never does.
        /// </summary>
        EntityCharacterController m_characterController;
        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // The controller is looked up from the target being checked on every evaluation.
            if(!_checkTarget.bTryGetSubComponent<EntityCharacterController>(out EntityCharacterController characterController))
            {
                return false;
            }

            if(m_eTComparer == IsComparer.Is)
            {
                return characterController.CharacterMovement.isGrounded;
            }
            else if(m_eTComparer == IsComparer.IsNot)
            {
                return !characterController.CharacterMovement.isGrounded;
            }

            // Comparer values other than Is and IsNot give false.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // Stores the controller from the listener target for unsubscribing later.
            if (!m_eventListenerTarget.bTryGetSubComponent(out m_characterController)) return;
            // Reached only when the lookup succeeded; a failed lookup returns before subscribing.
            m_characterController.CharacterMovement.OnIsGroundedChanged += OnIsGroundedStateChanged;
        }

        void OnIsGroundedStateChanged(bool _bIsGrounded) {
            // The new grounded value isn't used here.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Returns early when no controller is stored, such as after a second stop call.
            if(m_characterController == null)
            {
                return;
            }
            m_characterController.CharacterMovement.OnIsGroundedChanged -= OnIsGroundedStateChanged;
            // Cleared so a second stop call does nothing.
            m_characterController = null;
        }
        #endregion
    }
}
