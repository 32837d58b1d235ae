/*
 * Gathers the faction progression milestone assets: four area-unlocked milestones and three
 * feature-used milestones, with no feature-used entry for a fourth faction. Each reference is set
 * in the inspector and returned as is by its property, and GameConstants exposes this asset
 * through its ProgressionMilestoneConstants property.
 */
using ELLEDEX.PlayerProgression;

using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "ProgressionMilestoneConstants", menuName = "GameConstants/ProgressionMilestones")]
    public class ProgressionMilestoneConstants : ScriptableObject
    {
        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction1AreaUnlocked = null;

        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction2AreaUnlocked = null;

        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction3AreaUnlocked = null;

        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction4AreaUnlocked = null;

        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction1FeatureUsed = null;

        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction2FeatureUsed = null;

        [SerializeField]
        private ProgressionMilestoneBase_SO m_faction3FeatureUsed = null;

        /// <summary>
        /// Properties hand back the milestone assets themselves; an unassigned slot reads as null.
        /// </summary>
        public ProgressionMilestoneBase_SO Faction1AreaUnlocked => m_faction1AreaUnlocked;

        public ProgressionMilestoneBase_SO Faction2AreaUnlocked => m_faction2AreaUnlocked;

        public ProgressionMilestoneBase_SO Faction3AreaUnlocked => m_faction3AreaUnlocked;

        public ProgressionMilestoneBase_SO Faction4AreaUnlocked => m_faction4AreaUnlocked;

        public ProgressionMilestoneBase_SO Faction1FeatureUsed => m_faction1FeatureUsed;

        public ProgressionMilestoneBase_SO Faction2FeatureUsed => m_faction2FeatureUsed;

        public ProgressionMilestoneBase_SO Faction3FeatureUsed => m_faction3FeatureUsed;
    }
}
