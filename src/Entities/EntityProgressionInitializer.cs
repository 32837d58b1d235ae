/*
 * Prepares player progression data once per load. It waits for PlayerProgressionInitializer to
 * announce that milestones are about to load, then unlocks the spells from the default preset
 * asset and loads the saved stat modifications into a static property that other code reads.
 */
using WelroRix.Extensions;
using WelroRix.Singletons;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

using ELLEDEX.Keywords;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// 
    /// SETS UP PROGRESSION MILESTONE DEPENDENT FEATURES
    /// 
    /// 
    /// </summary>
    public class EntityProgressionInitializer : MonoBehaviour
    {
        /// <summary>
        /// 
        /// STATS
        /// 
        /// </summary>
        public static EntityStatData PlayerStatMods { get; private set; }


        [SerializeField]
        private PlayerSpellData m_playerDefaultSpells;
        
       

        /// <summary>
        /// Called from EntityManager.ClearStatics, and passes the reset on to
        /// PlayerProgressionInitializer.
        /// </summary>
        public static void ClearStatics() {
            PlayerStatMods               = null;

            PlayerProgressionInitializer.ClearStatics();
        }

        void Awake()
        {
            PlayerProgressionInitializer.OnBeforeLoadProgressionMilestones += OnBeforeLoadProgressionMilestones;
        }

        void OnBeforeLoadProgressionMilestones()
        {
            // Unsubscribes first, so the setup runs only once per instance even if the event is
            // raised again.
            PlayerProgressionInitializer.OnBeforeLoadProgressionMilestones -= OnBeforeLoadProgressionMilestones;

            LoadDefaultSpells();
            LoadStatMods();
        }

        private void LoadDefaultSpells()
        {
            for (int i = 0; i < m_playerDefaultSpells.m_arPresets.Length; i++)
            {
                SpellSelectionPreset preset = m_playerDefaultSpells.m_arPresets[i];
                // Each preset is read through four slot indices, and empty or null keys are
                // skipped.
                for (int j = 0; j < 4; j++)
                {
                    string strSpellKey = preset.strGetSpellKey(j);
                    if (string.IsNullOrEmpty(strSpellKey)) continue;

                    // Adds each key through bAddIfNotContains, so spells already in the unlocked
                    // list are not added again.
                    ProgressionSaveData.s_liUnlockedSpells.bAddIfNotContains(strSpellKey);
                }
            }
        }

        /// <summary>
        /// 
        /// STATS
        /// 
        /// </summary>
        private static void LoadStatMods()
        {
            // Loads under a fixed save key and passes a new EntityStatData as the default when
            // nothing is stored.
            PlayerStatMods = SaveLoadManager.Instance.LoadProgressionDataWithKey<EntityStatData>("ActiveStatModifications", new EntityStatData());
        }

       
    }
}
