/*
 * Records where an artifact change came from, such as pickup, shop, save load or reroll.
 */
namespace ELLEDEX.Entities.PossessionSystem {
    public enum ArtifactChangeSource {
        Pickup,
        Shop,
        SaveLoad,
        Defeat,
        GameEvent,
        Cheat,
        ManualDrop,
        Reclaim,
        Reroll,
    }
}
