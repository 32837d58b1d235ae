/*
 * Defines the events raised about effect implementations on the AbilityEffectEvent channel:
 * applied, removed and updated, each carrying the affected implementation.
 * AbilityEffectImplementationBase raises the updated event on every Update, reusing one instance,
 * and raises the removed event when it is torn down.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;

namespace ELLEDEX.AbilityEffects
{
    public abstract class AbilityEffectEvent : GameEvent
    {
        /// <summary>
        /// Listeners read this to learn which implementation changed, and through it which target.
        /// </summary>
        public AbilityEffectImplementationBase m_effectImplementation;

        public AbilityEffectEvent(AbilityEffectImplementationBase _effectImplementation)
        {
            m_effectImplementation = _effectImplementation; ;
        }
    }

    public class AbilityEffectAppliedEvent : AbilityEffectEvent
    {
        public AbilityEffectAppliedEvent(AbilityEffectImplementationBase _effectImplementation) : base(_effectImplementation)
        {
        }
    }

    public class AbilityEffectRemovedEvent : AbilityEffectEvent
    {
        public AbilityEffectRemovedEvent(AbilityEffectImplementationBase _effectImplementation) : base(_effectImplementation)
        {
        }
    }

    public class AbilityEffectUpdatedEvent : AbilityEffectEvent
    {
        public AbilityEffectUpdatedEvent(AbilityEffectImplementationBase _effectImplementation) : base(_effectImplementation)
        {
        }
    }

    public class AbilityEffectEventManager : UnityEventManager<AbilityEffectEvent>
    {
    }
}
