/*
 * Tracks one runtime use of an ability: the active getter and chain step, per-use copies of that
 * step's targeting, activation, movement, area and effect-group data, a charge power level, and
 * the owning entities. UpdateModificationData rebuilds all copies from the ability at the current
 * chain index and then lets EntityArtifacts alter them. IncrementChainIndex, ResetChainIndex and
 * every SetAbilityGetter overload end in that call. The ByPowerlevel getters then choose the
 * variant that matches eCurrentPowerLevel. The instance registers itself with its owners as a
 * destroy dependency, and is disposed directly, when the ability lookup yields null, or when
 * RemoveDependency takes out its last dependency.
 */
using System;
using System.Collections.Generic;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Maths;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AbilityArea;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.EntityAbilities
{
    public class AbilityUsageData : IDisposable, IEntityDependency
    {
        [Watch]
        private IAbilityGetter m_abilityGetter;
        /// <summary>
        /// Resolved from the getter on every read, so it follows the new step right after
        /// IncrementChainIndex and returns null once Dispose has cleared the getter.
        /// </summary>
        public AbilityBase Ability
        {
            get { return m_abilityGetter?.GetAbilityBase(m_iChainIndex); }
        }
        /// <summary>
        /// The active getter; it can differ from IOriginalAbility when the overload taking both
        /// getters sets them apart.
        /// </summary>
        public IAbilityGetter IAbilityGetter
        {
            get { return m_abilityGetter; }
        }

        [Watch]
        private int m_iChainIndex;
        public int iChainIndex
        {
            get { return m_iChainIndex; }
        }

        /// <summary>
        /// Filled from the ability by TryModifyAnimation, after which
        /// EntityArtifacts.ModifyAnimation receives this instance and can change them.
        /// </summary>
        public AnimatorOverrideController m_overrideAnimations;
        public AnimatorOverrideController m_copyParamsOverrideAnimations;
        public bool m_bUseMaskedRecoveryTransition;
        
        [Watch]
        private AbilityBase.AbilityTargetingData m_targetingData;
        public AbilityBase.AbilityTargetingData TargetingData
        {
            get { return m_targetingData; }
        }
        
        [Watch]
        private AbilityBase.AbilityActivationData m_activationData;
        public AbilityBase.AbilityActivationData ActivationData
        {
            get { return m_activationData; }
        }
        
        [Watch]
        private AbilityBase.AbilityMovementData m_movementData;
        public AbilityBase.AbilityMovementData MovementData
        {
            get { return m_movementData; }
        }
        
        /// <summary>
        /// Set only through SetAbilityAreaObject; neither the copy constructor nor Dispose touches
        /// it.
        /// </summary>
        private AbilityAreaObject m_abilityAreaObject;
        public AbilityAreaObject AbiltiyAreaObject
        {
            get { return m_abilityAreaObject; }
        }
        
        [Watch]
        private AbilityAreaData m_abilityAreaData;
        public AbilityAreaData AreaData
        {
            get { return m_abilityAreaData; }
        }
        
        [Watch]
        private AbilityAreaData m_abilityMediumAreaData;
        
        [Watch]
        private AbilityAreaData m_abilityMaxAreaData;

        /// <summary>
        /// The min list is rebuilt on every update; the medium and max lists are rebuilt only for
        /// power-charged abilities and are otherwise left as they were.
        /// </summary>
        public List<AbilityEffectGroupData> liMinAbilityEffectGroupData { get; private set; }
        public List<AbilityEffectGroupData> liMediumAbilityEffectGroupData { get; private set; }
        public List<AbilityEffectGroupData> liMaxAbilityEffectGroupData { get; private set; }
        
        /// <summary>
        /// Neither instance is carried over by the copy constructor; only the area preview is
        /// stopped and cleared, by TryStopAreaPreview and Dispose.
        /// </summary>
        public AutoRecycleParticleSystem m_vfxAreaPreviewInstance;
        public AutoRecycleParticleSystem m_vfxOnTargetInstance;
        
        /// <summary>
        /// Set only by the four-argument SetAbilityGetter and the copy constructor; the other
        /// overloads leave it unchanged.
        /// </summary>
        private Spells.SpellSelectionPreset.SpellSlot m_eSlotType;
        public Spells.SpellSelectionPreset.SpellSlot eSlotType
        {
            get { return m_eSlotType; }
        }

        /// <summary>
        /// Unlike Ability, this does not null-check the getter, so a getter must be set when it is
        /// read.
        /// </summary>
        public bool bActiveCastChainFinished
        {
            get { return m_abilityGetter.bIsLastAbility(m_iChainIndex); }
        }

        /// <summary>
        /// UpdateModificationData sets the level back to None; IncreasePowerLevel then steps None,
        /// Minimum, Medium, Maximum and stays at Maximum.
        /// </summary>
        public enum AbilityPowerlevel
        {
            None,
            Minimum,
            Medium,
            Maximum
        }
        
        public AbilityPowerlevel eCurrentPowerLevel { get; private set; }
        public IAbilityGetter IOriginalAbility { get; set; }
        /// <summary>
        /// Shared by both constructors, each taking the current value and then incrementing it, so
        /// ids run 0, 1, 2 and so on until ClearStatics sets the counter back to 0, after which ids
        /// repeat.
        /// </summary>
        private static uint s_IdCounter;
        
        public readonly uint m_iId;

        public GameConstants.AbilityConstants.AbilityPotency m_abilityPotency;
        /// <summary>
        /// Not copied by the copy constructor; Dispose sets it back to false.
        /// </summary>
        public bool m_bEnteredAnyActivationState;

        public Entity OwnerEntity { get; private set; }
        public Entity OriginalOwnerEntity { get; private set; }
        
        /// <summary>
        /// Not invoked here; the copy constructor shares the same delegate and Dispose clears it.
        /// </summary>
        public Func<bool> m_canUseNextChainAbilityCallback;
        
        [Watch]
        private HashSet<object> m_hashDependencies = new HashSet<object>();
        
        /// <summary>
        /// Assigns only an id. The power level starts at None, the multiplier at 1 and everything
        /// else empty until SetAbilityGetter runs.
        /// </summary>
        public AbilityUsageData()
        {
            m_iId = s_IdCounter++;
        }

        /// <summary>
        /// Takes a fresh id and copies the already-modified data by reference without rerunning
        /// UpdateModificationData, so both instances share the same targeting, activation,
        /// movement, area and effect-list objects. The power level, preview instances,
        /// activation-state flag and dependencies are not copied.
        /// </summary>
        public AbilityUsageData(AbilityUsageData _copy)
        {
            m_iId = s_IdCounter++;

            m_abilityGetter = _copy.m_abilityGetter;
            IOriginalAbility = _copy.IOriginalAbility;
            m_abilityPotency = _copy.m_abilityPotency;
            m_iChainIndex = _copy.m_iChainIndex;
            m_overrideAnimations = _copy.m_overrideAnimations;
            m_copyParamsOverrideAnimations = _copy.m_copyParamsOverrideAnimations;
            m_bUseMaskedRecoveryTransition = _copy.m_bUseMaskedRecoveryTransition;
            
            m_targetingData = _copy.TargetingData;
            
            m_activationData = _copy.ActivationData;
            m_movementData = _copy.MovementData;
            
            liMinAbilityEffectGroupData = _copy.liMinAbilityEffectGroupData;
            liMediumAbilityEffectGroupData = _copy.liMediumAbilityEffectGroupData;
            liMaxAbilityEffectGroupData = _copy.liMaxAbilityEffectGroupData;
            
            m_canUseNextChainAbilityCallback = _copy.m_canUseNextChainAbilityCallback;

            m_abilityAreaData = _copy.AreaData;
            m_abilityMediumAreaData = _copy.m_abilityMediumAreaData;
            m_abilityMaxAreaData = _copy.m_abilityMaxAreaData;
            
            m_eSlotType = _copy.eSlotType;
            fActivationMultiplier = _copy.fActivationMultiplier;

            // Goes through the setters rather than plain assignment so the copy registers itself
            // with each owner through AddDestroyDependency.
            SetOriginalEntityOwner(_copy.OriginalOwnerEntity);
            SetEntityOwner(_copy.OwnerEntity);
        }

        /// <summary>
        /// Moves one step within a bound of iGetLastIndex() + 1 (for example 3 for a last index of
        /// 2), then rebuilds all per-use data for the new step, which also sets the power level
        /// back to None.
        /// </summary>
        public void IncrementChainIndex(EntityArtifacts _entityArtifacts)
        {
            MathHelper.ModifyZeroBasedIndex(ref m_iChainIndex, 1, m_abilityGetter.iGetLastIndex() + 1);
            UpdateModificationData(_entityArtifacts);
        }

        /// <summary>
        /// With null artifacts the data is rebuilt from the ability alone, and SetAbilityTier takes
        /// the owner-tier or default-tier path.
        /// </summary>
        public void ResetChainIndex(EntityArtifacts _entityArtifacts = null)
        {
            m_iChainIndex = 0;
            UpdateModificationData(_entityArtifacts);
        }

        public void IncreasePowerLevel()
        {
            eCurrentPowerLevel = GetNextPowerLevel();
        }

        /// <summary>
        /// Pure lookup with no side effect. Maximum maps to itself, so repeated IncreasePowerLevel
        /// calls saturate; the final return only covers values outside the enum.
        /// </summary>
        public AbilityPowerlevel GetNextPowerLevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.None: return AbilityPowerlevel.Minimum;
                case AbilityPowerlevel.Minimum: return AbilityPowerlevel.Medium;
                case AbilityPowerlevel.Medium: return AbilityPowerlevel.Maximum;
                case AbilityPowerlevel.Maximum: return AbilityPowerlevel.Maximum;
            }

            return eCurrentPowerLevel;
        }

        #region ModifyingData

        /// <summary>
        /// Returns the value one level above the current one, capped at max: None gives
        /// m_fChargeTime, Minimum gives the medium time, and Medium or Maximum give the max time.
        /// </summary>
        public float fGetChargeTimeByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Minimum: return m_activationData.m_fMediumChargeTime;
                case AbilityPowerlevel.Medium: return m_activationData.m_fMaxChargeTime;
                case AbilityPowerlevel.Maximum: return m_activationData.m_fMaxChargeTime;
                default: return m_activationData.m_fChargeTime;
            }
        }

        /// <summary>
        /// Same one-level-up offset as the charge time: None gives the base cost, Minimum the
        /// medium cost, Medium and Maximum the max cost.
        /// </summary>
        public int iGetActivationCostByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Minimum: return m_activationData.m_iMediumActivationCost;
                case AbilityPowerlevel.Medium: return m_activationData.m_iMaxActivationCost;
                case AbilityPowerlevel.Maximum: return m_activationData.m_iMaxActivationCost;
                default: return m_activationData.m_iActivationCost;
            }
        }
        
        /// <summary>
        /// No offset here: None and Minimum share the base projectile data, while Medium and
        /// Maximum get their own.
        /// </summary>
        public ProjectileData GetProjectileDataByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Medium: return m_targetingData.m_mediumProjectileData;
                case AbilityPowerlevel.Maximum: return m_targetingData.m_maxProjectileData;
                default: return m_targetingData.m_projectileData;
            }
        }

        /// <summary>
        /// Same mapping as the projectile data: None and Minimum use the base trajectory.
        /// </summary>
        public TrajectoryData GetTrajectoryDataByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Medium: return m_targetingData.m_mediumTrajectoryData;
                case AbilityPowerlevel.Maximum: return m_targetingData.m_maxTrajectoryData;
                default: return m_targetingData.m_trajectoryData;
            }
        }
        
        /// <summary>
        /// None has no entering sound and returns null, so callers must handle null.
        /// </summary>
        public AudioClipData GetEnterPowerlevelSfx()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Minimum: return m_activationData.m_sfxEnterMinPowerLevel;
                case AbilityPowerlevel.Medium: return m_activationData.m_sfxEnterMediumPowerLevel;
                case AbilityPowerlevel.Maximum: return m_activationData.m_sfxEnterMaxPowerLevel;
                default: return null;
            }
        }
        
        /// <summary>
        /// None and Minimum share the base one-shot sound.
        /// </summary>
        public AudioClipData GetActivateOneShotSfxByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Medium: return m_activationData.m_sfxMediumActivateOneShot;
                case AbilityPowerlevel.Maximum: return m_activationData.m_sfxMaxActivateOneShot;
                default: return m_activationData.m_sfxActivateOneShot;
            }
        }
        
        /// <summary>
        /// As with the entering sound, None returns null.
        /// </summary>
        public AutoRecycleParticleSystem GetEnterPowerlevelVfx()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Minimum: return m_activationData.m_vfxEnterMinPowerLevel;
                case AbilityPowerlevel.Medium: return m_activationData.m_vfxEnterMediumPowerLevel;
                case AbilityPowerlevel.Maximum: return m_activationData.m_vfxEnterMaxPowerLevel;
                default: return null;
            }
        }
        
        /// <summary>
        /// None and Minimum share the base on-self effect.
        /// </summary>
        public AutoRecycleParticleSystem GetActivationOnSelfVfxByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Medium: return m_activationData.m_vfxMediumActivateOnSelf;
                case AbilityPowerlevel.Maximum: return m_activationData.m_vfxMaxActivateOnSelf;
                default: return m_activationData.m_vfxActivateOnSelf;
            }
        }

        /// <summary>
        /// Medium and Maximum return null when the ability defines no area data for that level.
        /// </summary>
        public AbilityAreaData GetAreaDataByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Medium: return m_abilityMediumAreaData;
                case AbilityPowerlevel.Maximum: return m_abilityMaxAreaData;
                default: return m_abilityAreaData;
            }
        }
        
        /// <summary>
        /// Medium and Maximum lists are filled only for power-charged abilities.
        /// </summary>
        public List<AbilityEffectGroupData> liGetEffectGroupDataByPowerlevel()
        {
            switch (eCurrentPowerLevel)
            {
                case AbilityPowerlevel.Medium: return liMediumAbilityEffectGroupData;
                case AbilityPowerlevel.Maximum: return liMaxAbilityEffectGroupData;
                default: return liMinAbilityEffectGroupData;
            }
        }

        #endregion

        #region Setup
        
        /// <summary>
        /// Unregisters from the previous owner before registering with the new one, so passing the
        /// same entity removes and then re-adds it. Null only unregisters, and Dispose relies on
        /// that.
        /// </summary>
        public void SetEntityOwner(Entity _entity)
        {
            if (OwnerEntity != null)
            {
                OwnerEntity.RemoveDestroyDependency(this);
            }

            OwnerEntity = _entity;

            if (OwnerEntity != null)
            {
                OwnerEntity.AddDestroyDependency(this);
            }
        }
        
        /// <summary>
        /// Same unregister-then-register order as SetEntityOwner, applied to the original owner.
        /// </summary>
        public void SetOriginalEntityOwner(Entity _entity)
        {
            if (OriginalOwnerEntity != null)
            {
                OriginalOwnerEntity.RemoveDestroyDependency(this);
            }

            OriginalOwnerEntity = _entity;

            if (OriginalOwnerEntity != null)
            {
                OriginalOwnerEntity.AddDestroyDependency(this);
            }
        }
        
        /// <summary>
        /// The only overload that sets the slot type; it treats _ability as its own original.
        /// </summary>
        public void SetAbilityGetter(IAbilityGetter _ability, EntityArtifacts _entityArtifacts, int _iChainIndex, Spells.SpellSelectionPreset.SpellSlot _eSlotType)
        {
            m_abilityGetter = _ability;
            IOriginalAbility = _ability;
            m_iChainIndex = _iChainIndex;
            m_eSlotType = _eSlotType;
            
            UpdateModificationData(_entityArtifacts);
        }
        
        /// <summary>
        /// Defaults to no artifacts and chain step 0, and leaves the slot type unchanged.
        /// </summary>
        public void SetAbilityGetter(IAbilityGetter _ability, EntityArtifacts _entityArtifacts = null, int _iChainIndex = 0)
        {
            SetAbilityGetter(_ability, _ability, _entityArtifacts, _iChainIndex);
        }
        
        /// <summary>
        /// Lets the active getter differ from the one it came from; SetAbilityTier takes the guid
        /// from the original when one is set.
        /// </summary>
        public void SetAbilityGetter(IAbilityGetter _ability, IAbilityGetter strOriginatedAbility, EntityArtifacts _entityArtifacts, int _iChainIndex)
        {
            m_abilityGetter = _ability;
            IOriginalAbility = strOriginatedAbility;
            m_iChainIndex = _iChainIndex;
            UpdateModificationData(_entityArtifacts);
        }
        
        /// <summary>
        /// Resets the power level to None and then rebuilds everything for the current step. If the
        /// getter is null or yields no ability at this index, it disposes instead, which clears the
        /// owners and the data.
        /// </summary>
        public void UpdateModificationData(EntityArtifacts _entityArtifacts)
        {
            eCurrentPowerLevel = AbilityPowerlevel.None;
            
            var ability = m_abilityGetter?.GetAbilityBase(m_iChainIndex);
            if (ability != null)
            {
                // Reads OwnerEntity, so owners set after this call do not affect the tier until
                // the next update.
                SetAbilityTier(_entityArtifacts);
                
                var bHasArtifactsComponent = _entityArtifacts != null;
                
                // Each helper first copies from the ability and then returns early without
                // artifacts. Activation must come before effect groups, because
                // TryModifyEffectGroupData reads bIsPowerChargedAbility from the fresh activation
                // copy.
                TryModifyAnimation(_entityArtifacts, ability, bHasArtifactsComponent);
                TryModifyTargetingData(_entityArtifacts, ability, bHasArtifactsComponent);
                TryModifyActivationData(_entityArtifacts, ability, bHasArtifactsComponent);
                TryModifyMovementData(_entityArtifacts, ability, bHasArtifactsComponent);
                TryModifyAreaData(_entityArtifacts, ability, bHasArtifactsComponent);
                TryModifyEffectGroupData(_entityArtifacts, ability, bHasArtifactsComponent);
            }
            else
            {
                Dispose();
            }
        }

        private void TryModifyAnimation(EntityArtifacts _entityArtifacts, AbilityBase _ability, bool _bHasArtifactsComponent)
        {
            // Always overwritten from the ability, which discards artifact changes from a previous
            // step.
            m_overrideAnimations = _ability.OverrideAnimations;
            m_copyParamsOverrideAnimations = _ability.CopyParamsOverrideAnimations;
            m_bUseMaskedRecoveryTransition = _ability.bUseMaskedRecoveryTransition;

            if (!_bHasArtifactsComponent)
            {
                return;
            }
            
            _entityArtifacts.ModifyAnimation(_ability, this);
        }

        private void TryModifyTargetingData(EntityArtifacts _entityArtifacts, AbilityBase ability, bool bHasArtifactsComponent)
        {
            m_targetingData = ability.TargetingData.ShallowCopy();

            if (!bHasArtifactsComponent)
            {
                return;
            }
            
            _entityArtifacts.ModifyTargeting(ability, m_targetingData);
        }
        
        private void TryModifyActivationData(EntityArtifacts _entityArtifacts, AbilityBase ability, bool bHasArtifactsComponent)
        {
            // Copied before the flag is forced, so the ability's own activation data keeps its
            // value.
            m_activationData = ability.ActivationData.ShallowCopy();
            // Every use is set to hold-to-cast whatever the ability holds, and artifacts may still
            // change it afterwards.
            m_activationData.m_bHoldToCast = true;

            if (!bHasArtifactsComponent)
            {
                return;
            }
            
            _entityArtifacts.ModifyActivation(ability, m_activationData);
        }
        
        private void TryModifyMovementData(EntityArtifacts _entityArtifacts, AbilityBase ability, bool bHasArtifactsComponent)
        {
            // Built through the movement data's copy constructor rather than ShallowCopy.
            m_movementData = new AbilityBase.AbilityMovementData(ability.MovementData);

            if (!bHasArtifactsComponent)
            {
                return;
            }
            
            _entityArtifacts.ModifyMovement(ability, m_movementData);
        }
        
        private void TryModifyAreaData(EntityArtifacts _entityArtifacts, AbilityBase ability, bool bHasArtifactsComponent)
        {
            // The base area data has no null check, so the ability must define it; the medium and
            // max data are optional.
            m_abilityAreaData = ability.AreaData.DeepCopy(ability.AreaData);
            m_abilityMediumAreaData = ability.MediumAreaData?.DeepCopy(ability.MediumAreaData);
            m_abilityMaxAreaData = ability.MaxAreaData?.DeepCopy(ability.MaxAreaData);
            if (!bHasArtifactsComponent)
            {
                return;
            }
            
            // Each level's copy is passed with its own level tag, and the base data counts as
            // Minimum.
            _entityArtifacts.ModifyAbilityArea(ability, m_abilityAreaData, AbilityPowerlevel.Minimum);
            
            if (m_abilityMediumAreaData != null)
            {
                _entityArtifacts.ModifyAbilityArea(ability, m_abilityMediumAreaData, AbilityPowerlevel.Medium);
            }
            
            if (m_abilityMaxAreaData != null)
            {
                _entityArtifacts.ModifyAbilityArea(ability, m_abilityMaxAreaData, AbilityPowerlevel.Maximum);
            }
        }
        
        /// <summary>
        /// Artifacts receive this instance rather than the lists, and
        /// ModifyExistingEffectGroupDatas runs for every relevant level before AddAdditionalEffects
        /// runs for any level.
        /// </summary>
        private void TryModifyEffectGroupData(EntityArtifacts entityArtifacts, AbilityBase ability, bool bHasArtifactsComponent)
        {
            liMinAbilityEffectGroupData = ability.GetEffectGroupDataDeepCopy(ability.liAbilityEffectGroups);
            
            if (ActivationData.bIsPowerChargedAbility)
            {
                liMediumAbilityEffectGroupData = ability.GetEffectGroupDataDeepCopy(ability.liMediumAbilityEffectGroups);
                liMaxAbilityEffectGroupData = ability.GetEffectGroupDataDeepCopy(ability.liMaximumAbilityEffectGroups);
            }

            if (!bHasArtifactsComponent)
            {
                return;
            }
            
            entityArtifacts.ModifyExistingEffectGroupDatas(this, ability, AbilityPowerlevel.Minimum);
            
            if (ActivationData.bIsPowerChargedAbility)
            {
                entityArtifacts.ModifyExistingEffectGroupDatas(this, ability, AbilityPowerlevel.Medium);
                entityArtifacts.ModifyExistingEffectGroupDatas(this, ability, AbilityPowerlevel.Maximum);
            }
            
            entityArtifacts.AddAdditionalEffects(this, ability, AbilityPowerlevel.Minimum);

            if (ActivationData.bIsPowerChargedAbility)
            {
                entityArtifacts.AddAdditionalEffects(this, ability, AbilityPowerlevel.Medium);
                entityArtifacts.AddAdditionalEffects(this, ability, AbilityPowerlevel.Maximum);
            }
        }

        /// <summary>
        /// Writes the tier onto the AbilityBase returned by Ability, not into a per-use copy.
        /// Without artifacts or an entity controller, a bCopyUserTier ability with an owner takes
        /// the owner's entity tier and otherwise uses its default tier. With a controller, the same
        /// owner shortcut applies first, and otherwise the controller's eGetAbilityTier decides.
        /// </summary>
        private void SetAbilityTier(EntityArtifacts _entityArtifacts)
        {
            if (_entityArtifacts == null || _entityArtifacts.Entity.EntityController == null)
            {
                // Use Shortcut Tier
                if (OwnerEntity != null && Ability.bCopyUserTier)
                {
                    Ability.iAbilityTier = OwnerEntity.DataSheetInstance.iEntityTier;
                    return;
                }
                
                // Use Default Tier
                Ability.iAbilityTier = (int)Ability.eAbilityDefaultTier;
            }
            else
            {
                // Use Shortcut Tier
                if (OwnerEntity != null && Ability.bCopyUserTier)
                {
                    Ability.iAbilityTier = OwnerEntity.DataSheetInstance.iEntityTier;
                    return;
                }
                
                // Get Modified Tier
                var strGuid = IOriginalAbility != null ? IOriginalAbility.strGuid : IAbilityGetter.strGuid; 
                Ability.iAbilityTier = (int) _entityArtifacts.Entity.EntityController.eGetAbilityTier(strGuid, IAbilityGetter, m_iChainIndex);
            }
        }

        /// <summary>
        /// Only stores the reference; nothing here clears or releases it.
        /// </summary>
        public void SetAbilityAreaObject(AbilityAreaObject _abilityAreaObject)
        {
            m_abilityAreaObject = _abilityAreaObject;
        }

        /// <summary>
        /// Copied by the copy constructor and kept across UpdateModificationData and Dispose.
        /// </summary>
        public void UpdateActivationMultiplier(float _fActivationMultiplier)
        {
            fActivationMultiplier = _fActivationMultiplier;
        }

        /// <summary>
        /// Duplicate adds do nothing, and adding never triggers Dispose.
        /// </summary>
        public void AddDependency(object _dependency)
        {
            if (m_hashDependencies.Contains(_dependency))
            {
                return;
            }
            
            m_hashDependencies.Add(_dependency);
        }
        
        /// <summary>
        /// Disposes only when a removal actually happened and left the set empty. Removing an
        /// unknown object does nothing, and a use that never had dependencies is never disposed
        /// this way.
        /// </summary>
        public void RemoveDependency(object _dependency)
        {
            if (m_hashDependencies.Remove(_dependency))
            {
                if (m_hashDependencies.Count == 0)
                {
                    Dispose();
                }
            }
        }
        
        /// <summary>
        /// Stops emission and drops the reference, so a second call returns early.
        /// </summary>
        public void TryStopAreaPreview()
        {
            if (m_vfxAreaPreviewInstance == null)
            {
                return;
            }
            
            m_vfxAreaPreviewInstance.Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
            m_vfxAreaPreviewInstance = null;
        }
        
        /// <summary>
        /// Resets the id counter so ids start again at 0.
        /// </summary>
        public static void ClearStatics()
        {
            s_IdCounter = 0;
        }

        #endregion

        /// <summary>
        /// Raised first in Dispose, while owners and data are still set. Dispose does not clear it,
        /// so handlers run again on each later Dispose.
        /// </summary>
        public event Action m_onBeforeDispose;

        /// <summary>
        /// Can run more than once, from UpdateModificationData, RemoveDependency or a direct call,
        /// and each step copes with already-cleared state. It leaves the chain index, slot type,
        /// power level, effect lists, animation overrides, dependencies and multiplier untouched.
        /// </summary>
        public void Dispose()
        {
            m_onBeforeDispose?.Invoke();
            
            SetEntityOwner(null);
            SetOriginalEntityOwner(null);
            
            m_bEnteredAnyActivationState = false;
            
            TryStopAreaPreview();
            
            m_abilityGetter = null;
            m_activationData = null;
            m_targetingData = null;
            m_movementData = null;
            m_abilityAreaData = null;
            m_abilityMediumAreaData = null;
            m_abilityMaxAreaData = null;
            IOriginalAbility = null;
            m_canUseNextChainAbilityCallback = null;
        }
        
        /// <summary>
        /// Uses the per-instance id, so two uses of the same ability print differently.
        /// </summary>
        public override string ToString()
        {
            return $"AbilityUsageData_{m_iId}";
        }

        /// <summary>
        /// Defaults to 1 and changes only through UpdateActivationMultiplier or the copy
        /// constructor.
        /// </summary>
        public float fActivationMultiplier { get; private set; } = 1f;
    }
}
