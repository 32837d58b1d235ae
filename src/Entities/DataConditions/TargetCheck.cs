/*
 * Chooses whether a check looks at the owner or the target.
 */
namespace ELLEDEX.Entities.DataConditions {
    public enum TargetCheck {
        Owner,
        Target
    }
}
