/*
 * Spawns loot from a DropTable, either at a fixed Transform or at the first active player's visual
 * center. Initialize reuses drops already registered for the parent seed, or derives a child seed
 * from that seed and has the DropManager precompute drops. Initialize must run first for the
 * results to be seeded. OnActivation spawns the precomputed drops. If none were prepared, because
 * Initialize never ran or received a null seed, it determines and spawns drops from the table at
 * activation time.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.Interactables;
using ELLEDEX.DropFramework;
using UnityEngine;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.GenericGameEvents
{
    [System.Serializable]
    public class DropLootGameEvent : GenericGameEventBase
    {
        #region Variables for Inspector Binding

        [SerializeField] private DropTable m_dropTable = null;
        [SerializeField] private Transform m_tDropPosition = null;
        [SerializeField] private bool m_bDropAtPlayer = false;

        #endregion
        /// <summary>
        /// Drops fixed during Initialize. They stay null when Initialize never ran or returned
        /// early on a null seed, and activation then takes the determine-and-spawn branch.
        /// </summary>
        private RuntimeDropDataCollection m_preDeterminedDrops = null;
        private RandomSeedData m_seedData = null;

        #region Properties
        public DropTable DropTable
        {
            get { return m_dropTable;}
        }
        #endregion

        #region Main Methods
        public override void Initialize(GameObject _goEventOwner, RandomSeedData _parentSeed)
        {          
            // Without a parent seed nothing is precomputed, and the owner's name is logged for
            // diagnosis.
            if(_parentSeed == null)
            {
                DebugWriter.AddDebugLine("SEED-DROPLOOT-GAMEEVENT: Initialization of DropLootGameEvent failed, as the parent seed was null. Interactable: " + _goEventOwner.name);
                return;
            }
            
            // If the drops for the parent interactable are already determined, there is no need to generate new drops.
            if (DropManager.Instance.bTryGetPreterminedDrops(_parentSeed, out m_preDeterminedDrops))
            {
                DebugWriter.AddDebugLine($"SEED-DROPLOOT-GAMEEVENT: Initialized DropLootGameEvent. Pretermined Drops were detected! Interactable: {_goEventOwner.name}, Seed: {_parentSeed.iSeed} / {_parentSeed.strSeedVisual}");
            }
            else
            {
                // Create own seed that is based on the seed of the parent interactable.
                m_seedData = new RandomSeedData(_parentSeed.RandomInstance.Next(), _parentSeed.strSeedVisual);
                DebugWriter.AddDebugLine($"SEED-DROPLOOT-GAMEEVENT: Initialized DropLootGameEvent of Owner {_goEventOwner.name} with Seed {m_seedData.iSeed} / {m_seedData.strSeedVisual}");

                m_preDeterminedDrops = DropManager.Instance.DetermineDrops(m_dropTable, m_seedData);
            }
        }

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_preDeterminedDrops != null)
            {
                // When m_bDropAtPlayer is true it takes precedence, and m_tDropPosition is only
                // read when that flag is false.
                DropManager.Instance.SpawnDrops(m_preDeterminedDrops, m_bDropAtPlayer ? v3GetPlayerPosition() : m_tDropPosition.position);
            }
            else
            {
                DropManager.Instance.DetermineAndSpawnDrops(m_dropTable, m_bDropAtPlayer ? v3GetPlayerPosition() : m_tDropPosition.position);
            }
        }

        private void ClearDropTransform()
        {
            if (m_bDropAtPlayer)
            {
                m_tDropPosition = null;
            }
        }
        
        private Vector3 v3GetPlayerPosition()
        {
            // Uses index 0, so in co-op the loot lands at the first active player only.
            return EntityManager.Instance.liActivePlayerEntities[0].tVisualCenterAnchor.position;
        }
        #endregion Main Methods
    }
}
