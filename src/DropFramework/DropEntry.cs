/*
 * Pairs a drop type with the DropBase that defines the drop, for use as an element of drop tables
 * and pools.
 */
using WelroRix.Unity.OdinInspector;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    [System.Serializable]
    public class DropEntry
    {
        public DropEntry(DropBase _dropBase, DropType _eDropType)
        {
            m_eDropType = _eDropType;
            m_dropBase = _dropBase;
        }

        public enum DropType { Health, Experience, Currency, Artifact, Spell, Consumable, ShieldHealth}

        #region Variables

        [SerializeField] private DropType m_eDropType;

        /// <summary>
        /// SerializeReference lets Unity store any DropBase subclass here by reference, not just
        /// the base fields.
        /// </summary>
        [SerializeReference]
        private DropBase m_dropBase;

        #endregion

        #region Properties

        public DropType eDropType { get => m_eDropType; }
        public DropBase DropBase { get => m_dropBase; }

        #endregion
    }
}
