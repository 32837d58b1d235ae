/*
 * Runs an interaction that first checks the entity: its player id must be non-negative and the
 * optional condition list must pass. If the check passes, it stores the entity and its Rewired
 * player and fires the start events. In Loop mode, Update adds up frame time until the block
 * duration has passed. After that, any button pressed on that player's controllers cancels the
 * interaction, which fires the finish events and resets the stored state. In Reject mode Update
 * returns at once, so only the start events fire.
 */
using UnityEngine;
using Rewired;
using Sirenix.Serialization;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.GenericGameEvents;

namespace ELLEDEX.Interactables
{
    public class GriffinInteractable : SimpleInteractable, IInteractable
    {
        /// <summary>
        /// Reject keeps Update idle after the start events fire. Loop turns on the timed
        /// cancel-on-any-button handling in Update.
        /// </summary>
        private enum GriffinInteraction
        {
            Reject,
            Loop,
        }

        [SerializeField]
        private GriffinInteraction m_eInteractionType = GriffinInteraction.Reject;

        [Tooltip("The duration inputs will be blocked for once the interaction starts.")]
        [SerializeField]
        private float m_fBlockInputDuration = 3.0f;

        /// <summary>
        /// Seconds added up since the interaction started. Update compares it with
        /// m_fBlockInputDuration, and CancelInteraction resets it to zero.
        /// </summary>
        private float m_fBlockInputTime = 0.0f;

        [OdinSerialize]
        private EntityDataConditionList m_allowInteractionConditions = default;

        [OdinSerialize]
        private GenericGameEventBase[] m_arInteractionStartEvents = default;

        [OdinSerialize]
        private GenericGameEventBase[] m_arInteractionFinishEvents = default;

        /// <summary>
        /// False while inputs are blocked. It becomes true once the block time reaches the
        /// duration, and from then on every frame polls for cancel input. CancelInteraction clears
        /// it.
        /// </summary>
        private bool m_bHandleCancelInput = false;

        /// <summary>
        /// Non-null while an interaction is in progress. Update uses it as its gate.
        /// </summary>
        private Entity m_interactingEntity = default;

        private Player m_interactingPlayer = default;

        protected override void StartInteraction(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback)
        {
            // Determine whether this interaction is allowed with the interacting entity
            if (!bAllowInteraction(_entity))
            {
                // A rejected entity leaves all stored state untouched, and no start events fire.
                return;
            }

            // The player id is known to be non-negative here because bAllowInteraction checked it.
            m_interactingPlayer = ReInput.players.GetPlayer(_entity.iPlayerId);

            m_interactingEntity = _entity;

            InvokeEvents(m_arInteractionStartEvents);
        }

        private void InvokeEvents(GenericGameEventBase[] _arEvents)
        {
            foreach (GenericGameEventBase genericGameEvent in _arEvents)
            {
                if (genericGameEvent != null)
                {
                    // The interacting entity's GameObject is the first argument and this
                    // interactable's GameObject is the second. The first argument is null when no
                    // entity is stored.
                    genericGameEvent.OnActivation(m_interactingEntity?.gameObject, gameObject);
                }
            }
        }

        private void Update()
        {
            if (m_interactingEntity == null || m_eInteractionType == GriffinInteraction.Reject)
            {
                return;
            }

            // If we are currently blocking inputs, handle that
            if (!m_bHandleCancelInput)
            {
                // With the default 3.0 seconds at 60 frames per second, about 180 frames pass
                // before cancel checks begin. On the frame the total crosses the duration, control
                // falls through to HandleCancelInput in that same frame.
                m_fBlockInputTime += Time.deltaTime;
                if (m_fBlockInputTime >= m_fBlockInputDuration)
                {
                    m_bHandleCancelInput = true;
                }
                else
                {
                    return;
                }
            }

            // Handle input to cancel the interaction
            HandleCancelInput();
        }

        private void HandleCancelInput()
        {
            // Checks every controller of the interacting Rewired player. The first controller with
            // a button pressed this frame ends the interaction, and the return stops a second
            // cancel in the same frame.
            foreach (Controller controller in m_interactingPlayer.controllers.Controllers)
            {
                // If any input was hit, cancel the interaction
                if (controller.GetAnyButtonDown())
                {
                    CancelInteraction();
                    return;
                }
            }
        }

        private void CancelInteraction()
        {
            // The finish events fire before the entity is cleared, so they still receive its
            // GameObject.
            InvokeEvents(m_arInteractionFinishEvents);

            m_interactingEntity = null;

            m_interactingPlayer = null;

            // Resetting both block fields makes the next interaction wait the full block duration
            // again.
            m_bHandleCancelInput = false;
            m_fBlockInputTime = 0.0f;
        }

        private bool bAllowInteraction(Entity _entity)
        {
            // A negative player id always rejects. A null condition list allows any entity with a
            // valid id. Otherwise the result of bUpdateConditionStates decides.
            return _entity.iPlayerId >= 0 && (m_allowInteractionConditions == null || m_allowInteractionConditions.bUpdateConditionStates(_entity));
        }
    }
}
