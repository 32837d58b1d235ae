using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Radiant weakness keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "RadiantWeaknessKeyword", menuName = "Entities/Keywords/Weaknesses/Radiant")]
    public class RadiantWeaknessKeyword : DamageModifierKeywordBase { }
}
