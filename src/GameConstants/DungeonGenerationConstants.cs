/*
 * Stores the starting data for dungeon generation as a ScriptableObject asset: addressable
 * references to the default and intro floor data, a reference to the milestone for tutorial
 * completion, and the stat for dungeon runs started. Each property returns its field unchanged.
 */
using WelroRix.Unity;
using ELLEDEX.PlayerProgression;
using ELLEDEX.StatTrackingSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = nameof(DungeonGenerationConstants), menuName = "GameConstants/DungeonGeneration")]
    public class DungeonGenerationConstants : ScriptableObject
    {
        #region Fields
        /// <summary>
        /// AssetReference holds only an addressable key, so callers must load the floor data
        /// through Addressables before using it.
        /// </summary>
        [SerializeField]
        private AssetReference m_defaultDungeonFloorData;
        [SerializeField]
        private AssetReference m_introDungeonFloorData;
        [SerializeField]
        private AssetGuidProviderReference<ProgressionMilestoneBase_SO> m_tutorialCompletedMilestone;
        [SerializeField]
        private GameplayStat_SO m_dungeonRunsStartedStatSO;
        #endregion

        #region Properties
        public AssetReference DefaultDungeonFloorData => m_defaultDungeonFloorData;
        public AssetReference IntroDungeonFloorData => m_introDungeonFloorData;
        public AssetGuidProviderReference<ProgressionMilestoneBase_SO> TutorialCompletedMilestone => m_tutorialCompletedMilestone;
        public GameplayStat_SO DungeonRunsStartedStatSO => m_dungeonRunsStartedStatSO;
        #endregion
    }
}
