/*
 * Tests whether a spawner's spawned entity has its AI state machine in any of the states selected
 * in a flag mask. The AI agent is cached once at initialization and used only to subscribe to
 * aggro-state changes, which trigger re-evaluation. The check itself looks the agent up again each
 * time.
 */
using WelroRix.Extensions;
using WelroRix.Unity.EventManager;
using ELLEDEX.AI.Behaviors;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.DataConditions;
using UnityEngine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Encounter.DataConditions
{
    public class EntityAggroCondition : EncounterDataConditionBase<IsComparer, SingleEntitySpawner>
    {
        /// <summary>
        /// Set only if the entity already existed at initialization; when null, no aggro events are
        /// listened to.
        /// </summary>
        private EntityAIAgent m_aiAgent;

        /// <summary>
        /// Treated as a bit mask, so several AI states can be selected at once.
        /// </summary>
        [SerializeField]
        private AIAgentStates m_aiState;
		
        protected override void InitializeInternal(Encounter _checkSource)
		{
            if (m_eTCompareValue != null && m_eTCompareValue.SpawnedEntity != null)
			{
                m_aiAgent = m_eTCompareValue.SpawnedEntity.SubComponent<EntityAIAgent>();
			}
		}

		protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
	        // With no spawner or no spawned entity yet, the condition fails for both comparers.
	        if (m_eTCompareValue == null || m_eTCompareValue.SpawnedEntity == null)
		        return false;
	        
            var entityAIAgent = m_eTCompareValue.SpawnedEntity.SubComponent<EntityAIAgent>();
            if ( entityAIAgent != null )
            {
                // Checks the mask for the current state's flag, so a mask holding two states
                // passes Is while either of them is current.
                var bagentStateEqualsCurrentAIState = ((int)m_aiState).bHasFlag((int)entityAIAgent.AIAgentStateMachine.eCurrentState);
                if (m_eTComparer == IsComparer.Is)
                {
                    return bagentStateEqualsCurrentAIState;
                }
                if (m_eTComparer == IsComparer.IsNot)
                {
                    return !bagentStateEqualsCurrentAIState;
                }
            }

            return false;
        }

        protected override void StartEventListener()
        {
	        if (m_eTCompareValue.SpawnedEntity == null) return;
	        
	        if (m_aiAgent != null)
		        m_aiAgent.OnAggroStateChanged += OnEntityAggroStateChanged;
        }

		protected override void StopEventListener()
        {
	        if (m_eTCompareValue.SpawnedEntity == null) return;
	        
	        if (m_aiAgent != null) 
                m_aiAgent.OnAggroStateChanged -= OnEntityAggroStateChanged;
        }

        private void OnEntityAggroStateChanged( AIAgentStates _eNewState )
        {
            UpdateEventBasedConditionMetState();
        }
		
        protected override void DisposeInternal()
		{
            // StopEventListener unsubscribes only through this reference, so once it is cleared
            // the handler can no longer be removed.
            m_aiAgent = null;
		}
	}
}
