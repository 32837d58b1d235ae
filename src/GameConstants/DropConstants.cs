/*
 * Holds designer-set drop and loot tuning as a ScriptableObject asset created from the
 * GameConstants/Drop menu. It covers pitch limits and step sizes for drop and loot sounds, ranges
 * for launch forces, an exploit reward table with its damage threshold, a currency cap, and a
 * DropInformation entry for each kind of drop. Properties hand these values out read-only, and no
 * member writes to the fields. The four lookup methods take a DropEntry.DropType, pick one
 * representative entry for it, and return that entry's sprite, drop clip, loot clip or pitching
 * flag, so callers never choose between the sized experience and currency entries themselves.
 */
using ELLEDEX.DropFramework;
using ELLEDEX.Audio;


using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "DropConstants", menuName = "GameConstants/Drop")]
    public class DropConstants : ScriptableObject
    {
        #region Fields

        /// <summary>
        /// Upper pitch limit for drop sounds. Min(1) only stops the inspector from going below 1,
        /// and the getter returns the value unscaled, so the caller decides whether it is read as a
        /// factor or as a percentage.
        /// </summary>
        [SerializeField]
        [Min(1)]
        [Tooltip("Max Pitch in percentage, i.e. 1.5 = 150%. That means, a standard pitch of 1 will max. reach 1.5")]
        private float m_fDropMaxPitchInPercentage = 150;
        /// <summary>
        /// Drop table paired with the exploit damage threshold below; this asset only stores both
        /// and exposes them.
        /// </summary>
        [SerializeField]
        private DropTable m_exploitRewardDropTable;
        [SerializeField]
        private float m_fExploitDamageThreshhold = 0;
        /// <summary>
        /// Number of drops at which drop sounds reach their maximum pitch; both this and the
        /// threshold above start at 0 on a new asset.
        /// </summary>
        [SerializeField]
        private float m_fDropAmountForMaxPitch = 0;
        /// <summary>
        /// Loot counterpart of the drop pitch limit, with the same inspector lower bound of 1.
        /// </summary>
        [SerializeField]
        [Min(1)]
        [Tooltip("Max Pitch in percentage, i.e. 1.5 = 150%. That means, a standard pitch of 1 will max. reach 1.5")]
        private float m_fLootMaxPitchInPercentage;
        /// <summary>
        /// Loot pitch tuning: the pickup count for maximum pitch, a reset delay and a per-pickup
        /// step, all passed on as stored; nothing here clamps them or relates them to each other.
        /// </summary>
        [SerializeField]
        private float m_fLootAmountForMaxPitch = 0;
        [SerializeField]
        private float m_fLootPitchResetTimer = 0;
        [SerializeField]
        private float m_fPitchIncreasePerLoot;

        /// <summary>
        /// Ranges for the horizontal and vertical force given to spawned drops; nothing here checks
        /// that each minimum stays at or below its maximum.
        /// </summary>
        [SerializeField]
        private float m_fMinHorizontalForce = 0;
        [SerializeField]
        private float m_fMaxHorizontalForce = 0;
        [SerializeField]
        private float m_fMinVerticalForce = 0;
        [SerializeField]
        private float m_fMaxVerticalForce = 0;

        /// <summary>
        /// Per-kind drop data: health and shield health have one entry each, experience and
        /// currency four sized entries each, artifacts a generic and a unique entry, and spell and
        /// consumable one each.
        /// </summary>
        [SerializeField]
        private DropInformation m_health;
        [SerializeField]
        private DropInformation m_shieldHealth;
        [SerializeField]
        private DropInformation m_smallExperience;
        [SerializeField]
        private DropInformation m_mediumExperience;
        [SerializeField]
        private DropInformation m_largeExperience;
        [SerializeField]
        private DropInformation m_hugeExperience;
        /// <summary>
        /// Currency drop cap, exposed as is through iCurrencyDropCap; no code here applies it.
        /// </summary>
        [SerializeField]
        private int m_iCurrencyDropCap;
        [SerializeField]
        private DropInformation m_smallCurrency;
        [SerializeField]
        private DropInformation m_mediumCurrency;
        [SerializeField]
        private DropInformation m_largeCurrency;
        [SerializeField]
        private DropInformation m_hugeCurrency;
        /// <summary>
        /// FormerlySerializedAs makes Unity load values saved under the name m_artifact into this
        /// field, so assets serialized with that name still fill it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_artifact")]
        private DropInformation m_genericArtifact;
        [SerializeField]
        private DropInformation m_uniqueArtifact;
        [SerializeField]
        private DropInformation m_spell;
        [SerializeField]
        private DropInformation m_consumable;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Every property is a getter over a private field with no setter, so runtime code can read
        /// the asset's tuning but cannot change it through this class.
        /// </summary>
        public DropTable ExploitRewardDropTable
        {
            get { return m_exploitRewardDropTable; }
        }

        public float fExploitDamageThreshhold
        {
            get { return m_fExploitDamageThreshhold; }
        }
        public float fDropMaxPitchInPercentage
        {
            get { return m_fDropMaxPitchInPercentage; }
        }
        public float fDropAmountForMaxPitch
        {
            get { return m_fDropAmountForMaxPitch; }
        }
        public float fLootMaxPitchInPercentage
        {
            get { return m_fLootMaxPitchInPercentage; }
        }
        public float fLootAmountForMaxPitch
        {
            get { return m_fLootAmountForMaxPitch; }
        }
        public float fLootPitchResetTimer
        {
            get { return m_fLootPitchResetTimer; }
        }

        public float fPitchIncreasePerLoot
        {
            get { return m_fPitchIncreasePerLoot; }
        }

        public float fMinHorizontalForce
        {
            get { return m_fMinHorizontalForce; }
        }
        public float fMaxHorizontalForce
        {
            get { return m_fMaxHorizontalForce; }
        }
        public float fMinVerticalForce
        {
            get { return m_fMinVerticalForce; }
        }
        public float fMaxVerticalForce
        {
            get { return m_fMaxVerticalForce; }
        }

        public DropInformation Health
        {
            get { return m_health; }
        }
        public DropInformation ShieldHealth
        {
            get { return m_shieldHealth; }
        }
        public DropInformation SmallExperience
        {
            get { return m_smallExperience; }
        }
        public DropInformation MediumExperience
        {
            get { return m_mediumExperience; }
        }
        public DropInformation LargeExperience
        {
            get { return m_largeExperience; }
        }
        public DropInformation HugeExperience
        {
            get { return m_hugeExperience; }
        }
        public int iCurrencyDropCap
        {
            get { return m_iCurrencyDropCap; }
        }
        public DropInformation SmallCurrency
        {
            get { return m_smallCurrency; }
        }
        public DropInformation MediumCurrency
        {
            get { return m_mediumCurrency; }
        }
        public DropInformation LargeCurrency
        {
            get { return m_largeCurrency; }
        }
        public DropInformation HugeCurrency
        {
            get { return m_hugeCurrency; }
        }
        public DropInformation GenericArtifact
        {
            get { return m_genericArtifact; }
        }
        public DropInformation UniqueArtifact
        {
            get { return m_uniqueArtifact; }
        }
        public DropInformation Spell
        {
            get { return m_spell; }
        }
        public DropInformation Consumable
        {
            get { return m_consumable; }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Maps a drop type to the entry whose sprite represents it. Experience and Currency use
        /// the medium-sized entries, and Artifact uses the unique artifact, unlike the audio and
        /// pitch lookups, which use the generic artifact. Any type without a case returns null.
        /// </summary>
        public Sprite GetResourceSprite(DropEntry.DropType _eDropType)
        {
            switch (_eDropType)
            {
                case (DropEntry.DropType.Health):
                    return m_health.Sprite;
                case (DropEntry.DropType.Experience):
                    return m_mediumExperience.Sprite;
                case (DropEntry.DropType.Currency):
                    return m_mediumCurrency.Sprite;
                case (DropEntry.DropType.Artifact):
                    return m_uniqueArtifact.Sprite;
                case (DropEntry.DropType.Spell):
                    return m_spell.Sprite;
                case (DropEntry.DropType.Consumable):
                    return m_consumable.Sprite;
                case (DropEntry.DropType.ShieldHealth):
                    return m_shieldHealth.Sprite;
                default: return null;
            }
        }
        /// <summary>
        /// Returns the sound for a drop of this type spawning. For example, Currency yields
        /// m_mediumCurrency.SfxOnDrop whatever the size of the actual drop. Unmapped types return
        /// null, so callers must handle a missing clip.
        /// </summary>
        public AudioClipData GetDropAudioClip(DropEntry.DropType _eDropType)
        {
            switch (_eDropType)
            {
                case (DropEntry.DropType.Health):
                    return m_health.SfxOnDrop;
                case (DropEntry.DropType.Experience):
                    return m_mediumExperience.SfxOnDrop;
                case (DropEntry.DropType.Currency):
                    return m_mediumCurrency.SfxOnDrop;
                case (DropEntry.DropType.Artifact):
                    return m_genericArtifact.SfxOnDrop;
                case (DropEntry.DropType.Spell):
                    return m_spell.SfxOnDrop;
                case (DropEntry.DropType.Consumable):
                    return m_consumable.SfxOnDrop;
                case (DropEntry.DropType.ShieldHealth):
                    return m_shieldHealth.SfxOnDrop;
                default: return null;
            }
        }
        /// <summary>
        /// Same type-to-entry mapping as GetDropAudioClip, but returns the pickup sound; Artifact
        /// again reads the generic artifact entry.
        /// </summary>
        public AudioClipData GetLootAudioClip(DropEntry.DropType _eDropType)
        {
            switch (_eDropType)
            {
                case (DropEntry.DropType.Health):
                    return m_health.SfxOnLoot;
                case (DropEntry.DropType.Experience):
                    return m_mediumExperience.SfxOnLoot;
                case (DropEntry.DropType.Currency):
                    return m_mediumCurrency.SfxOnLoot;
                case (DropEntry.DropType.Artifact):
                    return m_genericArtifact.SfxOnLoot;
                case (DropEntry.DropType.Spell):
                    return m_spell.SfxOnLoot;
                case (DropEntry.DropType.Consumable):
                    return m_consumable.SfxOnLoot;
                case (DropEntry.DropType.ShieldHealth):
                    return m_shieldHealth.SfxOnLoot;
                default: return null;
            }
        }

        /// <summary>
        /// Reports whether the entry for this type opts out of count-based pitching. The default
        /// case returns false, so any unmapped type is treated as pitchable.
        /// </summary>
        public bool bIsPitchingDisabled(DropEntry.DropType _eDropType)
        {
            switch (_eDropType)
            {
                case (DropEntry.DropType.Health):
                    return m_health.bDisablePitching;
                case (DropEntry.DropType.Experience):
                    return m_mediumExperience.bDisablePitching;
                case (DropEntry.DropType.Currency):
                    return m_mediumCurrency.bDisablePitching;
                case (DropEntry.DropType.Artifact):
                    return m_genericArtifact.bDisablePitching;
                case (DropEntry.DropType.Spell):
                    return m_spell.bDisablePitching;
                case (DropEntry.DropType.Consumable):
                    return m_consumable.bDisablePitching;
                case (DropEntry.DropType.ShieldHealth):
                    return m_shieldHealth.bDisablePitching;
                default: return false;
            }
        }


        /// <summary>
        /// Serializable bundle of what one kind of drop needs: its type, a pitching opt-out, an
        /// icon, an amount, a drop object and three sound clips. Unity serializes it inline inside
        /// the outer asset, and all of its data is read-only through getters.
        /// </summary>
        [System.Serializable]
        public class DropInformation
        {
            /// <summary>
            /// Type of this entry. Only bIsResource reads it; the outer lookups select entries by
            /// field and ignore this value.
            /// </summary>
            [SerializeField]
            private DropEntry.DropType m_eDropType;
            [SerializeField]
            [Tooltip("If true, drop and loot sfx will not be pitched according to the number of drops and the number of pick ups by the player.")]
            private bool m_bDisablePitching;
            [SerializeField]
            private Sprite m_sprite;
            /// <summary>
            /// Amount carried by this entry, returned unchanged by iAmount.
            /// </summary>
            [SerializeField]
            private int m_iAmount;
            [SerializeField]
            private DropObject p_dropObject;
            [SerializeField]
            private AudioClipData m_sfxOnDrop;
            [SerializeField]
            private AudioClipData m_sfxOnLoot;
            /// <summary>
            /// Swap sound. None of the outer lookup methods read it, so it is reached only through
            /// SfxOnSwap.
            /// </summary>
            [SerializeField]
            private AudioClipData m_sfxOnSwap;

            public bool bDisablePitching { get { return m_bDisablePitching; } }
            public Sprite Sprite { get { return m_sprite; } }
            public int iAmount { get { return m_iAmount; } }
            public DropObject DropObject { get { return p_dropObject; } }
            public AudioClipData SfxOnDrop { get { return m_sfxOnDrop; } }
            public AudioClipData SfxOnLoot { get { return m_sfxOnLoot; } }
            public AudioClipData SfxOnSwap { get { return m_sfxOnSwap; } }
            /// <summary>
            /// True for Health, Experience, Currency and ShieldHealth, and false for Artifact,
            /// Spell, Consumable and any other value; being private, it is visible only inside
            /// DropInformation.
            /// </summary>
            private bool bIsResource => m_eDropType == DropEntry.DropType.Health || m_eDropType == DropEntry.DropType.Experience || m_eDropType == DropEntry.DropType.Currency || m_eDropType == DropEntry.DropType.ShieldHealth;
        }
        #endregion Methods
    }
}
