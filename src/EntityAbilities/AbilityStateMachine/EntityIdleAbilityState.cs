/*
 * Binds the generic idle ability state to entity ability handlers and state machines, adding
 * nothing beyond passing both to the base constructor.
 */
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{ 
    public class EntityIdleAbilityState : IdleAbilityState<EntityAbilityHandler>
    {
        public EntityIdleAbilityState(EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine) : base(
            _entityAbilityHandler, _abilityStateMachine)
        {
            
        }
    }
}
