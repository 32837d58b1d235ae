/*
 * Invokes events based on entity data conditions checked against the entity possessed by player
 * controller 0. The ?. operator yields a null target when that controller is missing.
 */
using WelroRix.Singletons;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GenericGameEvents;

namespace ELLEDEX.Entities
{
    public class EntityConditionBasedEventInvoker : GenericConditionBasedEventInvoker<EntityDataConditionList, IEntityDataCondition, Entity>
    {
        protected override bool bShowCheckTargetInInspector => false;
        
        protected override Entity CheckTarget => MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0)?.CurrentPossessedEntity;
    }
}
