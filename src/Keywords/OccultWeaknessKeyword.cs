using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining an Occult weakness keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "OccultWeaknessKeyword", menuName = "Entities/Keywords/Weaknesses/Occult")]
    public class OccultWeaknessKeyword : DamageModifierKeywordBase { }
}
