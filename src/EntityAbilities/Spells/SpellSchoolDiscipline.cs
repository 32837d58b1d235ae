/*
 * Base asset for a spell school: a display name, an icon, a UI colour and the list of spells it
 * contains. Each subclass decides through bDEBUGIsSpellUnlocked whether one spell is unlocked
 * under a given debug progression, and iDEBUGGetSpellAmount counts the school's spells against
 * that rule.
 */
using System.Collections.Generic;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Spells
{
    public abstract class SpellSchoolDiscipline : ScriptableObject
    {
        [SerializeField] private string m_strName;
        [SerializeField] private Sprite m_icon;
        
        [Space]
        
        public List<SpellAbility> m_liSpells;
        
        public Color m_uiColor;
        
        public string strName => m_strName;
        
        public Sprite Icon => m_icon;

        /// <summary>
        /// Walks m_liSpells once and counts every entry the subclass predicate accepts, so a school
        /// with five spells of which two pass returns 2.
        /// </summary>
        public int iDEBUGGetSpellAmount(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _progression)
        {
	        int iReturn = 0;
	        
	        for (int i = 0; i < m_liSpells.Count; i++)
	        {
		        if (bDEBUGIsSpellUnlocked(_eProgression, _progression, m_liSpells[i]))
		        {
			        iReturn++;
		        }
	        }

	        return iReturn;
        }

        public abstract bool bDEBUGIsSpellUnlocked(DebugProgression _eProgression, DEBUGSPELLPROGRESSION _progression, SpellAbility _spell);
    }
}
