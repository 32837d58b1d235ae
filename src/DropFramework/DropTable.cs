/*
 * Asset types for drop tables. A DropTable holds a list of DropEntryPool, and each pool pairs its
 * drop entries with a progression milestone condition list. Both types only store and expose this
 * data.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.DropFramework;
using ELLEDEX.PlayerProgression.Conditions;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.DropFramework
{
    [CreateAssetMenu(fileName = "DropTable_", menuName = "DropFramework/DropTable")]
    public class DropTable : ScriptableObject
    {
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the old field name still load into this
        /// list.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("m_liDropEntryLists")]
        private List<DropEntryPool> m_liDropPools = new List<DropEntryPool>();
        
        public List<DropEntryPool> liDropPools => m_liDropPools;
    }

    [Serializable]
    public class DropEntryPool
    {
        /// <summary>
        /// Unlike the condition list, the entry list is not created up front, so it stays null
        /// until serialized data fills it.
        /// </summary>
        [SerializeField] private List<DropEntry> m_liDropEntries = null;
        [SerializeField] private ProgressionMilestoneDataConditionList m_liDropEntryPoolCondition = new ProgressionMilestoneDataConditionList();

        public ProgressionMilestoneDataConditionList liDropEntryPoolCondition => m_liDropEntryPoolCondition;
        public List<DropEntry> liDropEntries => m_liDropEntries;
    }
}
