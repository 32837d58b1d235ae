using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Flux resistant keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "FluxResistantKeyword", menuName = "Entities/Keywords/Resistances/Flux")]
    public class FluxResistantKeyword : DamageModifierKeywordBase {  }
}
