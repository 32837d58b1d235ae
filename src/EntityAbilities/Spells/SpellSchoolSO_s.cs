/*
 * Defines spell school assets. A ScriptableObject base holds the name, icon and School enum and
 * offers untyped access to disciplines by index. A generic subclass stores a serialized list of
 * one discipline type, and four concrete schools bind it to each discipline class. SpellAbility is
 * an AbilityBase that can be created from the asset menu and adds no members.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.EntityAbilities.Spells.Disciplines;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Spells
{
    public class CombatSpellSchool : GenericSpellSchool<CombatDiscipline>
    {
    }

    public class DarkSpellSchool : GenericSpellSchool<DarkDiscipline>
    {
    }

    public class NatureSpellSchool : GenericSpellSchool<NatureDiscipline>
    {
    }

    public class SorcerySpellSchool : GenericSpellSchool<SorceryDiscipline>
    {
    }

    [CreateAssetMenu(fileName = "GenericSpell", menuName = "Abilities/Spells/GenericSpell")]
    public class SpellAbility : AbilityBase
    { }

    public abstract class SpellSchoolBase : ScriptableObject
    {
        public enum School
        {
            Combat,
            Sorcery,
            Nature,
            Dark,
        }

        [SerializeField] string m_strName;
        
        [SerializeField] Sprite m_icon;

        [SerializeField] School m_eSchool;

        public string strName => m_strName;
        public Sprite Icon    => m_icon;

        public School eSchool => m_eSchool;
        
        
        /// <summary>
        /// Untyped access lets callers that only hold SpellSchoolBase walk the disciplines together
        /// with iGetDisciplineCount.
        /// </summary>
        public abstract SpellSchoolDiscipline GetDisciplineBase(int _iIndex);
        public abstract int iGetDisciplineCount();
    }

    public abstract class GenericSpellSchool<T> : SpellSchoolBase where T : SpellSchoolDiscipline
    {
        [SerializeField] List<T> m_liDisciplines;

        /// <summary>
        /// Unlocked as soon as any discipline reports a positive debug spell amount; an empty list
        /// gives false.
        /// </summary>
        public bool bIsUnlocked(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _debugProgression)
        {
            for (int i = 0; i < m_liDisciplines.Count; ++i)
            {
                if (m_liDisciplines[i].iDEBUGGetSpellAmount(_eProgression, _debugProgression) > 0)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Forwards to the typed lookup, so out-of-range behaviour is the same.
        /// </summary>
        public override SpellSchoolDiscipline GetDisciplineBase(int _iIndex)
        {
            return GetDiscipline(_iIndex);
        }
        public override int iGetDisciplineCount()
        {
            return m_liDisciplines.Count;
        }

        /// <summary>
        /// An index at or past the count gives null instead of throwing.
        /// </summary>
        public T GetDiscipline(int _iIndex)
        {
            if (m_liDisciplines.Count <= _iIndex)
            {
                return null;
            }

            return m_liDisciplines[_iIndex];
        }
    }
}
