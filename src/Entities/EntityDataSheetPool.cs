using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Pool asset listing data sheets with min and max counts and optional spawn weights.
    /// </summary>
    [CreateAssetMenu(fileName = "EntityDataSheetPool_", menuName = "Entities/DataSheetPool")]

    public class EntityDataSheetPool : ScriptableObject
    {
        public enum PoolType
        {
            Pool,
            Counted,
            Weighted
            
        }
        
        
        public List<CountedDataSheetPoolEntry> liDataSheetPoolEntries
        {
            get => m_liDataSheetPoolEntries;
        }
        
        public bool bIsWeightedPool
        {
            get => m_ePoolType == PoolType.Weighted;
        }
        
        [SerializeField] private EntityDataSheetPool.PoolType m_ePoolType;

        [SerializeField] private List<CountedDataSheetPoolEntry> m_liDataSheetPoolEntries = new List<CountedDataSheetPoolEntry>();
        
        /// <summary>
        /// This is serialized and is not recomputed from the entries here, so it must match the sum
        /// of the entry weights.
        /// </summary>
        [SerializeField] private int m_iTotalWeight;


        public bool bHasDataSheet(EntityDataSheet _dataSheet)
        {
            foreach (CountedDataSheetPoolEntry dataEntry in liDataSheetPoolEntries)
            {
                if (dataEntry.EntityDataSheet == _dataSheet)
                {
                    return true;
                }
            }

            return false;
        }


        public List<EntityDataSheet> PoolToList()
        {
            List<EntityDataSheet> liEntityDataSheets = new List<EntityDataSheet>();
            
            foreach (CountedDataSheetPoolEntry dataEntry in liDataSheetPoolEntries)
            {
                liEntityDataSheets.Add(dataEntry.EntityDataSheet);
            }

            return liEntityDataSheets;
        }


        /// <summary>
        /// Draws a number from 0 to the total weight, exclusive. Walking the entries from heaviest
        /// down, it returns the first entry whose weight covers what is left. If the stored total
        /// is larger than the real sum, the result can be null.
        /// </summary>
        public EntityDataSheet SelectFromWeightedPool(System.Random _instance = null)
        {
            // Next's upper bound is exclusive, so the total weight itself is never rolled.
            int       randomNumber = (_instance != null ? _instance : new System.Random()).Next(0, m_iTotalWeight);

            //reordering by descending weight to increase bias toward the weighted entries we have in eventpools, entries with high weight value will most probably spawn.
            List<CountedDataSheetPoolEntry> liReorderByWeigth = liDataSheetPoolEntries.OrderByDescending(x => x.iEntryWeight).ToList();
            
            for (int j = 0; j < liReorderByWeigth.Count; j++)
            {
                // Using < means a weight-0 entry is never picked.
                if (randomNumber < liReorderByWeigth[j].iEntryWeight)
                {
                    return liReorderByWeigth[j].EntityDataSheet;
                }

                randomNumber -= liReorderByWeigth[j].iEntryWeight;
            }

            return null;
        }
        
    }

    [Serializable]
    public class CountedDataSheetPoolEntry
    {
        
        public EntityDataSheet EntityDataSheet
        {
            get => m_entityDataSheets;
        }

        public int iMinAmount
        {
            get => m_iMinAmount;
        }

        public int iMaxAmount
        {
            get => m_iMaxAmount;
        }

        public int iEntryWeight
        {
            get => m_iEntryWeight;
        }
        
        [SerializeField] private EntityDataSheet m_entityDataSheets;

        [SerializeField] private int m_iMinAmount;
        [SerializeField] private int m_iMaxAmount;

        /// <summary>
        /// Weights below 0 are blocked in the inspector, so subtracting them never increases the
        /// leftover value.
        /// </summary>
        [SerializeField] [Min(0)] private int m_iEntryWeight;

        private EntityDataSheetPool.PoolType m_ePoolType;
    }
}
