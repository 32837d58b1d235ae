using System.Collections.Generic;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// One player's pushed rule sets. The entry of the highest priority is in force; among equal
    /// priorities the one pushed last.
    /// </summary>
    public class RewiredPlayerControllerMapRuleSetData
    {
        private struct Entry
        {
            public ControllerMapRuleSet m_eRuleSet;
            public int m_iPriority;
        }

        private readonly List<Entry> m_liEntries = new List<Entry>();

        /// <summary>
        /// Rule sets that take inputs away outrank those that grant them, so a cutscene or an
        /// input block stays in force when gameplay controls are pushed during it.
        /// </summary>
        public static int iGetDefaultPriorityForRuleSet(ControllerMapRuleSet _eRuleSet)
        {
            switch (_eRuleSet)
            {
                case ControllerMapRuleSet.Gameplay:
                    return 0;
                case ControllerMapRuleSet.RestoreWorldInteractCancelRuleSet:
                    return 10;
                case ControllerMapRuleSet.MainMenu:
                    return 20;
                case ControllerMapRuleSet.Cutscene:
                    return 30;
                case ControllerMapRuleSet.None:
                    return 40;
                case ControllerMapRuleSet.NoInput:
                    return 50;
                case ControllerMapRuleSet.AllInputsDisabled:
                    return 60;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The controller map categories a rule set enables; the player's other maps are disabled
        /// while it is in force, so the actions of those categories do not reach the game.
        /// </summary>
        public static string[] arGetMapCategoriesForRuleSet(ControllerMapRuleSet _eRuleSet)
        {
            switch (_eRuleSet)
            {
                case ControllerMapRuleSet.Gameplay:
                    return new[] { "Gameplay" };
                case ControllerMapRuleSet.MainMenu:
                    return new[] { "MainMenu" };
                case ControllerMapRuleSet.Cutscene:
                    return new[] { "Cutscene" };
                case ControllerMapRuleSet.RestoreWorldInteractCancelRuleSet:
                    return new[] { "WorldInteract", "Cancel" };
                default:
                    return new string[0];
            }
        }

        /// <summary>
        /// None while nothing is pushed.
        /// </summary>
        public ControllerMapRuleSet eActiveRuleSet
        {
            get
            {
                if (m_liEntries.Count == 0)
                {
                    return ControllerMapRuleSet.None;
                }

                Entry best = m_liEntries[0];
                for (int i = 1; i < m_liEntries.Count; i++)
                {
                    if (m_liEntries[i].m_iPriority >= best.m_iPriority)
                    {
                        best = m_liEntries[i];
                    }
                }
                return best.m_eRuleSet;
            }
        }

        public void Push(ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bClearStack)
        {
            if (_bClearStack)
            {
                m_liEntries.Clear();
            }

            m_liEntries.Add(new Entry { m_eRuleSet = _eRuleSet, m_iPriority = _iPriority });
        }

        /// <summary>
        /// Removes the rule set pushed last of that kind, whatever its priority. Returns false
        /// when none was pushed.
        /// </summary>
        public bool bPop(ControllerMapRuleSet _eRuleSet)
        {
            for (int i = m_liEntries.Count - 1; i >= 0; i--)
            {
                if (m_liEntries[i].m_eRuleSet == _eRuleSet)
                {
                    m_liEntries.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
    }
}
