/*
 * Defines events raised around an effect group instance, one each for applied, removed and
 * updated. Each event carries the affected group. A single manager typed on the shared base class
 * dispatches all three.
 */
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    public abstract class EntityEffectGroupEvent : GameEvent
    {
        public EntityEffectGroup m_effectGroupInstance;

        public EntityEffectGroupEvent(EntityEffectGroup _effectGroupInstance) => m_effectGroupInstance = _effectGroupInstance;
    }

    public class EntityEffectGroupAppliedEvent : EntityEffectGroupEvent
    {
        public EntityEffectGroupAppliedEvent(EntityEffectGroup _effectGroupInstance) : base(_effectGroupInstance)
        {
        }
    }
    public class EntityEffectGroupRemovedEvent : EntityEffectGroupEvent
    {
        public EntityEffectGroupRemovedEvent(EntityEffectGroup _effectGroupInstance) : base(_effectGroupInstance)
        {
        }
    }
    public class EntityEffectGroupUpdatedEvent : EntityEffectGroupEvent
    {
        public EntityEffectGroupUpdatedEvent(EntityEffectGroup _effectGroupInstance) : base(_effectGroupInstance)
        {
        }
    }

    /// <summary>
    /// Typed on the abstract base, so one manager carries applied, removed and updated events
    /// alike, and listeners tell them apart by the concrete type.
    /// </summary>
    public class EntityEffectGroupEventManager : UnityEventManager<EntityEffectGroupEvent> { }
}
