/*
 * Lists the reasons an entity can stop being possessed.
 */
namespace ELLEDEX.Entities.PossessionSystem {
    public enum EntityUnpossessReason {
        PossessOtherEntity,
        EntityDestroyed,
        EntityInanimate,
        SpecialEffect,
        PossessSpell,
    }
}
