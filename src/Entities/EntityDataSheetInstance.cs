/*
 * Builds a per-entity, mutable copy of an EntityDataSheet asset, so an entity's health, size,
 * weight, tier, affiliation and movement pattern can change at runtime while the asset stays as
 * authored. The constructor copies scalar values and builds new lists for tags, innate keywords
 * and contact effects. It also clones the AI data object with Instantiate and initialises the
 * clone. Other references, such as innate effect groups, drops and movement patterns, are assigned
 * straight from the sheet. Size and weight keep an integer counter beside their value, and the
 * increase and decrease methods clamp against each enum's length. Dispose destroys the cloned AI
 * data and clears the references.
 */
using System;
using System.Collections.Generic;
using WelroRix.Unity;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.DropFramework;
using ELLEDEX.GameState;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Keywords;
using ELLEDEX.EntityAbilities;
using Sirenix.OdinInspector;
using System.Linq;
using ELLEDEX.Audio;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.Entities.EntityMovement;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class EntityDataSheetInstance : IDisposable
    {

        #region Instanced Variables

        private string m_strDebugName;
        private EntityDataEnums.EntityType m_eEntityType;
        private EntityAIData m_EntityAIDataInstance;
        private float m_fMaxHealth;
        private float m_fHealth;
        private EntityDataEnums.Size m_eSize;
        /// <summary>
        /// Integer position of m_eSize that bIncreaseSize and bDecreaseSize step. The counter
        /// itself is not clamped, only the derived enum is. So steps past either end build up, and
        /// the same number of opposite steps is needed before the size moves again.
        /// </summary>
        private int m_iInternalSizeScale;
        private EntityWeight m_weight;
        /// <summary>
        /// Integer weight position, clamped on every change. It stays 0 when the sheet has no
        /// Weight, and bSetWeight does not update it.
        /// </summary>
        private int m_iInternalWeightScale;
        private EntityMaterialData m_materialData;
        private EntityDataEnums.Supertype m_eSupertype;
        private EntityDataEnums.Subtype m_eSubtype;
        private List<KeywordParameterPair> m_liInnateKeywords;
        private EntityMovementPattern m_movementPattern;
        #endregion Instanced Variables


        #region Public Accessors

        public string strDebugName { get => m_strDebugName; }
        public UIDisplayDataAssetReference UIDisplayDataRef { get; set; }
        public List<EntityTag> liEntityTags { get; private set; }
        public bool bIsStaticEntity { get { return m_eEntityType == EntityDataEnums.EntityType.StaticEntity; } }
        public bool bIsCoreEntity { get { return m_eEntityType == EntityDataEnums.EntityType.CoreEntity; } }
        public bool bIsImportant { get; private set; }
        public EntityDataEnums.Affiliation eAffiliation { get; private set; }
        public bool bHasTrickAffiliation { get; private set; }
        public EntityDataEnums.Affiliation eTrickAffiliation { get; private set; }
        public bool bCanDropExperience { get; set; }
        public bool bAllowExperienceDrop { get; set; }

        public bool bDisableLookDirectionRotation { get; private set; }

        public EntityAIData EntityAIDataInstance { get => m_EntityAIDataInstance; }
        /// <summary>
        /// Taken from the sheet as the same array reference; no new array is created here.
        /// </summary>
        public IAbilityGetter[] arPlayerControlledAbilities { get; private set; }

        //Health
        public float fMaxHealth { get => m_fMaxHealth; }
        public float fHealth { get => m_fHealth; }
        public bool bHideHitpointChanges { get; private set; }
        public bool bIsRevivable { get; private set; }
        public bool bTakesClampedDamage { get; private set; }
        public bool bEnableCustomClampLimit { get; private set; }
        public int iClampLimit { get; private set; }
        public bool bDoubleClampLimitDuringVulnerable { get; private set; }

        //Tier
        public EntityDataEnums.Tier eEntityDefaultTier { get; private set; }
        public int iEntityTier { get; private set; }

        //Size
        public EntityDataEnums.Size eSize { get => m_eSize; }
        //Weight
        public EntityWeight Weight { get => m_weight; }

        //Material
        public EntityMaterialData MaterialData { get => m_materialData; }

        //Supertype
        public EntityDataEnums.Supertype eSupertype { get => m_eSupertype; }
        //Subtype
        public EntityDataEnums.Subtype eSubtype { get => m_eSubtype; }
        //Keywords
        public List<KeywordParameterPair> liInnateKeywords { get => m_liInnateKeywords; }

        //Effects
        public bool bDontApplyInnateEffectGroupsOnTransform { get; private set; }
        public List<EffectGroupData> liInnateEffectGroupData { get; private set; }
        public List<ContactEffectGroupData> liContactEffectGroupData { get; private set; }

        public EffectGroupData CollisionEffectGroupData { get; private set; }
        public bool bIncludeEffectGroupOwner { get; private set; }
        
        public AudioClipData SfxSelfOnCollision { get; private set; }
        
        //Movement
        public EntityMovementPattern MovementPattern { get => m_movementPattern; }
        public EntityMovementPattern PlayerMovementPattern { get; private set; }

        //Drops
        public List<DropEntry> liDrops { get; private set; }
        public DropTable dropTable { get; private set; }

        /// <summary>
        /// Not set by the constructor, so it starts false until internal code sets it.
        /// </summary>
        public bool bIsCompanion { get; internal set; }

        public bool bDestroySelf { get; private set; }

        //DefeatedAbility
        public IAbilityGetter OnDefeatAbility { get; private set; }
        public EntityDataConditionList OnDefeatPreventionCondition { get; private set; }
        public List<EffectGroupData> liOnDefeatEffectGroupData { get; private set; }
        
        
        [Watch]
        public EntityVisualData VisualDataSO { get; private set; }

        #endregion Public Accessors


        #region IDisposable

        /// <summary>
        /// Only the AI data is destroyed, because it is the one object this instance created itself
        /// with Instantiate. Everything else is just released. After this call,
        /// fGetMovementModifier returns 0 because the movement pattern is null.
        /// </summary>
        public void Dispose()
        {
            UIDisplayDataRef = null;
            liEntityTags = null;
            if (m_EntityAIDataInstance != null)
            {
                UnityEngine.Object.Destroy(m_EntityAIDataInstance);
                m_EntityAIDataInstance = null;
            }

            m_weight = null;
            m_materialData = null;
            m_liInnateKeywords = null;
            liInnateEffectGroupData = null;
            liContactEffectGroupData = null;
            CollisionEffectGroupData = null;
            SfxSelfOnCollision = null;
            m_movementPattern = null;
            PlayerMovementPattern = null;
            liDrops = null;
            dropTable = null;
            OnDefeatAbility = null;
            OnDefeatPreventionCondition = null;
            liOnDefeatEffectGroupData = null;
            VisualDataSO = null;
        }

        #endregion IDisposable


        #region Construction

        /// <summary>
        /// _bRemoveInnateInanimateKeyword drops every innate keyword whose keyword is an
        /// InanimateKeyword. _bIgnoreAIData leaves the AI data null. A non-null
        /// _visualDataOverrideSO replaces the sheet's visual data.
        /// </summary>
        public EntityDataSheetInstance(EntityDataSheet _dataSheet, bool _bRemoveInnateInanimateKeyword, bool _bIgnoreAIData, EntityVisualData _visualDataOverrideSO = null)
        {
            m_strDebugName = _dataSheet.strDebugName;
            
            UIDisplayDataRef = _dataSheet.UIDisplayDataRef;
            // Copied into a new list, so adding or removing tags on this entity does not change
            // the asset's list. The List constructor throws if the sheet's list is null.
            liEntityTags = new List<EntityTag>(_dataSheet.liEntityTags);

            m_eEntityType = _dataSheet.eEntityType;

            if (!_bIgnoreAIData)
            {
                // Cloning keeps per-entity AI state, such as the current behaviour preset, out of
                // the shared asset.
                m_EntityAIDataInstance = _dataSheet.EntityAIData == null ? null : UnityEngine.Object.Instantiate(_dataSheet.EntityAIData);
            }

            // Checked separately because the AI data can be null for two reasons: the ignore flag
            // was set, or the sheet has no AI data.
            if (m_EntityAIDataInstance != null)
            {
                m_EntityAIDataInstance.InitInstance();
            }

            arPlayerControlledAbilities = _dataSheet.arPlayerControlledAbilities;

            eAffiliation = _dataSheet.eAffiliation;
            bHasTrickAffiliation = _dataSheet.bHasTrickAffiliation;
            eTrickAffiliation = _dataSheet.eTrickAffiliation;

            bCanDropExperience = _dataSheet.bDropExperience;
            bDisableLookDirectionRotation = _dataSheet.bDisableLookDirectionRotation;
            
            //Tier
            eEntityDefaultTier = _dataSheet.eEntityDefaultTier;
            // Starts equal to the default tier, so iGetTierDifference returns 0 until a tier
            // method is called.
            iEntityTier        = (int) eEntityDefaultTier;
            
            //Size
            m_eSize             = _dataSheet.eSize;
            m_iInternalSizeScale = (int) eSize;

            //Weight
            if (_dataSheet.Weight != null)
            {
                m_weight              = _dataSheet.Weight;
                // Without a sheet Weight, m_weight stays null and the weight counter stays 0.
                m_iInternalWeightScale = (int)m_weight.eWeight;
            }

            //Material
            m_materialData = _dataSheet.MaterialData;
            
            //Supertype
            m_eSupertype = _dataSheet.eSupertype;
            //Subtype
            m_eSubtype = _dataSheet.eSubtype;
            
            //Keywords
            bDontApplyInnateEffectGroupsOnTransform = _dataSheet.bDontApplyInnateEffectGroupsOnTransform;
            // Either copy every innate keyword, or copy all of them except those of
            // InanimateKeyword type. Either way the result is a new list owned by this instance.
            if (!_bRemoveInnateInanimateKeyword)
            {
                m_liInnateKeywords = new List<KeywordParameterPair>(_dataSheet.ArInnateKeywords);
            }
            else
            {
                m_liInnateKeywords = new List<KeywordParameterPair>();
                for (int j = 0; j < _dataSheet.ArInnateKeywords.Length; j++)
                {
                    if (!_dataSheet.ArInnateKeywords[j].m_keyword.bIsOfType<InanimateKeyword>())
                    {
                        m_liInnateKeywords.Add(_dataSheet.ArInnateKeywords[j]);
                    }
                }
            }

            //Effects
            liInnateEffectGroupData = _dataSheet.liInnateEffectGroupData;

            //Movement
            m_movementPattern = _dataSheet.MovementPattern;
            PlayerMovementPattern = _dataSheet.PlayerMovementPattern;

            //Health
            m_fHealth = m_fMaxHealth = _dataSheet.fGetMaxHealth(GameStateManager.bPlayingCoop);
            bHideHitpointChanges = _dataSheet.bHideHitpointChanges;
            bIsRevivable = _dataSheet.bIsRevivable;
            bTakesClampedDamage = _dataSheet.bTakesClampedDamage;
            bEnableCustomClampLimit = _dataSheet.bEnableCustomClampLimit;
            iClampLimit = _dataSheet.iClampLimit;
            bDoubleClampLimitDuringVulnerable = _dataSheet.bDoubleClampLimitDuringVulnerable;

            //Should enemy destroy themself on defeat? This is used on some projectile enemies
            bDestroySelf = _dataSheet.bDestroySelf;

            //DefeatedAbility
            OnDefeatAbility = _dataSheet.OnDefeatAbility;
            liOnDefeatEffectGroupData = _dataSheet.liOnDefeatEffectGroupData;
            OnDefeatPreventionCondition = _dataSheet.OnDefeatAbilityPreventionCondition;

            //Contact Effects
            liContactEffectGroupData = new List<ContactEffectGroupData>(_dataSheet.liContactEffectGroupData);
            CollisionEffectGroupData = _dataSheet.CollisionEffectGroupData;
            bIncludeEffectGroupOwner = _dataSheet.bIncludeEffectGroupOwner;
            SfxSelfOnCollision = _dataSheet.SfxSelfOnCollision;
            
            //Visuals
            VisualDataSO = _visualDataOverrideSO ?? _dataSheet.VisualDataSO;

            //Drops
            liDrops = _dataSheet.liDrops;
            dropTable = _dataSheet.DropTable;
        }

        #endregion Construction


        #region Public Methods

        /// <summary>
        /// Sets a new movement pattern.
        /// </summary>
        public void SetMovementPattern(EntityMovementPattern _movementPattern)
        {
             m_movementPattern = _movementPattern;
        }

        /// <summary>
        /// Calls straight into the current pattern with no null check, so a NullReferenceException
        /// is thrown when no movement pattern is set.
        /// </summary>
        public void SetBurstMovementCooldownAndDuration(float _fCooldown, float _fDuration)
        {
            m_movementPattern.SetBurstMovementCooldown(_fCooldown);
            m_movementPattern.SetBurstMovementDuration(_fDuration);
        }

        /// <summary>
        /// Returns 0 when there is no pattern and 1 when there is no AI data. Otherwise it returns
        /// the current preset's modifier, but only if a preset exists and bUseMovementModifier is
        /// set; in all other cases it returns 1.
        /// </summary>
        public float fGetMovementModifier()
        {
            if (m_movementPattern == null)
            {
                return 0;
            }

            if (m_EntityAIDataInstance == null)
            {
                return 1;
            }
            
            return m_EntityAIDataInstance.CurrentBehaviourPreset != null && m_EntityAIDataInstance.bUseMovementModifier ? m_EntityAIDataInstance.CurrentBehaviourPreset.BehaviourPresetData.fMovementModifier : 1;
        }

        /// <summary>
        /// Unlike fGetMovementModifier, this ignores bUseMovementModifier. The preset's modifier is
        /// passed whenever the AI data exists, is not destroyed, and has a current preset;
        /// otherwise 1 is passed.
        /// </summary>
        public float fGetBurstMovementDuration(EntityMovementPattern _movementPattern)
        {
            if (_movementPattern == null)
            {
                return 0;
            }

            return _movementPattern.fGetBurstMovementDuration(m_EntityAIDataInstance && m_EntityAIDataInstance.CurrentBehaviourPreset != null ? m_EntityAIDataInstance.CurrentBehaviourPreset.BehaviourPresetData.fMovementModifier : 1);
        }

        /// <summary>
        /// Returns the burst cooldown value from the current entity movement pattern.
        /// </summary>
        public float fGetBurstMovementCooldown(EntityMovementPattern _movementPattern)
        {
            if (_movementPattern == null)
            {
                return 0;
            }

            // This passes the same modifier as fGetBurstMovementDuration to the pattern's cooldown
            // getter.
            return _movementPattern.fGetBurstMovementCooldown(m_EntityAIDataInstance && m_EntityAIDataInstance.CurrentBehaviourPreset != null ? m_EntityAIDataInstance.CurrentBehaviourPreset.BehaviourPresetData.fMovementModifier : 1);
        }
        

        /// <summary>
        /// Resets the counter to the enum value, which discards any build-up from earlier increases
        /// or decreases.
        /// </summary>
        public void SetSize(EntityDataEnums.Size _eSize)
        {
            m_eSize             = _eSize;
            m_iInternalSizeScale = (int) _eSize;
        }
        
        /// <summary>
        /// Returns true only when the visible size changed. Example with iSizeLength 5: at size 4
        /// the counter goes to 5, the clamp keeps size 4, and the method returns false.
        /// </summary>
        public bool bIncreaseSize()
        {
            EntityDataEnums.Size eSizeStart = m_eSize;
            
            m_iInternalSizeScale++;
            m_eSize = (EntityDataEnums.Size)Mathf.Clamp(m_iInternalSizeScale, 0, EntityDataSheet.iSizeLength - 1);

            return m_eSize != eSizeStart;
        }

        public bool bDecreaseSize()
        {
            EntityDataEnums.Size eSizeStart = m_eSize;
            
            m_iInternalSizeScale--;
            m_eSize = (EntityDataEnums.Size)Mathf.Clamp(m_iInternalSizeScale, 0, EntityDataSheet.iSizeLength - 1);
            
            return m_eSize != eSizeStart;
        }

        /// <summary>
        /// Always ends up returning the current, clamped counter, because the unchanged case
        /// returns the start value, which equals it. Example with iWeightLength 3: a counter of 2
        /// rises to 3, is clamped back to 2, and the method returns 2. m_weight is not changed
        /// here.
        /// </summary>
        public int iIncreaseWeight()
        {
            int iWeightStart = m_iInternalWeightScale;
        
            Debug.Log(" before internalweightscale is : " + m_iInternalWeightScale.ToString());
            m_iInternalWeightScale++;            
            m_iInternalWeightScale = Mathf.Clamp(m_iInternalWeightScale, 0, EntityWeight.iWeightLength - 1);
            
            Debug.Log(" after clamping  internalweightscale is : " + m_iInternalWeightScale.ToString());
            if (m_iInternalWeightScale != iWeightStart)
            {
                return m_iInternalWeightScale;
            }

            return iWeightStart;
        }
        
        /// <summary>
        /// Mirrors iIncreaseWeight with a floor of 0. A counter of 0 stays 0 and the method returns
        /// 0.
        /// </summary>
        public int iDecreaseWeight()
        {
            int iWeightStart = m_iInternalWeightScale;
            
            m_iInternalWeightScale--;

            m_iInternalWeightScale = Mathf.Clamp(m_iInternalWeightScale, 0, EntityWeight.iWeightLength - 1);
            
            if (m_iInternalWeightScale != iWeightStart)
            {
                return m_iInternalWeightScale;
            }

            return iWeightStart;
        }

        /// <summary>
        /// Returns true only when a different object from the current one is given. The weight
        /// counter is left as it was.
        /// </summary>
        public bool bSetWeight(EntityWeight _entityWeight)
        {
            if (_entityWeight != m_weight)
            {
                m_weight = _entityWeight;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Only the current tier changes, not the default, so iGetTierDifference reports the offset
        /// this creates.
        /// </summary>
        public void SetEntityTier(EntityDataEnums.Tier _eEntityTier)
        {
            iEntityTier = (int) _eEntityTier;
        }

        /// <summary>
        /// The clamp's upper bound is the value itself, so only negative results are corrected.
        /// Example: tier 1 with modifier -3 gives -2, which becomes 0. There is no upper limit.
        /// </summary>
        public void ModifyEntityTier(int _iModifier)
        {
            iEntityTier += _iModifier;
            iEntityTier =  Mathf.Clamp(iEntityTier, 0, iEntityTier);
        }

        /// <summary>
        /// Positive when the tier was raised above the sheet default. Example: default tier 1 and
        /// current tier 3 give 2.
        /// </summary>
        public int iGetTierDifference()
        {
            return iEntityTier - (int)eEntityDefaultTier;
        }
        

        public void SetEntityMaterialData(EntityMaterialData _entityMaterialData)
        {
            m_materialData = _entityMaterialData;
        }

        /// <summary>
        /// Keeps health within 0 to max. Example with max 100 and health 90: +25 gives 100, and
        /// -120 gives 0.
        /// </summary>
        public void ModifyHealth(float _fModifyBy)
        {
            m_fHealth = Mathf.Clamp(m_fHealth + _fModifyBy, 0, m_fMaxHealth);
        }
        
        /// <summary>
        /// With a max health of 0, float division gives NaN or infinity instead of throwing.
        /// </summary>
        public float GetRelativeHealth()
        {
            return m_fHealth / m_fMaxHealth;
        }

        public void SetRelativeHealth(float _fRelativeHealth)
        {
            // The fraction is clamped to 0 to 1 first. Example with max 200: 0.25 sets health to
            // 50, and 1.5 sets it to 200.
            m_fHealth = Mathf.Clamp01(_fRelativeHealth) * m_fMaxHealth;
        }

        public void SetHealth(float _fValue)
        {
            // No clamping here, so health can go above max or below 0.
            m_fHealth = _fValue;
        }

        public void SetMaxHealth(float _fValue)
        {
            // Health is not adjusted, so it may end up above the new maximum.
            m_fMaxHealth = _fValue;
        }

        public void ModifyMaxHealth(float _fValue)
        {
            m_fMaxHealth += _fValue;
            // Health is only ever pulled down, never raised. Example: max 100 and health 80 with
            // -30 give max 70 and health 70, while +50 gives max 150 and keeps health at 80.
            m_fHealth     = Mathf.Min(m_fHealth, m_fMaxHealth);
        }
        
        public void SetAffiliation(EntityDataEnums.Affiliation _eAffiliation)
        {
            eAffiliation = _eAffiliation;
        }

        #endregion Public Methods
    }
}
