using ELLEDEX.DataConditions;

namespace ELLEDEX.Encounter.DataConditions
{
    /// <summary>
    /// A condition of an encounter condition list. Interactable conditions use it too; their
    /// lists check an Interactable instead of an Encounter.
    /// </summary>
    public interface IEncounterDataCondition : IDataConditionBase<Encounter>
    {
    }
}
