/*
 * Serialized asset holding two spell lists, signature and selected, each exposed through a
 * read-only property that returns the same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Spells
{
    public class DEBUGSPELLWHEELDATA : ScriptableObject
    {
        [SerializeField] private List<SpellAbility> m_liSignatureSpells;
        [SerializeField] private List<SpellAbility> m_liSelectedSpells;

        public List<SpellAbility> liSignatureSpells => m_liSignatureSpells;
        public List<SpellAbility> liSelectedSpells => m_liSelectedSpells;
    }
}
