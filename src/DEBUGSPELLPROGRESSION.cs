/*
 * Maps each debug progression key to a preset of per-discipline spell lists and answers whether a
 * given spell counts as unlocked under that preset. The outer generic method looks up the preset.
 * The preset's generic method then branches on the discipline type argument, casts to that
 * concrete class and passes its enum value to a private overload, which picks one of twelve lists
 * and tests membership. Only four discipline types are recognized, and an unhandled type or enum
 * value yields false rather than an error.
 */
using System.Collections.Generic;

using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.EntityAbilities.Spells.Disciplines;

using UnityEngine;

using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class DEBUGSPELLPROGRESSION : SerializedScriptableObject
{

    /// <summary>
    /// Odin serializes this dictionary, which Unity's own serializer cannot store.
    /// </summary>
    [OdinSerialize]
    public Dictionary<DebugProgression, DebugProgressionPreset> m_dictProgressionPresets;

    [System.Serializable]
    public class DebugProgressionPreset
    {
        /// <summary>
        /// One list per discipline enum value, filled in the inspector; a spell is unlocked in a
        /// discipline only if List.Contains finds it in that discipline's list, and an empty list
        /// unlocks nothing.
        /// </summary>
        [SerializeField] List<SpellAbility> m_liTransformationSpells;
        [SerializeField] List<SpellAbility> m_liWizardrySpells;
        [SerializeField] List<SpellAbility> m_liTranslocationSpells;
        [SerializeField] List<SpellAbility> m_liNaturalSpells;
        [SerializeField] List<SpellAbility> m_liElementalSpells;
        [SerializeField] List<SpellAbility> m_liAlchemySpells;
        [SerializeField] List<SpellAbility> m_liKineticSpells;
        [SerializeField] List<SpellAbility> m_liDefensiveSpells;
        [SerializeField] List<SpellAbility> m_liCurativeSpells;
        [SerializeField] List<SpellAbility> m_liForbiddenSpells;
        [SerializeField] List<SpellAbility> m_liIllusionSpells;
        [SerializeField] List<SpellAbility> m_liConjurationSpells;

        public bool bIsSpellUnlocked<T>(T _spellDiscipline, SpellAbility _spell) where T : SpellSchoolDiscipline
        {
            // typeof(T) is the type argument chosen at the call site, not the runtime type of the
            // object, so a call made with T as the base SpellSchoolDiscipline matches no branch
            // and returns false even when a SorceryDiscipline is passed.
            System.Type discipline = typeof(T);

            if (discipline == typeof(SorceryDiscipline))
            {
                // Boxing through object lets the type parameter be cast to the concrete class; the
                // type check above makes the cast match, but a null discipline would throw when
                // eDiscipline is read.
                return bIsSpellUnlocked(((SorceryDiscipline)(object)_spellDiscipline).eDiscipline, _spell);
            }
            else if (discipline == typeof(CombatDiscipline))
            {
                return bIsSpellUnlocked(((CombatDiscipline)(object)_spellDiscipline).eDiscipline, _spell);
            }
            else if (discipline == typeof(NatureDiscipline))
            {
                return bIsSpellUnlocked(((NatureDiscipline)(object)_spellDiscipline).eDiscipline, _spell);
            }
            else if (discipline == typeof(DarkDiscipline))
            {
                return bIsSpellUnlocked(((DarkDiscipline)(object)_spellDiscipline).eDiscipline, _spell);
            }

            // Reached for any T other than the four concrete discipline classes.
            return false;
        }

        /// <summary>
        /// Sorcery enum values other than the three cases below fall to default and return false
        /// rather than throwing.
        /// </summary>
        private bool bIsSpellUnlocked(SorceryDiscipline.Discipline _eDiscipline, SpellAbility _spell)
        {
            switch(_eDiscipline)
            {
                case SorceryDiscipline.Discipline.Transformation:
                    return m_liTransformationSpells.Contains(_spell);

                case SorceryDiscipline.Discipline.Translocation:
                    return m_liTranslocationSpells.Contains(_spell);

                case SorceryDiscipline.Discipline.Wizardry:
                    return m_liWizardrySpells.Contains(_spell);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Same pattern for combat: Kinetic, Defensive and Curative each map to their own list.
        /// </summary>
        private bool bIsSpellUnlocked(CombatDiscipline.Discipline _eDiscipline, SpellAbility _spell)
        {
            switch (_eDiscipline)
            {
                case CombatDiscipline.Discipline.Kinetic:
                    return m_liKineticSpells.Contains(_spell);

                case CombatDiscipline.Discipline.Defensive:
                    return m_liDefensiveSpells.Contains(_spell);

                case CombatDiscipline.Discipline.Curative:
                    return m_liCurativeSpells.Contains(_spell);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Same pattern for nature: Natural, Elemental and Alchemy each map to their own list.
        /// </summary>
        private bool bIsSpellUnlocked(NatureDiscipline.Discipline _eDiscipline, SpellAbility _spell)
        {
            switch (_eDiscipline)
            {
                case NatureDiscipline.Discipline.Natural:
                    return m_liNaturalSpells.Contains(_spell);

                case NatureDiscipline.Discipline.Elemental:
                    return m_liElementalSpells.Contains(_spell);

                case NatureDiscipline.Discipline.Alchemy:
                    return m_liAlchemySpells.Contains(_spell);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Same pattern for dark: Forbidden, Illusion and Conjuration each map to their own list.
        /// </summary>
        private bool bIsSpellUnlocked(DarkDiscipline.Discipline _eDiscipline, SpellAbility _spell)
        {
            switch (_eDiscipline)
            {
                case DarkDiscipline.Discipline.Forbidden:
                    return m_liForbiddenSpells.Contains(_spell);

                case DarkDiscipline.Discipline.Illusion:
                    return m_liIllusionSpells.Contains(_spell);

                case DarkDiscipline.Discipline.Conjuration:
                    return m_liConjurationSpells.Contains(_spell);

                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// ContainsKey guards the indexer, so a progression with no preset returns false instead of
    /// throwing KeyNotFoundException, and the short-circuit skips the preset call. Example: preset
    /// present, T is CombatDiscipline with eDiscipline Kinetic, spell in the Kinetic list, so the
    /// result is true.
    /// </summary>
    public bool bIsSpellUnlocked<T>(DebugProgression _eProgression, T _spellDiscipline, SpellAbility _spell) where T : SpellSchoolDiscipline
    {
        return m_dictProgressionPresets.ContainsKey(_eProgression) && m_dictProgressionPresets[_eProgression].bIsSpellUnlocked(_spellDiscipline, _spell);
    }
}
