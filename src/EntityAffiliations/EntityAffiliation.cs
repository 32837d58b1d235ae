/*
 * Stores a disposition for every unordered pair of affiliations in one serialized two-dimensional
 * array and answers lookups in either argument order. It also offers two independent checks of
 * whether a disposition preset includes a disposition: one through a bit test, one through
 * explicit cases.
 */
using ELLEDEX.Entities;
using static ELLEDEX.Entities.EntityDataEnums;
using WelroRix.Maths;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.EntityAffiliations
{
    [CreateAssetMenu(fileName = "EntityAffiliations", menuName = "GameConstants/EntityAffiliations")]
    public class EntityAffiliation : SerializedScriptableObject
    {
        [OdinSerialize, HideInInspector]
        Disposition[,] m_arAffiliationDispositions;

        /// <summary>
        /// -1 marks "not computed yet"; the enum count is read once on first use and cached for all
        /// instances.
        /// </summary>
        static int s_iAffiliations = -1;
        static int iAffiliations
        {
            get
            {
                if (s_iAffiliations == -1)
                {
                    s_iAffiliations = Enum.GetValues(typeof(Affiliation)).Length;
                }

                return s_iAffiliations;
            }
        }

        /// <summary>
        /// Passes the preset and disposition as integers to MathHelper.bBitSet, unlike
        /// bDispositionPresetHasFlag below, which decides by explicit cases.
        /// </summary>
        public static bool bDispositionPresetContains(DispositionPreset _ePreset, Disposition _eDisposition)
        {
            return MathHelper.bBitSet((int)_ePreset, (int)_eDisposition);
        }

        public Disposition eGetDisposition(Affiliation _eAffiliationA, Affiliation _eAffiliationB)
        {
            int iX, iY;
            // The index mapping is symmetric, so (A, B) and (B, A) read the same cell.
            GetArrayIndicesForAffiliationPair(_eAffiliationA, _eAffiliationB, out iX, out iY);
            return m_arAffiliationDispositions[iX, iY];
        }

        void GetArrayIndicesForAffiliationPair(Affiliation _eAffiliationA, Affiliation _eAffiliationB, out int _iX, out int _iY)
        {
            int iAffiliationA       = (int)_eAffiliationA;
            int iAffiliationB       = (int)_eAffiliationB;
            bool bAffiliationAIsMax = (iAffiliationA >= iAffiliationB);
            // The larger value picks the row, counted down from the last affiliation; the smaller
            // one picks the column. With 4 affiliations, the pair (1, 3) or (3, 1) gives X = 4 - 1
            // - 3 = 0 and Y = 1. Indices stay inside the array only while the enum values run from
            // 0 to count - 1.
            _iX                     = iAffiliations - 1 - (bAffiliationAIsMax ? iAffiliationA : iAffiliationB);
            _iY                     = (bAffiliationAIsMax ? iAffiliationB : iAffiliationA);
        }
    }

    public static class EntityDispositionHelper
    {
        public static bool bDispositionPresetHasFlag(this DispositionPreset _ePreset, Disposition _eFlag)
        {
            switch (_ePreset)
            {
                // All matches every disposition; any preset without a case here falls through to
                // false.
                case DispositionPreset.All:
                    return true;

                case DispositionPreset.Friendly:
                    return (_eFlag == Disposition.Friendly);

                case DispositionPreset.Hostile:
                    return (_eFlag == Disposition.Hostile);

                case DispositionPreset.HostileAndNeutral:
                    return (_eFlag == Disposition.Hostile) || (_eFlag == Disposition.Neutral);

                case DispositionPreset.Neutral:
                    return (_eFlag == Disposition.Neutral);
            }

            return false;
        }
    }
}
