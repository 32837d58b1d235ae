/*
 * Four spell school discipline assets, one per school, each with its own three-value Discipline
 * enum picked per asset in the inspector. Every debug unlock check hands itself and its own
 * concrete type to the progression object's generic bIsSpellUnlocked, so the progression can tell
 * the schools apart.
 */
using ELLEDEX.EntityAbilities.Spells.Disciplines;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Spells.Disciplines
{
    public class CombatDiscipline : SpellSchoolDiscipline
    {
        /// <summary>
        /// Sub-disciplines of the combat school; the value is stored per asset in m_eDiscipline.
        /// </summary>
        public enum Discipline
        {
            Kinetic,
            Defensive,
            Curative,
        }
        
        /// <summary>
        /// Private but serialized, so Unity sets it in the inspector and code reads it through
        /// eDiscipline.
        /// </summary>
        [SerializeField] Discipline m_eDiscipline;

        public Discipline eDiscipline => m_eDiscipline;
        
        /// <summary>
        /// Forwards with CombatDiscipline as the type argument; the progression object decides the
        /// answer.
        /// </summary>
        public override bool bDEBUGIsSpellUnlocked(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _progression, SpellAbility _spell)
        {
            return _progression.bIsSpellUnlocked<CombatDiscipline>(_eProgression, this, _spell);
        }
    }

    public class DarkDiscipline : SpellSchoolDiscipline
    {
        public enum Discipline
        {
            Forbidden,
            Illusion,
            Conjuration,
        }
        
        [SerializeField] Discipline m_eDiscipline;

        public Discipline eDiscipline => m_eDiscipline;

        /// <summary>
        /// Same forwarding as the combat discipline, typed as DarkDiscipline.
        /// </summary>
        public override bool bDEBUGIsSpellUnlocked(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _progression, SpellAbility _spell)
        {
            return _progression.bIsSpellUnlocked<DarkDiscipline>(_eProgression, this, _spell);
        }
    }

    public class NatureDiscipline : SpellSchoolDiscipline
    {
        public enum Discipline
        {
            Natural,
            Elemental,
            Alchemy,
        }
        
        [SerializeField] Discipline m_eDiscipline;

        public Discipline eDiscipline => m_eDiscipline;

        /// <summary>
        /// Same forwarding, typed as NatureDiscipline.
        /// </summary>
        public override bool bDEBUGIsSpellUnlocked(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _progression, SpellAbility _spell)
        {
            return _progression.bIsSpellUnlocked<NatureDiscipline>(_eProgression, this, _spell);
        }
    }

    public class SorceryDiscipline : SpellSchoolDiscipline
    {
        public enum Discipline
        {
            Transformation,
            Wizardry,
            Translocation,
        }
        
        [SerializeField] Discipline m_eDiscipline;

        public Discipline eDiscipline => m_eDiscipline;

        /// <summary>
        /// Same forwarding, typed as SorceryDiscipline.
        /// </summary>
        public override bool bDEBUGIsSpellUnlocked(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _progression, SpellAbility _spell)
        {
            return _progression.bIsSpellUnlocked<SorceryDiscipline>(_eProgression, this, _spell);
        }
    }
}
