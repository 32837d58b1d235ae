/*
 * A bare state used while the agent is player-possessed. It reports None as its type, so the base
 * sound lookups fall back to the possessed clips when the agent is override-possessed.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.AI.Behaviors.AIAction;

namespace ELLEDEX.AI.StateMachine
{
    public class AIAgentPlayerPossessedState : AIAgentStateBase
    {
        public AIAgentPlayerPossessedState(EntityAIAgent _aiAgent, EntityAIData _aiData,
            AIAgentStateMachine _aiAgentStateMachine) : base(_aiAgent, _aiData, _aiAgentStateMachine)
        {
        }

        public override AIAgentStates eGetStateType()
        {
            return AIAgentStates.None;
        }
    }
}
