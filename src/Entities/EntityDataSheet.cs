/*
 * Describes one kind of entity as an asset: identity and description, collection and map data,
 * core or static type, health and damage clamping, affiliation, power, AI data, visuals, movement,
 * effect groups, defeat behaviour and drops. All of these are exposed through read-only getters.
 * Changing the type to static wipes the defeat and drop settings in OnEntityTypeChanged, and
 * switching back does not restore them. The same asset serves as a shop item: OnPurchase asks
 * ShopManager whether the buyer may buy it, spawns an entity from this sheet through
 * EntityManager, and only then reports success. A serialized GUID string backs IAssetGuidProvider.
 */
using WelroRix;
using WelroRix.Unity;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using ELLEDEX.Keywords;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Shop;
using ELLEDEX.StatTrackingSystem;
using ELLEDEX.World;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "EntityDataSheet", menuName = "Entities/DataSheet")]
    public class EntityDataSheet : SerializedScriptableObject, IShopItem, IAssetGuidProvider
    {
        public enum CollectionType
        {
            None,
            Prop,
            Boss,
            Creature,
            Artifact
        }

        /// <summary>
        /// Also returned as the shop item name, and bIsPlayerSheet treats a sheet as the player's
        /// only when this is exactly Player.
        /// </summary>
        [SerializeField] string m_strDebugName;

        /// <summary>
        /// Returned as the shop item description.
        /// </summary>
        [SerializeField, TextArea] string m_strDescription;

        [SerializeField] UIDisplayDataAssetReference m_uiDisplayDataRef;

        /// <summary>
        /// Paired with m_collectionMilestone; this class only stores and returns both.
        /// </summary>
        [SerializeField] CollectionType m_eCollectionType;
        [SerializeField] ProgressionMilestoneBase_SO m_collectionMilestone;

        [SerializeField] MapMarkerType m_mapMarkerType;

        [SerializeField] List<EntityTag> m_liEntityTags;

        /// <summary>
        /// Determines the kind of entity. Static entities, in contrast to core entities, cannot perform and lack certain properties.
        /// </summary>
        [SerializeField, Tooltip("Care! Changing the entity type from core to static will clear certain fields such as OnDefeatAbility")]
        EntityDataEnums.EntityType m_eEntityType;

        //Static entity properties
        [SerializeField] EntityDataEnums.StaticEntityLayer m_staticEntityLayer;

        //Core entity properties
        #region Stats settings

        /// <summary>
        /// The maximum health of this entity.
        /// </summary>
        [SerializeField] float m_fHealth = 100f;

        /// <summary>
        /// The maximum health of this entity when playing in co-op mode.
        /// Requires the usage of the 'm_bHasCoopHealth' flag.
        /// </summary>
        [SerializeField] float m_fCoopHealth = 100f;
        /// <summary>
        /// May be null; bHasAIData reports whether one is assigned.
        /// </summary>
        [SerializeField] EntityAIData m_entityAIData;

        /// <summary>
        /// Kept by Odin's serializer, since Unity's own serializer does not store interface-typed
        /// arrays.
        /// </summary>
        [OdinSerialize, Tooltip("When the Player controls this Entity, these Abilities are used instead of the AI Actions.")]
        IAbilityGetter[] m_arPlayerControlledAbilities;
        #endregion
        #region Health-related parameters

        /// <summary>
        /// Only matters during co-op play: fGetMaxHealth returns m_fCoopHealth just when both this
        /// flag and its argument are true.
        /// </summary>
        [SerializeField, Tooltip("If true, this entity will use seperate health values when the game is played in Co-op mode.")]
        bool m_bHasCoopHealth = default;
        [SerializeField] bool m_bHideHitpointChanges = default;

        [SerializeField, Tooltip("If true, the revive interactables will be enabled upon entity defeat.")]
        bool m_bIsRevivable;

        /// <summary>
        /// If true, enables some power mechanics and the Boss Health Bar.
        /// </summary>
        [SerializeField, Tooltip("If checked, Health will be displayed via a big Boss Health Bar.")]
        bool m_bBossHealth = default;

        /// <summary>
        /// Together with m_bEnableCustomClampLimit this decides
        /// bTakesClampedDamageAndCustomClampLimitEnabled; this sheet only stores the flags and
        /// performs no clamping itself.
        /// </summary>
        [SerializeField, Tooltip("If true, any amount of damage this entity takes will be clamped to 1.")]
        bool m_bTakesClampedDamage = default;

        [SerializeField, Tooltip("If true, custom clamp limit is enabled.")]
        bool m_bEnableCustomClampLimit = default;

        /// <summary>
        /// Defaults to 1, the same amount the plain clamp described on m_bTakesClampedDamage uses.
        /// </summary>
        [SerializeField, Tooltip("If true, any amount of damage this entity takes will be clamped to this value.")]
        int m_iClampLimit = 1;

        [SerializeField, Tooltip("If true, clamped damage will be double when an entity is vulnerable.")]
        bool m_bDoubleClampLimitDuringVulnerable = default;

        #endregion

        /// <summary>
        /// Determines the general entity affiliation. Used by all effects as well as the AI for target selection.
        /// </summary>
        [SerializeField] EntityDataEnums.Affiliation m_eAffiliation;

        /// <summary>
        /// A second affiliation held alongside m_eAffiliation; m_eTrickAffiliation is exposed
        /// whether or not this flag is set.
        /// </summary>
        [SerializeField] bool m_bHasTrickAffiliation;
        [SerializeField] EntityDataEnums.Affiliation m_eTrickAffiliation;
        /// <summary>
        /// The entities power rating. Used to calculate the tier of the entity.
        /// </summary>
        [SerializeField] int m_iPowerValue;
        /// <summary>
        /// Forced to false whenever the type is set to static.
        /// </summary>
        [SerializeField, Tooltip("If true, the spawned entity will drop experience according to its power value. Only entities spawned by spawn sections will drop experience.")]
        bool m_bDropExperience = default;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the older name
        /// m_bPlayerDisableLookDirectionRotation.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_bPlayerDisableLookDirectionRotation"), Tooltip("If true, the Entity cannot rotate towards the look direction, only towards its movement direction.")]
        bool m_bDisableLookDirectionRotation;

        [SerializeField, Tooltip("If true, adds the entity as a camera focus target to the camera. The camera will factor in this entity when adjusting its focus offset.")]
        bool m_bCameraAutoFollow = default;

        [SerializeField, Tooltip("If true, this entity does not trigger combat even when it is an enemy and in LOS")]
        bool m_bDontTriggerCombat = default;

        /// <summary>
        /// Exposed as VisualDataSO; bHasVisualData is the null check for it.
        /// </summary>
        [SerializeField, VCSInlineEditor] EntityVisualData p_visualData;
        [SerializeField] List<EntityVisualData> m_liVisualVariants;

        [SerializeField] List<NestedEntitySlot> m_liNestedEntities;

        /// <summary>
        /// Determines the kind of visual effects that will be messing with materials.
        /// </summary>
        [SerializeField] EntityFXData m_fxData;

        /// <summary>
        /// Null-checked by bHasMovementPattern; the player movement pattern has no matching check.
        /// </summary>
        [SerializeField] EntityMovement.EntityMovementPattern p_movementPattern;
        [SerializeField, Tooltip("This Movement Pattern is used whenever the Player Controls this Entity.")]
        EntityMovement.EntityMovementPattern p_playerMovementPattern;

        [SerializeField, VCSInlineEditor]
        EntityWeight m_weight;

        [SerializeField, VCSInlineEditor] EntityMaterialData m_materialData;
        [SerializeField] GameplayStat_SO m_uniquelyEncounteredInDungeonStatSO;
        /// <summary>
        /// Exposed under the getter name DestroyedInDungeonStatSO.
        /// </summary>
        [SerializeField] GameplayStat_SO m_defeatedInDungeonStatSO;

        /// <summary>
        /// STATIC ENTITY DEFAULT TIER. Core entities are assigned a tier based on their power value.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_eEntityTier")] EntityDataEnums.Tier m_eEntityDefaultTier;


        /// <summary>The Entity Size. Determines how much space this entity will use when nested inside another entity.</summary>
        [SerializeField] EntityDataEnums.Size m_eSize;

        /// <summary>The Entity Supertype. Currently used to determine Dreamwalker Damage Type Multipliers</summary>
        [SerializeField] EntityDataEnums.Supertype m_eSupertype;

        /// <summary>The Entitysubtype. Used for Nemesis Subtypes</summary>
        [SerializeField] EntityDataEnums.Subtype m_eSubtype;

        /// <summary>
        /// Starts as an empty list, so on a newly created sheet the getter returns an empty list
        /// rather than null.
        /// </summary>
        [SerializeField] List<ContactEffectGroupData> m_liContactEffectGroupData = new List<ContactEffectGroupData>();

        [SerializeField] EffectGroupData m_collisionEffectGroupData;
        [SerializeField, Tooltip("Normally, effect group owner are not used when applying a collision effect group. If this is true, it does anyway")]
        bool m_bIncludeEffectGroupOwner = default;

        [SerializeField, Tooltip("If this entity collides with anything above the threshhold, it will play this SFX.")]
        AudioClipData m_sfxSelfOnCollision = default;

        [SerializeField] KeywordParameterPair[] m_arInnateKeywords;
        [SerializeField] bool m_bDontApplyInnateEffectGroupsOnTransform;
        [SerializeField] List<EffectGroupData> m_liInnateEffectGroupData;

        /// <summary>
        /// Defaults to true and is forced back to true whenever the type is set to static.
        /// </summary>
        [SerializeField, Tooltip("If true, the entity will be destroyed after being defeated. NOTE: If false, all effects will be removed upon defeat. If true, all effects will be removed upon destruction.")]
        bool m_bDestroySelf = true;
        /// <summary>
        /// Set to null when the type becomes static, and its prevention condition is replaced at
        /// the same time.
        /// </summary>
        [SerializeField] IAbilityGetter m_onDefeatAbility;
        [SerializeField, Tooltip("If this condition list returns true, the on defeat ability will not be triggered")]
        EntityDataConditionList m_onDefeatAbilityPreventionCondition;

        [SerializeField, Tooltip("The Effect Group the entity will apply to itself when defeated")]
        List<EffectGroupData> m_liOnDefeatEffectGroupData;

        /// <summary>
        /// Stored by Odin's serializer and starts empty.
        /// </summary>
        [OdinSerialize] List<Entities.SubComponents.EntityExploit> m_liExploits = new List<Entities.SubComponents.EntityExploit>();
        [SerializeField] bool m_bIsArtifactContainer;

        /// <summary>
        /// bHasDropListEntries counts these entries; a static type replaces this list with an empty
        /// one and also nulls the drop table.
        /// </summary>
        [SerializeField] List<DropEntry> m_liDrops = new List<DropEntry>();
        [SerializeField, VCSInlineEditor] DropTable m_dropTable;

        #region Getters

        public string strDebugName
        {
            get { return m_strDebugName; }
        }

        public UIDisplayDataAssetReference UIDisplayDataRef
        {
            get { return m_uiDisplayDataRef; }
        }

        public CollectionType eCollectionType
        {
            get { return m_eCollectionType; }
        }

        public ProgressionMilestoneBase_SO CollectionMilestone
        {
            get { return m_collectionMilestone; }
        }

        public MapMarkerType MapMarkerType
        {
            get { return m_mapMarkerType; }
        }

        public List<EntityTag> liEntityTags
        {
            get { return m_liEntityTags; }
        }

        public EntityDataEnums.EntityType eEntityType
        {
            get { return m_eEntityType; }
        }

        /// <summary>
        /// For a static type, forces self-destruction on and clears the on-defeat ability,
        /// experience, drops and drop table. It also swaps in fresh empty objects for the
        /// prevention condition and on-defeat effect list instead of emptying the old ones, so
        /// anything still holding the old lists keeps their contents. For a core type nothing is
        /// touched, so values wiped earlier stay wiped.
        /// </summary>
        void OnEntityTypeChanged()
        {
            if (m_eEntityType == EntityDataEnums.EntityType.StaticEntity)
            {
                m_bDestroySelf = true;
                m_onDefeatAbility = null;
                m_onDefeatAbilityPreventionCondition = new EntityDataConditionList();
                m_liOnDefeatEffectGroupData = new List<EffectGroupData>();
                m_bDropExperience = false;
                m_liDrops = new List<DropEntry>();
                m_dropTable = null;
            }
        }

        public EntityDataEnums.StaticEntityLayer StaticEntityLayer
        {
            get { return m_staticEntityLayer; }
        }

        public EntityAIData EntityAIData
        {
            get { return m_entityAIData; }
        }
        public IAbilityGetter[] arPlayerControlledAbilities
        {
            get { return m_arPlayerControlledAbilities; }
        }

        /// <summary>
        /// Picks the co-op value only when the caller says co-op is being played and the sheet opts
        /// in, and logs which value replaced which. With health 100, co-op health 150 and both
        /// true, it logs and returns 150; if either is false, it returns 100 with no log.
        /// </summary>
        public float fGetMaxHealth(bool _bPlayingCoop)
        {
            if (_bPlayingCoop && m_bHasCoopHealth)
            {
                Debug.Log($"Datasheet {name} uses coop health overwrite. Uses {m_fCoopHealth} instead of {m_fHealth}");
                return m_fCoopHealth;
            }

            return m_fHealth;
        }

        public bool bHasCoopHealth
        {
            get { return m_bHasCoopHealth; }
        }

        public bool bHideHitpointChanges
        {
            get { return m_bHideHitpointChanges; }
        }

        public bool bIsRevivable
        {
            get { return m_bIsRevivable; }
        }

        public bool bBossHealth
        {
            get { return m_bBossHealth; }
        }

        public bool bTakesClampedDamage
        {
            get { return m_bTakesClampedDamage; }
        }
        public bool bEnableCustomClampLimit
        {
            get { return m_bEnableCustomClampLimit; }
        }
        /// <summary>
        /// True only when both clamping flags are set; being private, only this class can read it.
        /// </summary>
        bool bTakesClampedDamageAndCustomClampLimitEnabled
        {
            get { return m_bTakesClampedDamage && m_bEnableCustomClampLimit; }
        }

        public int iClampLimit
        {
            get { return m_iClampLimit; }
        }

        public bool bDoubleClampLimitDuringVulnerable
        {
            get { return m_bDoubleClampLimitDuringVulnerable; }
        }

        public EntityDataEnums.Affiliation eAffiliation
        {
            get { return m_eAffiliation; }
        }

        public bool bHasTrickAffiliation
        {
            get { return m_bHasTrickAffiliation; }
        }
        public EntityDataEnums.Affiliation eTrickAffiliation
        {
            get { return m_eTrickAffiliation; }
        }
        public int iPowerValue
        {
            get { return m_iPowerValue; }
        }

        public bool bDropExperience
        {
            get { return m_bDropExperience; }
        }

        public bool bDisableLookDirectionRotation
        {
            get { return m_bDisableLookDirectionRotation; }
        }

        public bool bCameraAutoFollow
        {
            get { return m_bCameraAutoFollow; }
        }

        public bool bDontTriggerCombat
        {
            get { return m_bDontTriggerCombat; }
        }

        public EntityVisualData VisualDataSO
        {
            get { return p_visualData; }
        }

        public List<EntityVisualData> liVisualVariants
        {
            get { return m_liVisualVariants; }
        }

        public List<NestedEntitySlot> liNestedEntities
        {
            get { return m_liNestedEntities; }
        }

        public EntityFXData FXData
        {
            get { return m_fxData; }
        }

        public EntityMovement.EntityMovementPattern MovementPattern
        {
            get { return p_movementPattern; }
        }
        public EntityMovement.EntityMovementPattern PlayerMovementPattern
        {
            get { return p_playerMovementPattern; }
        }

        public EntityWeight Weight
        {
            get { return m_weight; }
        }

        public EntityMaterialData MaterialData
        {
            get { return m_materialData; }
        }

        public GameplayStat_SO UniquelyEncounteredInDungeonStatSO
        {
            get { return m_uniquelyEncounteredInDungeonStatSO; }
        }

        public GameplayStat_SO DestroyedInDungeonStatSO
        {
            get { return m_defeatedInDungeonStatSO; }
        }

        public EntityDataEnums.Tier eEntityDefaultTier
        {
            get { return m_eEntityDefaultTier; }
        }

        public EntityDataEnums.Size eSize
        {
            get { return m_eSize; }
        }

        public EntityDataEnums.Supertype eSupertype
        {
            get { return m_eSupertype; }
        }

        public EntityDataEnums.Subtype eSubtype
        {
            get { return m_eSubtype; }
        }

        public List<ContactEffectGroupData> liContactEffectGroupData
        { get { return m_liContactEffectGroupData; } }

        public EffectGroupData CollisionEffectGroupData
        { get { return m_collisionEffectGroupData; } }

        public bool bIncludeEffectGroupOwner
        {
            get { return m_bIncludeEffectGroupOwner; }
        }

        public AudioClipData SfxSelfOnCollision
        {
            get { return m_sfxSelfOnCollision; }
        }

        public KeywordParameterPair[] ArInnateKeywords
        {
            get { return m_arInnateKeywords; }
        }

        public bool bDontApplyInnateEffectGroupsOnTransform
        {
            get { return m_bDontApplyInnateEffectGroupsOnTransform; }
        }

        public List<EffectGroupData> liInnateEffectGroupData
        {
            get { return m_liInnateEffectGroupData; }
        }

        public bool bDestroySelf
        {
            get { return m_bDestroySelf; }
        }

        public IAbilityGetter OnDefeatAbility
        {
            get { return m_onDefeatAbility; }
        }

        public EntityDataConditionList OnDefeatAbilityPreventionCondition
        {
            get { return m_onDefeatAbilityPreventionCondition; }
        }

        public List<EffectGroupData> liOnDefeatEffectGroupData
        {
            get { return m_liOnDefeatEffectGroupData; }
        }

        public List<SubComponents.EntityExploit> liExploits
        {
            get { return m_liExploits; }
        }

        public bool bIsArtifactContainer
        {
            get { return m_bIsArtifactContainer; }
        }

        public List<DropEntry> liDrops
        {
            get { return m_liDrops; }
        }

        public DropTable DropTable
        {
            get { return m_dropTable; }
        }

        /// <summary>
        /// Counts the names of the Size enum, caching the name array in the static s_arSizes on
        /// first use so later calls reuse it. Names that share a value each count, so the result is
        /// the number of declared names, not of distinct values.
        /// </summary>
        public static int iSizeLength
        {
            get
            {
                if (s_arSizes == null)
                {
                    s_arSizes = Enum.GetNames(typeof(EntityDataEnums.Size));
                }

                return s_arSizes.Length;
            }
        }
        #endregion
        #region IShop Item

        /// <summary>
        /// Left empty: no per-item setup happens when the shop initializes this item or opens.
        /// </summary>
        public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, RandomSeedData _seedData)
        {
        }

        public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity)
        {
        }

        /// <summary>
        /// Spawns one entity from this sheet for the buyer. If ShopManager refuses, it returns
        /// without spawning and without calling the callback. Otherwise the spawn gets the buyer's
        /// transform, a zero vector, the scene of the shop item's object and the Shop cause. The
        /// callback runs only after that request, and it is invoked directly, so it must not be
        /// null.
        /// </summary>
        public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, Action _OnValidPurchaseCallback)
        {
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
            {
                return;
            }

            //spawn the entity this item holds
            EntityManager.Instance.SpawnEntity(this, _entity.transform, Vector3.zero, _shopItemBase.m_goShopObject.scene, null, EntityManager.EntitySpawnCause.Shop);

            _OnValidPurchaseCallback.Invoke();
        }

        /// <summary>
        /// The debug name doubles as the displayed shop name.
        /// </summary>
        public string strGetShopItemName()
        {
            return m_strDebugName;
        }

        /// <summary>
        /// No icon and no type string are supplied; callers receive null from both this and
        /// strGetShopItemType.
        /// </summary>
        public Sprite GetShopItemIcon()
        {
            return null;
        }

        public string strGetShopItemDescription()
        {
            return m_strDescription;
        }

        public string strGetShopItemType()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Reads Count directly, so it expects m_liDrops to be set; a new sheet starts with an
        /// empty list, and a static type also leaves an empty one.
        /// </summary>
        bool bHasDropListEntries
        {
            get { return m_liDrops.Count > 0; }
        }

        #region IAssetGuid

        /// <summary>
        /// Kept in the serialized field m_strGUID, so a value set here is saved with the asset.
        /// </summary>
        public string strGuid
        {
            get { return m_strGUID; }
            set { m_strGUID = value; }
        }
        #endregion
        #region Editor
        [SerializeField] string m_strGUID;
        /// <summary>
        /// Shared by every sheet and filled lazily by iSizeLength.
        /// </summary>
        static string[] s_arSizes;

        void EditorDrawNestedEntitiesRefreshButton()
        {
        }

        void EditorBeginDrawNestedEntityListElement(int _iIndex)
        {
        }

        void EditorEndDrawNestedEntityListElement(int _iIndex)
        {
        }

        /// <summary>
        /// Exact, case-sensitive comparison, so a sheet named player or Player 2 does not count.
        /// </summary>
        bool bIsPlayerSheet
        {
            get { return m_strDebugName == "Player"; }
        }

        bool bHasAIData
        {
            get { return m_entityAIData != null; }
        }

        /// <summary>
        /// True for positive health only, so 0 or a negative value fails; bCoopHealthAboveZero
        /// applies the same test to the co-op value.
        /// </summary>
        bool bHealthAboveZero
        {
            get { return m_fHealth > 0; }
        }

        bool bCoopHealthAboveZero
        {
            get { return m_fCoopHealth > 0; }
        }

        bool bHasWeight
        {
            get { return m_weight != null; }
        }
        bool bHasMaterialData
        {
            get { return m_materialData != null; }
        }

        bool bHasMovementPattern
        {
            get { return p_movementPattern != null; }
        }
        bool bHasVisualData
        {
            get { return p_visualData != null; }
        }

        /// <summary>
        /// Each of these two tests a single EntityType value, so neither is defined as the negation
        /// of the other.
        /// </summary>
        public bool bIsCoreEntity
        {
            get
            {
                return m_eEntityType == EntityDataEnums.EntityType.CoreEntity;
            }
        }
        public bool bIsStaticEntity
        {
            get
            {
                return m_eEntityType == EntityDataEnums.EntityType.StaticEntity;
            }
        }
        #endregion
    }
}
