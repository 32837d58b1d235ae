/*
 * Shared base for resource drops. It holds the inspector settings for a fixed or random amount, a
 * static cache of DropConstants, and m_iResourceValue, which each subclass sets to one pickup's
 * value just before copying the drop.
 */
using System;
using WelroRix.Singletons;
using ELLEDEX.Entities;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    [Serializable]
    public class ResourceDropBase : DropBase
    {
        /// <summary>
        /// Static, so a single cache serves every subclass. Each subclass fills it on first use.
        /// </summary>
        protected static DropConstants s_dropConstants;

        [SerializeField] protected bool m_bHasRandomRange;
        [SerializeField] protected int m_iMinResourceAmount;
        [SerializeField] protected int m_iMaxResourceAmount;
        [SerializeField] protected int m_iResourceAmount;

        /// <summary>
        /// Not serialized. It holds the value of one emitted pickup, not the configured amount.
        /// </summary>
        protected int m_iResourceValue;

        public int iResourceAmount => m_iResourceAmount;

        public ResourceDropBase()
        {
        }
        
        public ResourceDropBase(DropEntry.DropType _eDropType, int _iAmount)
        {
            m_eDropType = _eDropType;
            // Sets only the fixed amount, so m_bHasRandomRange stays false and subclasses use
            // m_iResourceAmount.
            SetResourceAmount(_iAmount);
        }
        
        public void SetResourceAmount(int _iResourceAmount)
        {
            m_iResourceAmount = _iResourceAmount;
        }
    }
}
