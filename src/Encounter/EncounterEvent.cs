/*
 * Event payloads broadcast through an EncounterEvent manager, each carrying the encounter, with
 * subclasses adding a spawned entity or a completion outcome; a condition-based invoker is also
 * specialized for encounter data conditions.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.GenericGameEvents;

namespace ELLEDEX.Encounter
{
    public class EncounterConditionBasedEventInvoker : GenericConditionBasedEventInvoker<DataConditions.EncounterDataConditionList, DataConditions.IEncounterDataCondition, Encounter> { }
    public class EncounterEvent : GameEvent
    {
        public Encounter m_encounter = default;

        public EncounterEvent(Encounter _encounter) : base() => m_encounter = _encounter;
    }

    public class EncounterStartedEvent : EncounterEvent
    {
        public EncounterStartedEvent(Encounter _encounter) : base(_encounter) { }
    }

    public class EncounterSectionSpawnEvent : EncounterEvent
    {
        public Entity m_entity = default;

        public EncounterSectionSpawnEvent(Encounter _encounter, Entity _entity) : base(_encounter) => m_entity = _entity;
    }

    public class EncounterCompletedEvent : EncounterEvent
    {
        public bool m_bSuccessful = default;

        /// <summary>
        /// Encounter passes true here when it finishes through its completion conditions.
        /// </summary>
        public EncounterCompletedEvent(Encounter _encounter, bool _bSuccessful) : base(_encounter) => m_bSuccessful = _bSuccessful;
    }

    public class EncounterEventManager : UnityEventManager<EncounterEvent> { }
}
