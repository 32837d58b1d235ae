/*
 * Supplies the colors, highlight profiles and flash timings used to mark entities visually, stored
 * as a ScriptableObject asset. Flash durations and flash colors are read through properties.
 * Outline colors, highlight profiles and lock-flash colors are private and reached only through
 * three methods. One method picks a HighlightPlus profile by affiliation and lock state, one
 * resolves a single outline color from both players' targeting states, and one picks a lock-flash
 * color by player index.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "EntityConstants", menuName = "GameConstants/Visual")]
    public class EntityVisualConstants : ScriptableObject
    {
        #region Fields
        /// <summary>
        /// ColorUsage(true, true) gives the inspector an alpha channel and an HDR picker, so
        /// intensities above 1 are allowed. Outline colors come in default and locked pairs for
        /// player one, player two and both players.
        /// </summary>
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetingOutlineColorDefaultP1 = Color.blue;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetingOutlineColorLockedP1 = Color.blue;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetingOutlineColorDefaultP2 = Color.red;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetingOutlineColorLockedP2 = Color.red;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetingOutlineColorDefaultAllPlayers = Color.white;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetingOutlineColorLockedAllPlayers = Color.white;
        /// <summary>
        /// Highlight profiles come in default and locked pairs for the player, enemy, neutral and
        /// puzzle affiliations; the player pair also serves any affiliation without its own case.
        /// </summary>
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfilePlayerDefault;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfilePlayerLocked;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfileEnemyDefault;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfileEnemyLocked;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfileNeutralDefault;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfileNeutralLocked;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfilePuzzleDefault;
        [SerializeField]
        private HighlightPlus.HighlightProfile m_entityHighlightProfilePuzzleLocked;
        /// <summary>
        /// Length of the flash on target lock, 0.33 by default like the other flash durations
        /// below; the unit depends on the code that reads it.
        /// </summary>
        [SerializeField]
        private float m_fPlayerTargetLockFlashDuration = 0.33f;
        /// <summary>
        /// Lock-flash colors for each player; both start as blue on a new asset.
        /// </summary>
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetLockFlashColorP1 = Color.blue;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_targetLockFlashColorP2 = Color.blue;

        /// <summary>
        /// Space only adds inspector spacing between the flash groups.
        /// </summary>
        [Space]
        [SerializeField]
        private float m_fDamageFlashDuration = 0.33f;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_visualFlashDamageColor = Color.white;

        [Space]
        [SerializeField]
        private float m_fOnHostileVisibleFlashDuration = 0.33f;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_visualFlashOnVisibleColor = Color.red;

        [Space]
        [SerializeField]
        private float m_fHostileAttackFlashDuration = 0.33f;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color m_visualFlashHostileAttackColor = Color.red;
        #endregion Fields

        #region Properties
        public float fPlayerTargetLockFlashDuration => m_fPlayerTargetLockFlashDuration;
        public float fDamageFlashDuration => m_fDamageFlashDuration;

        public Color VisualFlashDamageColor => m_visualFlashDamageColor;
        public float fOnHostileVisibleFlashDuration => m_fOnHostileVisibleFlashDuration;
        public Color VisualFlashHostileAttackColor => m_visualFlashHostileAttackColor;
        public float fHostileAttackFlashDuration => m_fHostileAttackFlashDuration;
        public Color VisualFlashOnVisibleColor => m_visualFlashOnVisibleColor;
        #endregion

        #region Methods
        /// <summary>
        /// Chooses the locked or default profile for the affiliation; for example, Neutral with
        /// _bTargetLocked true returns m_entityHighlightProfileNeutralLocked. Player and any
        /// unlisted value fall to the default branch and get the player profiles.
        /// </summary>
        public HighlightPlus.HighlightProfile GetEntityHighlightProfile(EntityDataEnums.Affiliation _eAffiliation, bool _bTargetLocked)
        {
            switch (_eAffiliation)
            {
                case EntityDataEnums.Affiliation.Enemy:
                    return _bTargetLocked ? m_entityHighlightProfileEnemyLocked : m_entityHighlightProfileEnemyDefault;
                case EntityDataEnums.Affiliation.Neutral:
                    return _bTargetLocked ? m_entityHighlightProfileNeutralLocked : m_entityHighlightProfileNeutralDefault;
                case EntityDataEnums.Affiliation.Puzzle:
                    return _bTargetLocked ? m_entityHighlightProfilePuzzleLocked : m_entityHighlightProfilePuzzleDefault;
                default:
                    return _bTargetLocked ? m_entityHighlightProfilePlayerLocked : m_entityHighlightProfilePlayerDefault;
            }
        }

        /// <summary>
        /// Resolves one outline color from both players' states by tiers, checked in the order
        /// HardLock, StaticSoftLock, SoftLock, HiddenSoftLock, and the first tier either player is
        /// in wins. Within a tier, both players give the all-players color, only player one gives
        /// the P1 color, and only player two gives the P2 color. Example: P1 SoftLock with P2
        /// HardLock returns m_targetingOutlineColorLockedP2, and P1 StaticSoftLock with P2 SoftLock
        /// returns the P1 default color, not the shared one.
        /// </summary>
        public Color GetPlayerTargetingOutlineColor(PlayerTargetingData.TargetingState _eTargetingStateP1, PlayerTargetingData.TargetingState _eTargetingStateP2)
        {
            // Only the HardLock tier uses the locked colors; every softer tier below shares the
            // default colors.
            if (_eTargetingStateP1 == PlayerTargetingData.TargetingState.HardLock)
            {
                if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.HardLock)
                {
                    return m_targetingOutlineColorLockedAllPlayers;
                }
                return m_targetingOutlineColorLockedP1;
            }
            if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.HardLock)
            {
                return m_targetingOutlineColorLockedP2;
            }
            if (_eTargetingStateP1 == PlayerTargetingData.TargetingState.StaticSoftLock)
            {
                if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.StaticSoftLock)
                {
                    return m_targetingOutlineColorDefaultAllPlayers;
                }
                return m_targetingOutlineColorDefaultP1;
            }
            if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.StaticSoftLock)
            {
                return m_targetingOutlineColorDefaultP2;
            }
            if (_eTargetingStateP1 == PlayerTargetingData.TargetingState.SoftLock)
            {
                if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.SoftLock)
                {
                    return m_targetingOutlineColorDefaultAllPlayers;
                }
                return m_targetingOutlineColorDefaultP1;
            }
            if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.SoftLock)
            {
                return m_targetingOutlineColorDefaultP2;
            }
            if (_eTargetingStateP1 == PlayerTargetingData.TargetingState.HiddenSoftLock)
            {
                if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.HiddenSoftLock)
                {
                    return m_targetingOutlineColorDefaultAllPlayers;
                }
                return m_targetingOutlineColorDefaultP1;
            }
            if (_eTargetingStateP2 == PlayerTargetingData.TargetingState.HiddenSoftLock)
            {
                return m_targetingOutlineColorDefaultP2;
            }

            // Neither player is in any listed state, so a fully transparent color is returned.
            return Color.clear;
        }
        /// <summary>
        /// Index 0 gives player one's color; any other value, including 1 or a negative number,
        /// gives player two's.
        /// </summary>
        public Color GetPlayerTargetLockFlashColor(int _iPlayer)
        {
            return _iPlayer == 0 ? m_targetLockFlashColorP1 : m_targetLockFlashColorP2;
        }
        #endregion
    }
}
