/*
 * An editor-created asset holding entity-wide tuning values: ground offsets, physics layer masks,
 * collision settings, shield and mana limits, mana tick values, weights and size, kill-zone
 * respawn data, effect groups for defeat and revive, movement modifiers, starting experience and a
 * fallback display-data reference. Most fields are private serialized values exposed through
 * read-only properties. Two methods map enums onto these values. GetStaticEntityLayer turns a
 * static layer kind into a LayerMask. fGetMovementModifier turns an ability movement option into a
 * speed multiplier. Other code reads the asset through the GameConstants singleton; EntityCursor,
 * for example, uses FloorLayer for its ground raycast.
 */
using WelroRix.Unity;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.EntityDataEnums;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "EntityConstants", menuName = "GameConstants/Entities")]
    public class EntityConstants : ScriptableObject
    {
        [SerializeField] private float m_fAirborneGroundOffset = 1.25f;
        public float fAirborneGroundOffset => m_fAirborneGroundOffset;

        [SerializeField] private float m_fTelekinesisGroundOffset = 0.1f;
        public float fTelekinesisGroundOffset => m_fTelekinesisGroundOffset;

        [SerializeField] private LayerMask m_airborneGroundLayerMask;
        public LayerMask AirborneGroundLayerMask => m_airborneGroundLayerMask;

        /// <summary>
        /// The floor mask used by ground raycasts, and also the fallback of GetStaticEntityLayer
        /// for unlisted layer kinds.
        /// </summary>
        [SerializeField] private LayerMask m_floorLayer;
        public LayerMask FloorLayer => m_floorLayer;

        [SerializeField] private LayerMask m_obstacleLayer;
        public LayerMask ObstacleLayer => m_obstacleLayer;

        [SerializeField] private LayerMask m_wallLayer;
        public LayerMask WallLayer => m_wallLayer;

        [SerializeField] private LayerMask m_groundedLayer;
        public LayerMask GroundedLayer => m_groundedLayer;

        [SerializeField] private LayerMask m_railingLayer;
        public LayerMask RailingLayer => m_railingLayer;

        [SerializeField] private LayerMask m_airborneLayer;
        public LayerMask AirborneLayer => m_airborneLayer;

        [SerializeField] private LayerMask m_immaterialLayer;
        public LayerMask ImmaterialLayer => m_immaterialLayer;

        [SerializeField] private LayerMask m_abilityAreaLayer;
        public LayerMask AbilityAreaLayer => m_abilityAreaLayer;

        /// <summary>
        /// The low and high collision settings are exposed under names ending in Data rather than
        /// Settings.
        /// </summary>
        [SerializeField] private EntityCollisionSettings m_lowCollisionSettings;
        public EntityCollisionSettings LowCollisionData => m_lowCollisionSettings;

        [SerializeField] private EntityCollisionSettings m_highCollisionSettings;
        public EntityCollisionSettings HighCollisionData => m_highCollisionSettings;

        [SerializeField] private float m_fAirborneSmoothTime = 0.25f;

        public float fAirborneSmoothTime => m_fAirborneSmoothTime;

        [SerializeField] private int m_iMaxShieldHealth = 6;

        public int iMaxShieldHealth => m_iMaxShieldHealth;

        [SerializeField, Tooltip("The maximum amount of Resource an Entity can have.")] private int m_iMaxMana = 300;

        public int iMaxMana => m_iMaxMana;

        [SerializeField, Tooltip("The rate at which Resource reduction ticks in seconds.")] private float m_fManaGainTickRate = 0.06f;

        public float fManaGainTickRate => m_fManaGainTickRate;

        [SerializeField, Tooltip("The amount of Resource to reduce per tick.")] private int m_iManaGainPerTick = 9;

        /// <summary>
        /// Exposes m_iManaGainPerTick under a recovery name; both describe the same per-tick
        /// amount.
        /// </summary>
        public int iManaRecoveryPerTick => m_iManaGainPerTick;

        /// <summary>
        /// With the defaults, 9 / 0.06 gives 150 per second. The division is floating point, so a
        /// tick rate of 0 yields infinity instead of throwing.
        /// </summary>
        private float fManaGainPerSecond => m_iManaGainPerTick / m_fManaGainTickRate;

        /// <summary>
        /// With the default of 10 ticks at 0.06 seconds each, this is a pause of about 0.6 seconds.
        /// </summary>
        [SerializeField, Tooltip("The amount of ticks to not reduce Resource after gaining some.")] private int m_iSkipReductionTicksAfterManaGain = 10;

        public int iSkipReductionTicksAfterManaGain => m_iSkipReductionTicksAfterManaGain;

        /// <summary>
        /// An array whose contents come entirely from the asset; it may be null or empty if never
        /// set.
        /// </summary>
        [SerializeField] private EntityWeight[] m_arWeights;

        public EntityWeight[] arWeights => m_arWeights;

        [SerializeField] private EntitySize m_entitySize;

        public EntitySize EntitySize => m_entitySize;

        [SerializeField, Tooltip("The offset away from the KillZone an Entity is spawned at when falling into one.")] private float m_fKillZoneRespawnOffset = 1f;

        public float fKillZoneRespawnOffset => m_fKillZoneRespawnOffset;

        [SerializeField] private EntityEffectGroup m_killZoneRespawnEffectGroup;

        public EntityEffectGroup KillZoneRespawnEffectGroup => m_killZoneRespawnEffectGroup;

        [SerializeField] private EntityEffectGroup m_defeatedEffectGroup;

        public EntityEffectGroup DefeatedEffectGroup => m_defeatedEffectGroup;

        [SerializeField] private EntityEffectGroup m_reviveEffectGroup;

        public EntityEffectGroup ReviveEffectGroup => m_reviveEffectGroup;
        
        [SerializeField] private EntityEffectGroup m_fullReviveEffectGroup;

        public EntityEffectGroup FullReviveEffectGroup => m_fullReviveEffectGroup;

        /// <summary>
        /// Min(0) stops the inspector from accepting negative durations.
        /// </summary>
        [SerializeField, Min(0)] private float m_fRevertTimeScaleLerpDuration = 0.2f;

        public float fRevertTimeScaleLerpDuration => m_fRevertTimeScaleLerpDuration;

        /// <summary>
        /// The first three modifiers are read only through fGetMovementModifier, and the keyword
        /// modifiers only through their properties. None has a serialized default, so an unset
        /// value is 0.
        /// </summary>
        [SerializeField] private float m_fUnchangedMovementModifier;
        [SerializeField] private float m_fSlowedMovementModifier;
        [SerializeField] private float m_fStationaryMovementModifier;
        [SerializeField] private float m_fSlowedKeywordMovementModifier;
        [SerializeField] private float m_fSwiftKeywordMovementModifier;
        [SerializeField, Tooltip("If owner == target, physics effect modifier are not applied.")] private float m_fLightweightKeywordMovementModifier;
        [SerializeField, Tooltip("If owner == target, physics effect modifier are not applied.")] private float m_fHeavyweightKeywordMovementModifier;

        public float fSlowedKeywordMovementModifier => m_fSlowedKeywordMovementModifier;
        public float fSwiftKeywordMovementModifier => m_fSwiftKeywordMovementModifier;
        public float fLightweightKeywordMovementModifier => m_fLightweightKeywordMovementModifier;
        public float fHeavyweightKeywordMovementModifier => m_fHeavyweightKeywordMovementModifier;
        
        [SerializeField] private int m_iPlayerStartingExperience;
        public int iPlayerStartingExperience => m_iPlayerStartingExperience;

        /// <summary>
        /// A display-data reference that other code can use when an entity has none of its own.
        /// </summary>
        [SerializeField]
        private UIDisplayDataAssetReference m_genericFallbackUiDisplayDataRef;
        
        public UIDisplayDataAssetReference GenericFallbackUiDisplayDataRef => m_genericFallbackUiDisplayDataRef;

        /// <summary>
        /// Floor, Wall, Obstacle, Railing and EntityGrounded map to their masks; any other value
        /// falls back to FloorLayer instead of failing.
        /// </summary>
        public LayerMask GetStaticEntityLayer(StaticEntityLayer _layer)
        {
            LayerMask l;
            switch (_layer)
            {
                case StaticEntityLayer.Floor:
                    l = FloorLayer;
                    break;
                
                case StaticEntityLayer.Wall:
                    l = WallLayer;
                    break;
                
                case StaticEntityLayer.Obstacle:
                    l = ObstacleLayer;
                    break;

                case StaticEntityLayer.Railing:
                    l = RailingLayer;
                    break;

                case StaticEntityLayer.EntityGrounded:
                    l = GroundedLayer;
                    break;
                
                default:
                    l = FloorLayer;
                    break;
            }

            return l;
        }

        /// <summary>
        /// Only Unchanged, Slowed and Stationary map to configured values. Any other option returns
        /// 1, leaving movement speed unscaled.
        /// </summary>
        public float fGetMovementModifier(EntityCharacterController.MovementModifier _abilityMovementOption)
        {
            switch (_abilityMovementOption)
            {
                case EntityCharacterController.MovementModifier.Unchanged:
                    return m_fUnchangedMovementModifier;

                case EntityCharacterController.MovementModifier.Slowed:
                    return m_fSlowedMovementModifier;

                case EntityCharacterController.MovementModifier.Stationary:
                    return m_fStationaryMovementModifier;
            }

            return 1;
        }
    }
}
