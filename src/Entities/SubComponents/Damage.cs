/*
 * Sorts the nine damage types into three families of three, carries one damage payload struct, and
 * caches how many damage types exist. iDamageTypes reads 0 until InitDamageTypes has run. The
 * damage types are an enum nested in this class.
 */
using System;

using static ELLEDEX.Entities.SubComponents.EntityHealth;

namespace ELLEDEX.Entities.SubComponents
{
    public static class Damage
    {
        public static int iDamageTypes { get; private set; }

        /// <summary>
        /// The enum is counted through reflection only while the cached value is still 0, so later
        /// calls do no work. With the nine members below, the value stored is 9.
        /// </summary>
        public static void InitDamageTypes()
        {
            if (iDamageTypes == 0)
            {
                iDamageTypes = Enum.GetValues(typeof(DamageType)).Length;
            }
        }

        /// <summary>
        /// Each family check tests exactly three members, so every type falls in exactly one
        /// family: Physical/Material/Mental, Heat/Cold/Flux or Arcane/Radiant/Occult.
        /// </summary>
        public static bool bIsMundane(DamageType _eDamageType)
        {
            return _eDamageType == DamageType.Physical || _eDamageType == DamageType.Material || _eDamageType == DamageType.Mental;
        }

        public static bool bIsElemental(DamageType _eDamageType)
        {
            return _eDamageType == DamageType.Heat || _eDamageType == DamageType.Cold || _eDamageType == DamageType.Flux;
        }

        public static bool bIsMagical(DamageType _eDamageType)
        {
            return _eDamageType == DamageType.Arcane || _eDamageType == DamageType.Radiant || _eDamageType == DamageType.Occult;
        }

        public enum DamageType
        {
            Physical,
            Material,
            Mental,
            Heat,
            Cold,
            Flux,
            Arcane,
            Radiant,
            Occult
        }

        [Serializable]
        public struct DamageData
        {
            public float m_fDamage;
            public DamageType m_eDamageType;
            public HealthType m_eHealthType;

            /// <summary>
            /// A new payload starts at zero damage of type Physical; only the health type comes
            /// from the caller.
            /// </summary>
            public DamageData(HealthType _eHealthType)
            {
                m_fDamage = 0;
                m_eDamageType = DamageType.Physical;
                m_eHealthType = _eHealthType;
            }
        }
    }
}
