using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Heat resistant keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "HeatResistantKeyword", menuName = "Entities/Keywords/Resistances/Heat")]
    public class HeatResistantKeyword : DamageModifierKeywordBase {  }
}
