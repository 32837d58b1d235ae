/*
 * Sets how each kind of map marker looks: one MapMarkerData per marker type holds its icon, draw
 * priority and localized name, and GetMapMarkerData maps a MapMarkerType to the matching entry.
 * The same asset also carries a default map material, a milestone reference that decides whether
 * secret markers show, and three static delegates for announcing that a marker object was
 * initialized, updated or disabled. Entries are handed out by reference, so a priority changed
 * through SetRenderPriority is seen by every later lookup of that type.
 */
using System;

using ELLEDEX.Database;
using ELLEDEX.PlayerProgression;
using ELLEDEX.World;

using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace ELLEDEX.GameConstants
{
    /// <summary>
    /// Created under GameConstants/MapMarker, with MapMarkerConstants as the default asset name.
    /// </summary>
    [CreateAssetMenu(fileName = "MapMarkerConstants", menuName = "GameConstants/MapMarker")]
    public class MapMarkerConstants : ScriptableObject
    {
        /// <summary>
        /// These static delegates belong to the type rather than to any asset, are not saved by
        /// Unity serialization and stay null until a handler is attached; the bool travels with the
        /// marker, and its meaning is set by whoever invokes the delegate.
        /// </summary>
        public static Action<IMapMarker, bool> s_MapMarkerObjectInitialized;

        public static Action<IMapMarker> s_MapMarkerObjectUpdated;

        public static Action<IMapMarker> s_MapMarkerObjectDisabled;

        [SerializeField]
        private MapMarkerData m_youAreHere = null;

        [SerializeField]
        private MapMarkerData m_undiscoveredMarkerData = null;

        [SerializeField]
        private MapMarkerData m_schoolmateMarkerData = null;

        [SerializeField]
        private MapMarkerData m_finalSchoolmateMarkerData = null;

        [SerializeField]
        private MapMarkerData m_healthMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_currencyMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_experienceMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_artifactMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_consumableMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_shieldHealthMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_shopMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_lostSchoolmateMarkerData = null;

        [SerializeField]
        private MapMarkerData m_emilsShopMarkerData = null;

        [SerializeField]
        private MapMarkerData m_genericContainerMapMarkerData = null;

        [SerializeField]
        private MapMarkerData m_currencyTroveMarkerData = null;

        [SerializeField]
        private MapMarkerData m_experienceTomeMarkerData = null;

        [SerializeField]
        private MapMarkerData m_vendingMachineMarkerData = null;

        [SerializeField]
        private MapMarkerData m_challengeMarkerData = null;

        [SerializeField]
        private MapMarkerData m_floorBossMarkerData = null;

        [SerializeField]
        private MapMarkerData m_artifactRerollMarkerData = null;

        [SerializeField]
        private MapMarkerData m_fullRestoreMarkerData = null;

        [SerializeField]
        private MapMarkerData m_darkDealShopMarkerData = null;

        [SerializeField]
        private MapMarkerData m_exitMarkerData = null;

        [SerializeField]
        private MapMarkerData m_headmasterMarkerData = null;

        [SerializeField]
        private MapMarkerData m_teacher5MarkerData = null;

        [SerializeField]
        private MapMarkerData m_teacher4MarkerData = null;

        [SerializeField]
        private MapMarkerData m_teacher3MarkerData = null;

        [SerializeField]
        private MapMarkerData m_teacher2MarkerData = null;

        [SerializeField]
        private MapMarkerData m_teacher1MarkerData = null;

        [SerializeField]
        private MapMarkerData m_factionOneLeader = null;

        [SerializeField]
        private MapMarkerData m_factionTwoLeader = null;
        
        [SerializeField]
        private MapMarkerData m_factionThreeLeader = null;

        [SerializeField]
        private MapMarkerData m_factionFourLeader = null;

        [SerializeField]
        private MapMarkerData m_artifactShowcases = null;

        [SerializeField]
        private MapMarkerData m_creatureEnclosure = null;

        /// <summary>
        /// FormerlySerializedAs makes values saved under the old name m_propPedestals load into
        /// this field; removing it would leave that reference empty in existing assets.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_propPedestals")]
        private MapMarkerData m_potionPedestals = null;

        [SerializeField]
        private MapMarkerData m_duelArena = null;

        [SerializeField]
        private MapMarkerData m_freePotions = null;

        [SerializeField]
        private MapMarkerData m_sorcerousSundial = null;

        [SerializeField]
        private MapMarkerData m_griffinsEffigy = null;

        [SerializeField]
        private MapMarkerData m_magicMirror = null;

        [SerializeField]
        private MapMarkerData m_hiddenEntrance = null;

        [SerializeField]
        private MapMarkerData m_secretPortal = null;

        [SerializeField]
        private MapMarkerData m_ritualSite = null;

        [SerializeField]
        private MapMarkerData m_runeTable = null;

        [SerializeField]
        private MapMarkerData m_landingPlatform = null;

        [SerializeField]
        private MapMarkerData m_castleGate = null;

        [SerializeField]
        private MapMarkerData m_detectiveBuddy = null;

        [SerializeField]
        private MapMarkerData m_clueBoard = null;

        [SerializeField]
        private MapMarkerData m_forbiddenSpellbook = null;

        [SerializeField]
        private MapMarkerData m_elderGriffin = null;

        /// <summary>
        /// Held as a database entry reference rather than a direct milestone asset, and passed
        /// straight to ProgressionSaveData by SecretMapMarkerActive.
        /// </summary>
        [SerializeField]
        private ScriptableObjectDatabaseEntryReference<ProgressionMilestoneBase_SO> m_allBaseAndYearSpellsUnlockedMilestone = null;

        [SerializeField]
        private Material m_defaultMapMaterial = null;

        public Material DefaultMapMaterial => m_defaultMapMaterial;

        /// <summary>
        /// Nothing is cached: each read asks ProgressionSaveData again, so the result follows
        /// whatever the save data reports at that moment, with no refresh call needed.
        /// </summary>
        public bool SecretMapMarkerActive => ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_allBaseAndYearSpellsUnlockedMilestone);

        /// <summary>
        /// A plain lookup table: each serialized MapMarkerData field above is returned by one case,
        /// chosen by the enum value, and nothing is created or copied. For example,
        /// MapMarkerType.Teacher3 returns m_teacher3MarkerData, and the caller receives the asset's
        /// own instance.
        /// </summary>
        public MapMarkerData GetMapMarkerData(MapMarkerType _eMarkerType)
        {
            // An enum value with no case falls through to default and yields null, so a new marker
            // type needs both a field and a case here before it can show an icon or name.
            switch (_eMarkerType)
            {
                case MapMarkerType.BasicHealth:
                    return m_healthMapMarkerData;

                case MapMarkerType.BasicCurrency:
                    return m_currencyMapMarkerData;

                case MapMarkerType.BasicExperience:
                    return m_experienceMapMarkerData;

                case MapMarkerType.BasicArtifact:
                    return m_artifactMapMarkerData;

                case MapMarkerType.BasicConsumable:
                    return m_consumableMapMarkerData;

                case MapMarkerType.BasicShop:
                    return m_shopMapMarkerData;

                // Case and field names differ here: BasicMaxHealth is served by
                // m_shieldHealthMapMarkerData, so trace by field, not by name, when checking what
                // a max-health marker uses.
                case MapMarkerType.BasicMaxHealth:
                    return m_shieldHealthMapMarkerData;

                case MapMarkerType.GenericContainer:
                    return m_genericContainerMapMarkerData;

                case MapMarkerType.Undiscovered:
                    return m_undiscoveredMarkerData;

                case MapMarkerType.CurrencyTrove:
                    return m_currencyTroveMarkerData;

                case MapMarkerType.ExperienceTome:
                    return m_experienceTomeMarkerData;

                case MapMarkerType.VendingMachine:
                    return m_vendingMachineMarkerData;

                case MapMarkerType.Challenge:
                    return m_challengeMarkerData;

                case MapMarkerType.Exit:
                    return m_exitMarkerData;

                case MapMarkerType.LostSchoolmate:
                    return m_lostSchoolmateMarkerData;

                case MapMarkerType.FactionOneLeader:
                    return m_factionOneLeader;

                case MapMarkerType.FactionTwoLeader:
                    return m_factionTwoLeader;

                case MapMarkerType.FactionThreeLeader:
                    return m_factionThreeLeader;

                case MapMarkerType.FactionFourLeader:
                    return m_factionFourLeader;

                case MapMarkerType.Headmaster:
                    return m_headmasterMarkerData;

                case MapMarkerType.Teacher1:
                    return m_teacher1MarkerData;

                case MapMarkerType.Teacher2:
                    return m_teacher2MarkerData;

                case MapMarkerType.Teacher3:
                    return m_teacher3MarkerData;

                case MapMarkerType.Teacher4:
                    return m_teacher4MarkerData;

                case MapMarkerType.Teacher5:
                    return m_teacher5MarkerData;

                case MapMarkerType.EmilsShop:
                    return m_emilsShopMarkerData;

                case MapMarkerType.Schoolmate:
                    return m_schoolmateMarkerData;

                case MapMarkerType.FloorBoss:
                    return m_floorBossMarkerData;

                case MapMarkerType.Sundial:
                    return m_sorcerousSundial;

                case MapMarkerType.GriffinsEffigy:
                    return m_griffinsEffigy;

                case MapMarkerType.MagicMirror:
                    return m_magicMirror;

                case MapMarkerType.ArtifactShowcase:
                    return m_artifactShowcases;

                case MapMarkerType.CreatureEnclosure:
                    return m_creatureEnclosure;

                case MapMarkerType.PotionPedestal:
                    return m_potionPedestals;

                case MapMarkerType.Duel:
                    return m_duelArena;

                case MapMarkerType.HiddenEntrance:
                    return m_hiddenEntrance;

                // More name mismatches start here: PortalToFirstRestorationPoint reads
                // m_secretPortal, and the following cases map RuralCeremonyEncounter to
                // m_ritualSite, PlayerTransportTerminus to m_landingPlatform and
                // HubTransportTerminus to m_castleGate.
                case MapMarkerType.PortalToFirstRestorationPoint:
                    return m_secretPortal;

                case MapMarkerType.FreePotions:
                    return m_freePotions;

                case MapMarkerType.RuralCeremonyEncounter:
                    return m_ritualSite;

                case MapMarkerType.RuneTable:
                    return m_runeTable;

                case MapMarkerType.PlayerTransportTerminus:
                    return m_landingPlatform;

                case MapMarkerType.HubTransportTerminus:
                    return m_castleGate;

                case MapMarkerType.EugeneTheDetectiveTerminus:
                    return m_detectiveBuddy;

                case MapMarkerType.EugeneClueBoard:
                    return m_clueBoard;

                case MapMarkerType.YouAreHere:
                    return m_youAreHere;

                case MapMarkerType.Spellbook:
                    return m_forbiddenSpellbook;

                case MapMarkerType.FinalSchoolMate:
                    return m_finalSchoolmateMarkerData;

                case MapMarkerType.ArtifactRerollCostReset:
                    return m_artifactRerollMarkerData;

                case MapMarkerType.FullRestoreHealth:
                    return m_fullRestoreMarkerData;

                case MapMarkerType.DarkDealShop:
                    return m_darkDealShopMarkerData;

                case MapMarkerType.ElderGriffin:
                    return m_elderGriffin;

                // Null is returned instead of an exception, so callers must null-check the result
                // before reading MapIcon or strDisplayName from it.
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A serializable plain class, not a UnityEngine.Object, so each field of this type is stored
    /// as its own embedded copy inside the asset, and two marker types never share an instance even
    /// when configured the same way.
    /// </summary>
    [Serializable]
    public class MapMarkerData
    {
        [SerializeField]
        private Sprite m_mapIcon = null;

        /// <summary>
        /// An entry left untouched in the inspector keeps 0 and so already has top priority; for
        /// example, an untouched entry at 0 ranks ahead of one set to 2.
        /// </summary>
        [SerializeField]
        [Tooltip("Less means higher priority, 0 = highest")]
        private int m_iRenderPriority = 0;

        [SerializeField]
        private LocalizedString m_localizedName = null;

        public Sprite MapIcon => m_mapIcon;
        public int iRenderPriority => m_iRenderPriority;
        /// <summary>
        /// Calls GetLocalizedString on every read, so the text follows the locale selected at the
        /// time of the read instead of a value captured earlier.
        /// </summary>
        public string strDisplayName => m_localizedName.GetLocalizedString();

        /// <summary>
        /// Overwrites the inspector value on the shared instance. Because GetMapMarkerData returns
        /// that same object, every marker of this type sees the new priority, and in the editor the
        /// change can stay in the asset after play mode ends.
        /// </summary>
        public void SetRenderPriority(int _iIndex)
        {
            // The value is stored as given, with no clamping to zero or above.
            m_iRenderPriority = _iIndex;
        }
    }
}
