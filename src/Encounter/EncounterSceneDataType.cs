/*
 * Tags encounter scene data; None is the zero default.
 */
namespace ELLEDEX.Encounter {
    public enum EncounterSceneDataType {
        None = 0,
        FinalBossPhase2 = 1,
    }
}
