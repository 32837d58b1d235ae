/*
 * Lets behavior trees share EncounterSceneData; an implicit conversion wraps a raw value in a new
 * SharedEncounterSceneData.
 */
using System;
using ELLEDEX.Encounter;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedEncounterSceneData : SharedVariable<EncounterSceneData>
    {
        public static implicit operator SharedEncounterSceneData(EncounterSceneData value) { return new SharedEncounterSceneData { Value = value }; }
    }
}
