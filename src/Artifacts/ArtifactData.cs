/*
 * Defines an artifact asset that patches the runtime data of an ability and can also be sold,
 * bought and unlocked. Each Modify method receives one block of the ability's data from the caller
 * and overwrites only the fields whose matching bModify flag is set here, so every other field
 * keeps the value the base ability gave it. Area data is picked by power level, and None shares
 * the minimum slot with Minimum. An assigned area preset replaces the whole area; without one,
 * per-field overrides apply. Effect groups are either appended per power level or edited in place
 * by list index, while the shop, unlock and display members read the display data asset and hand
 * purchases to the shop, drop and possession singletons.
 */
using WelroRix.Singletons;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

using EntityAbility = ELLEDEX.EntityAbilities.AbilityBase;
using AbilityActivationData = ELLEDEX.EntityAbilities.AbilityBase.AbilityActivationData;
using AbilityTargetingData = ELLEDEX.EntityAbilities.AbilityBase.AbilityTargetingData;
using AbilityMovementData = ELLEDEX.EntityAbilities.AbilityBase.AbilityMovementData;
using AbilityPowerLevel = ELLEDEX.EntityAbilities.AbilityUsageData.AbilityPowerlevel;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using WelroRix.Unity;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;
using ELLEDEX.AbilityArea;
using ELLEDEX.Shop;
using ELLEDEX.StatTrackingSystem;
using ELLEDEX.DropFramework;

namespace ELLEDEX.Artifacts
{
	/// <summary>
	/// Assets are created from the editor menu with the default file name prefix "Artifact_", and
	/// strUnlockableDisplayName strips that prefix when it builds its label.
	/// </summary>
	[CreateAssetMenu(fileName = "Artifact_", menuName = "Artifact/Artifact")]
	public class ArtifactData : ScriptableObject, IShopItem, IAssetGuidProvider, IAbilityArtifact, IProgressionUnlockable
	{
		#region Data
		internal const float c_strModifyCheckBoxWidth = 20f;
		internal const float c_fPropertySpacing = 2f;

		/// <summary>
		/// Backing field for strGuid. This class never generates the value; it only stores what the
		/// setter receives.
		/// </summary>
		[SerializeField] private string m_strGUID;
		[SerializeField] private string m_strName;
		[SerializeField] private string m_strDescription;
		/// <summary>
		/// Source of the name, description, sub-description and icon. The display getters below
		/// read it through ?., so they return null rather than throwing when no asset is assigned.
		/// </summary>
		[SerializeField] private UIDisplayDataContainer_SO m_displayDataSO;
		/// <summary>
		/// Price exposed through iResourceCost. A value of zero or below makes bHasResourceCost
		/// false.
		/// </summary>
		[SerializeField] private int m_iResourceCost;
		[SerializeField] private PlayerResources.ResourceType m_eResourceType;
		/// <summary>
		/// Serialized but hidden in the inspector. It is exposed read-only through eType, and
		/// nothing in this class writes it.
		/// </summary>
		[SerializeField, HideInInspector] private ArtifactType m_eType;
		/// <summary>
		/// The ability this artifact patches. It may be null: bHasNoModifyAbility then reports
		/// true, and the Unmodified helpers fall back to null and false.
		/// </summary>
		[SerializeField] private EntityAbility m_modifyAbility;
		[SerializeField] private GameplayStat_SO m_collectedAmountStatSO;
		/// <summary>
		/// While this is unassigned, bShowCreateFinishedDungeonRunStatButton is true.
		/// </summary>
		[SerializeField] private GameplayStat_SO m_finishedDungeonRunStatSO;

		// Animation Data
		[SerializeField] private bool m_bModifyOverrideAnimation = false;
		/// <summary>
		/// ModifyAnimation writes this only while m_bModifyOverrideAnimation is set.
		/// </summary>
		[SerializeField] private AnimatorOverrideController m_overrideAnimations;
		/// <summary>
		/// The flag decides whether ModifyAnimation touches the masked recovery setting at all; the
		/// next field is the value it then writes.
		/// </summary>
		[SerializeField] private bool m_bModifyMaskedRecoveryTransition = false;
		[SerializeField] private bool m_bUseMaskedRecoveryTransition = false;

		// Activation
		[SerializeField] private ArtifactActivationData m_artifactActivationData;

		// Targeting Data
		[SerializeField] private ArtifactTargetingData m_artifactTargetingData;

		//	Movement Data
		[SerializeField] private ArtifactMovementData m_artifactMovementData;

		// Area Data
		[SerializeField] private bool m_bModifyMinAreaPreset;
		/// <summary>
		/// A non-null preset here makes ModifyAbilityArea replace the whole area at None and
		/// Minimum power. m_minArtifactAreaData is then ignored for that level.
		/// </summary>
		[SerializeField] private AbilityAreaPreset m_minArtifactAreaPreset;
		/// <summary>
		/// Per-field overrides for None and Minimum power. FormerlySerializedAs also loads data
		/// serialized under m_artifactAbilityAreaData into this field.
		/// </summary>
		[SerializeField, FormerlySerializedAs("m_artifactAbilityAreaData")] private ArtifactAbilityAreaData m_minArtifactAreaData;

		/// <summary>
		/// Like the minimum flag, this is read only by the display helpers below. ModifyAbilityArea
		/// checks the preset reference, not this flag.
		/// </summary>
		[SerializeField] private bool m_bModifyMediumAreaPreset;
		/// <summary>
		/// A non-null preset replaces the whole area at Medium power.
		/// </summary>
		[SerializeField] private AbilityAreaPreset m_mediumArtifactAreaPreset;
		/// <summary>
		/// Per-field overrides for Medium power, used only while m_mediumArtifactAreaPreset is
		/// null.
		/// </summary>
		[SerializeField] private ArtifactAbilityAreaData m_mediumArtifactAreaData;

		/// <summary>
		/// Read only by the maximum display helpers, not by ModifyAbilityArea.
		/// </summary>
		[SerializeField] private bool m_bModifyMaxAreaPreset;
		/// <summary>
		/// A non-null preset replaces the whole area at Maximum power.
		/// </summary>
		[SerializeField] private AbilityAreaPreset m_maxArtifactAreaPreset;
		/// <summary>
		/// Per-field overrides for Maximum power, used only while m_maxArtifactAreaPreset is null.
		/// </summary>
		[SerializeField] private ArtifactAbilityAreaData m_maxArtifactAreaData;

		// EffectGroup Data
		[SerializeField] private ArtifactAbilityEffectGroupDataCollection m_artifactAbilityEffectGroupCollection;

		/// <summary>
		/// True while no dungeon-run stat asset is assigned.
		/// </summary>
		private bool bShowCreateFinishedDungeonRunStatButton => (m_finishedDungeonRunStatSO == null);

		#endregion

		#region Properties

		#region IUnlockable Properties

		/// <summary>
		/// Builds a two-line rich-text label: the asset name after its first underscore in bold,
		/// then the localized name in italics.
		/// </summary>
		public string strUnlockableDisplayName
		{
			get
			{
				// For "Artifact_Fireball", IndexOf returns 8 and Substring(9) yields "Fireball".
				// Without an underscore, IndexOf returns -1 and Substring(0) keeps the whole name.
				int iIndexSeparator = name.IndexOf('_');
				return "<b>" + name.Substring(iIndexSeparator + 1) + "</b>" +
					"\n<i>" + strGetName() + "</i>";
			}
		}

		/// <summary>
		/// Shares the localized description used by the shop.
		/// </summary>
		public string strUnlockableDescription
		{
			get => strGetDescription();
		}

		#endregion


		#region Display Data Properties

		public LocalizedString LocalizedName
		{
			// Null when no display asset is assigned.
			get => m_displayDataSO?.Name.LocalizedString;
		}

		public LocalizedString LocalizedDescription
		{
			get => m_displayDataSO?.Description.LocalizedString;
		}

		public UIDisplayDataContainer_SO UIDisplayDataSO => m_displayDataSO;

		#endregion


		/// <summary>
		/// Plain read and write access to the serialized identifier, with no checks on the value.
		/// </summary>
		public string strGuid
		{
			get
			{
				return m_strGUID;
			}
			set
			{
				m_strGUID = value;

				return;
			}
		}

		/// <summary>
		/// Null when no display asset is assigned; GetShopItemIcon returns this same value.
		/// </summary>
		public Sprite Icon => m_displayDataSO?.Icon;


		#region Resource Cost

		public int iResourceCost
		{
			get => m_iResourceCost;
		}

		/// <summary>
		/// Zero counts as no cost, and negative values also give false.
		/// </summary>
		private bool bHasResourceCost => m_iResourceCost > 0;

		public PlayerResources.ResourceType eResourceType
		{
			get => m_eResourceType;
		}

		#endregion

		public ArtifactType eType => m_eType;

		#region ModifyAbility Properties

		public EntityAbility ModifyAbility => m_modifyAbility;

		/// <summary>
		/// The same object as ModifyAbility, typed as the getter interface.
		/// </summary>
		public IAbilityGetter IModifyAbility => m_modifyAbility;

		public GameplayStat_SO CollectedAmountStatSO => m_collectedAmountStatSO;

		public GameplayStat_SO FinishedDungeonRunStatSO => m_finishedDungeonRunStatSO;

		/// <summary>
		/// True when there is no base ability to patch.
		/// </summary>
		private bool bHasNoModifyAbility => m_modifyAbility == null;

		#region Overwrites from ModifyAbility

		#region Animation Overwrites

		/// <summary>
		/// The base ability's animator override, or null when no ability is assigned.
		/// </summary>
		private AnimatorOverrideController UnmodifiedAnimatorOverride => m_modifyAbility?.OverrideAnimations;

		/// <summary>
		/// This is a computed property despite its field-style name. It returns the base ability's
		/// masked recovery flag, or false when there is no ability.
		/// </summary>
		private bool m_bUnmodifiedMaskedRecoveryTransition
		{
			get
			{
				if (m_modifyAbility != null)
				{
					return m_modifyAbility.bUseMaskedRecoveryTransition;
				}

				return false;
			}
		}
		#endregion

		#region Area Preset Overwrites

		/// <summary>
		/// Returns AbilityBase.ModifiedColor while the minimum preset flag is set and
		/// AbilityBase.UnmodifiedColor otherwise. The medium and maximum versions below follow the
		/// same rule.
		/// </summary>
		private Color GetColorMinArtifactPreset => m_bModifyMinAreaPreset == true ? AbilityBase.ModifiedColor : AbilityBase.UnmodifiedColor;

		private bool bEnableMinAreaPreset => m_bModifyMinAreaPreset;

		/// <summary>
		/// Per-field minimum area data is shown only while the preset flag is off, because
		/// ModifyAbilityArea uses either a preset or per-field data, never both.
		/// </summary>
		private bool bShowAreaData
		{
			get
			{
				return !m_bModifyMinAreaPreset;
			}
		}

		private Color GetColorMediumArtifactPreset => m_bModifyMediumAreaPreset == true ? AbilityBase.ModifiedColor : AbilityBase.UnmodifiedColor;

		/// <summary>
		/// True only when the activation data's resolved activation type is Powercharged. It gates
		/// the medium and maximum area helpers below.
		/// </summary>
		private bool bShowPoweredAreaDatas => m_artifactActivationData.eActualActivationType == ELLEDEX.EntityAbilities.AbilityBase.ActivationType.Powercharged;

		private bool bEnableMediumAreaPreset => m_bModifyMediumAreaPreset;

		/// <summary>
		/// Requires powercharged activation and the medium preset flag to be off. With either
		/// condition unmet, the medium data stays hidden.
		/// </summary>
		private bool bShoweMediumAreaData
		{
			get
			{
				return bShowPoweredAreaDatas && !m_bModifyMediumAreaPreset;
			}
		}

		private Color GetColorMaxArtifactPreset => m_bModifyMaxAreaPreset == true ? AbilityBase.ModifiedColor : AbilityBase.UnmodifiedColor;

		private bool bEnableMaxAreaPreset => m_bModifyMaxAreaPreset;

		/// <summary>
		/// Same rule as the medium helper, applied to the maximum level.
		/// </summary>
		private bool bShowMaxAreaData
		{
			get
			{
				return bShowPoweredAreaDatas && !m_bModifyMaxAreaPreset;
			}
		}

		#endregion
		#endregion

		public ArtifactAbilityEffectGroupDataCollection ArtifactAbilityEffectGroupCollection => m_artifactAbilityEffectGroupCollection;

		#endregion

		#endregion

		#region Methods

		#region Modify AbilityData

		/// <summary>
		/// Patches the animation fields of the given usage data in place. Each of the two settings
		/// is guarded by its own flag, so one can change without the other.
		/// </summary>
		public void ModifyAnimation(AbilityUsageData _abilityUsageData)
		{
			if (m_bModifyOverrideAnimation == true)
			{
				// With the flag on, a null m_overrideAnimations still replaces the ability's
				// controller.
				_abilityUsageData.m_overrideAnimations = m_overrideAnimations;
			}

			if (m_bModifyMaskedRecoveryTransition == true)
			{
				// Writes the artifact's value, whether true or false; only the modify flag decides
				// whether the base value survives.
				_abilityUsageData.m_bUseMaskedRecoveryTransition = m_bUseMaskedRecoveryTransition;
			}

			return;
		}

		/// <summary>
		/// Overwrites targeting fields on the caller's object one by one. Each field has its own
		/// flag, so an artifact can change, for example, only the aim range and leave the targeting
		/// type from the base ability.
		/// </summary>
		public void ModifyTargeting(AbilityBase.AbilityTargetingData _targetingData)
		{
			if (m_artifactTargetingData.bModifyTargetingType == true)
			{
				_targetingData.m_eTargetingType = m_artifactTargetingData.m_eTargetingType;
			}
			if (m_artifactTargetingData.bModifyMaxAimRange == true)
			{
				_targetingData.m_fMaxAimRange = m_artifactTargetingData.m_fMaxAimRange;
			}
			if (m_artifactTargetingData.bModifyTravelType == true)
			{
				_targetingData.m_eTravelType = m_artifactTargetingData.m_eTravelType;
			}
			if (m_artifactTargetingData.bModifyValidGraphType == true)
			{
				_targetingData.m_validGraphType = m_artifactTargetingData.m_validGraphType;
			}
			if (m_artifactTargetingData.bModifyUseAbilityTargetAsOrigin == true)
			{
				_targetingData.m_bUseAbilityTargetAsOrigin = m_artifactTargetingData.m_bUseAbilityTargetAsOrigin;
			}
			if (m_artifactTargetingData.bModifyRoomRange == true)
			{
				// The room range is copied whole, as one vector.
				_targetingData.m_v2Range = m_artifactTargetingData.m_v2Range;
			}
			if (m_artifactTargetingData.bModifyRandomizeContinuously == true)
			{
				_targetingData.m_bRandomizeContinuously = m_artifactTargetingData.m_bRandomizeContinuously;
			}
			if (m_artifactTargetingData.bModifyConsiderWalkableNodes == true)
			{
				_targetingData.m_bConsiderUnwalkableNodes = m_artifactTargetingData.m_bConsiderUnwalkableNodes;
			}
			if (m_artifactTargetingData.bModifyRequiresPath == true)
			{
				_targetingData.m_bRequiresPath = m_artifactTargetingData.m_bRequiresPath;
			}
			if (m_artifactTargetingData.bModifyAreaOnTargetCenter == true)
			{
				_targetingData.m_bAreaOnTargetCenter = m_artifactTargetingData.m_bAreaOnTargetCenter;
			}
			if (m_artifactTargetingData.bModifyIgnoreAirbornePosOffet == true)
			{
				_targetingData.m_bIgnoreAirbornePosOffset = m_artifactTargetingData.m_bIgnoreAirbornePosOffset;
			}
			if (m_artifactTargetingData.bModifyProjectileData == true)
			{
				// Projectile data for all three power levels is copied together under one flag, so
				// the levels cannot be overridden separately.
				_targetingData.m_projectileData = m_artifactTargetingData.m_projectileData;
				_targetingData.m_mediumProjectileData = m_artifactTargetingData.m_mediumProjectileData;
				_targetingData.m_maxProjectileData = m_artifactTargetingData.m_maxProjectileData;
			}
			if (m_artifactTargetingData.bModifyTrajectoryData == true)
			{
				// Trajectory data follows the same rule: one flag, all three power levels.
				_targetingData.m_trajectoryData = m_artifactTargetingData.m_trajectoryData;
				_targetingData.m_mediumTrajectoryData = m_artifactTargetingData.m_mediumTrajectoryData;
				_targetingData.m_maxTrajectoryData = m_artifactTargetingData.m_maxTrajectoryData;
			}
			if (m_artifactTargetingData.bModifyAffectedDispositions == true)
			{
				// Replaces the whole disposition value rather than combining it with the base one.
				_targetingData.m_eAffectedDispositions = m_artifactTargetingData.m_eAffectedDispositions;
			}
			if (m_artifactTargetingData.bModifyDontCheckDispositionsContinuously == true)
			{
				_targetingData.m_bDontCheckDispositionsContinuously = m_artifactTargetingData.m_bDontCheckDispositionsContinuously;
			}
			if (m_artifactTargetingData.bModifyTargetLockMode == true)
			{
				_targetingData.m_eTargetLockModeWhileCasting = m_artifactTargetingData.m_eTargetLockModeWhileCasting;
			}
			if (m_artifactTargetingData.bModifyBlockTargetSwitch == true)
			{
				_targetingData.m_bBlockTargetSwitchWhileCasting = m_artifactTargetingData.m_bBlockTargetSwitchWhileCasting;
			}
			if (m_artifactTargetingData.bModifyDontAffectOwner == true)
			{
				_targetingData.m_bDontAffectOwner = m_artifactTargetingData.m_bDontAffectOwner;
			}
			if (m_artifactTargetingData.bModifyAffectClosestOnly == true)
			{
				_targetingData.m_bAffectClosestOnly = m_artifactTargetingData.m_bAffectClosestOnly;
			}
			if (m_artifactTargetingData.bModifyKeepFirstTarget == true)
			{
				_targetingData.m_bKeepFirstTarget = m_artifactTargetingData.m_bKeepFirstTarget;
			}
			return;
		}

		/// <summary>
		/// Patches activation settings in place with the same flag-per-setting rule as
		/// ModifyTargeting. Several flags cover a min, medium and max triplet that is always
		/// written together.
		/// </summary>
		public void ModifyActivation(AbilityActivationData _activationData)
		{
			if (m_artifactActivationData.bModifyActivationType == true)
			{
				_activationData.m_eActivationType = m_artifactActivationData.m_eActivationType;
			}
			if (m_artifactActivationData.bModifyCustomTickRate == true)
			{
				// Writes the custom tick rate switch first so that the next check reads the new
				// value.
				_activationData.m_bCustomTickRate = m_artifactActivationData.m_bCustomTickRate;
				// The tick rate is copied only when the artifact turns custom ticking on. Turning
				// it off leaves the old m_fTickRate untouched.
				if (_activationData.m_bCustomTickRate == true)
				{
					_activationData.m_fTickRate = m_artifactActivationData.m_fTickRate;
				}
			}
			if (m_artifactActivationData.bModifyShowChargeBar == true)
			{
				_activationData.m_bShowChargeBar = m_artifactActivationData.m_bShowChargeBar;
			}
			if (m_artifactActivationData.bModifyChargeTime == true)
			{
				// All three charge times change together. For example, base times of 1, 2 and 3
				// are replaced by whatever all three artifact values hold, including zeros.
				_activationData.m_fChargeTime = m_artifactActivationData.m_fChargeTime;
				_activationData.m_fMediumChargeTime = m_artifactActivationData.m_fMediumChargeTime;
				_activationData.m_fMaxChargeTime = m_artifactActivationData.m_fMaxChargeTime;
			}
			if (m_artifactActivationData.bModifyRecoveryTime == true)
			{
				_activationData.m_fRecoveryTime = m_artifactActivationData.m_fRecoveryTime;
			}
			if (m_artifactActivationData.bModifyActivationCost == true)
			{
				// All three activation costs change together under one flag.
				_activationData.m_iActivationCost = m_artifactActivationData.m_iActivationCost;
				_activationData.m_iMediumActivationCost = m_artifactActivationData.m_iMediumActivationCost;
				_activationData.m_iMaxActivationCost = m_artifactActivationData.m_iMaxActivationCost;
			}
			if (m_artifactActivationData.bModifyUnlockLookDirection == true)
			{
				_activationData.m_bUnlockLookDirection = m_artifactActivationData.m_bUnlockLookDirection;
			}
			if (m_artifactActivationData.bModifyIsChanneled == true)
			{
				_activationData.m_bIsChanneled = m_artifactActivationData.m_bIsChanneled;
			}
			if (m_artifactActivationData.bModifyChannelTime == true)
			{
				_activationData.m_fChannelTime = m_artifactActivationData.m_fChannelTime;
			}
			if (m_artifactActivationData.bModifyChannelCost == true)
			{
				_activationData.m_iChannelingCost = m_artifactActivationData.m_iChannelingCost;
			}
			if (m_artifactActivationData.bModifyVfxChargeOnSelf == true)
			{
				_activationData.m_vfxChargeOnSelf = m_artifactActivationData.m_vfxChargeOnSelf;
			}
			if (m_artifactActivationData.bModifyVfxActivateOnSelf == true)
			{
				// The activation VFX for all three power levels is replaced as a set.
				_activationData.m_vfxActivateOnSelf = m_artifactActivationData.m_vfxActivateOnSelf;
				_activationData.m_vfxMediumActivateOnSelf = m_artifactActivationData.m_vfxMediumActivateOnSelf;
				_activationData.m_vfxMaxActivateOnSelf = m_artifactActivationData.m_vfxMaxActivateOnSelf;
			}
			if (m_artifactActivationData.bModifyVfxEnterPowerLevel == true)
			{
				// The power-level entry VFX for min, medium and max are replaced as a set.
				_activationData.m_vfxEnterMinPowerLevel = m_artifactActivationData.m_vfxEnterMinPowerLevel;
				_activationData.m_vfxEnterMediumPowerLevel = m_artifactActivationData.m_vfxEnterMediumPowerLevel;
				_activationData.m_vfxEnterMaxPowerLevel = m_artifactActivationData.m_vfxEnterMaxPowerLevel;
			}
			if (m_artifactActivationData.bModifyVfxContinuousOnSelf == true)
			{
				_activationData.m_vfxContinuousOnSelf = m_artifactActivationData.m_vfxContinuousOnSelf;
			}
			if (m_artifactActivationData.bModifyVfxOnTarget == true)
			{
				_activationData.m_vfxOnTarget = m_artifactActivationData.m_vfxOnTarget;
			}
			if (m_artifactActivationData.bModifyChargeAbilityLine == true)
			{
				// Charge and continuous lines are assigned through properties, not direct fields.
				_activationData.ChargeAbilityLine = m_artifactActivationData.ChargeAbilityLine;
			}
			if (m_artifactActivationData.bModifyContinuousAbilityLine == true)
			{
				_activationData.ContinuousAbilityLine = m_artifactActivationData.ContinuousAbilityLine;
			}
			if (m_artifactActivationData.bModifyAudio3dSettings == true)
			{
				_activationData.m_audio3dSettings = m_artifactActivationData.m_audio3dSettings;
			}
			if (m_artifactActivationData.bModifySfxChargeOnEnter == true)
			{
				_activationData.m_sfxChargeOnEnter = m_artifactActivationData.m_sfxChargeOnEnter;
			}
			if (m_artifactActivationData.bModifySfxChargeLoop == true)
			{
				_activationData.m_sfxChargeLoop = m_artifactActivationData.m_sfxChargeLoop;
			}
			if (m_artifactActivationData.bModifySfxIncreaseChargeLoopPitch == true)
			{
				_activationData.m_bIncreaseChargeLoopPitch = m_artifactActivationData.m_bIncreaseChargeLoopPitch;
			}
			if (m_artifactActivationData.bModifySfxActivateOneShot == true)
			{
				// The activation one-shot sounds for all three power levels are replaced together.
				_activationData.m_sfxActivateOneShot = m_artifactActivationData.m_sfxActivateOneShot;
				_activationData.m_sfxMediumActivateOneShot = m_artifactActivationData.m_sfxMediumActivateOneShot;
				_activationData.m_sfxMaxActivateOneShot = m_artifactActivationData.m_sfxMaxActivateOneShot;
			}
			if (m_artifactActivationData.bModifySfxEnterPowerLevel == true)
			{
				// The power-level entry sounds are replaced as a set, matching the VFX triplet
				// above.
				_activationData.m_sfxEnterMinPowerLevel = m_artifactActivationData.m_sfxEnterMinPowerLevel;
				_activationData.m_sfxEnterMediumPowerLevel = m_artifactActivationData.m_sfxEnterMediumPowerLevel;
				_activationData.m_sfxEnterMaxPowerLevel = m_artifactActivationData.m_sfxEnterMaxPowerLevel;
			}
			if (m_artifactActivationData.bModifyContinuousLoop == true)
			{
				_activationData.m_sfxContinuousLoop = m_artifactActivationData.m_sfxContinuousLoop;
			}
			if (m_artifactActivationData.bModifySfxOnEndOneShot == true)
			{
				_activationData.m_sfxOnEndOneShot = m_artifactActivationData.m_sfxOnEndOneShot;
			}
			return;
		}

		/// <summary>
		/// Patches the four movement phases (aiming, charge, continuous and recovery), each with
		/// its own flag.
		/// </summary>
		public void ModifyMovement(AbilityBase.AbilityMovementData _movementData)
		{
			if (m_artifactMovementData.bModifyAimingMoveSpeed == true)
			{
				// The modifier is written first, and the custom speed depends on it.
				_movementData.m_eAimingMoveSpeedModifier = m_artifactMovementData.m_eAimingMoveSpeedModifier;
				// The custom speed is copied only for the Custom modifier. With any other
				// modifier, the target's custom aiming speed keeps its previous value.
				if (m_artifactMovementData.m_eAimingMoveSpeedModifier == ELLEDEX.Entities.SubComponents.EntityCharacterController.MovementModifier.Custom)
				{
					_movementData.m_fCustomAimingMoveSpeed = m_artifactMovementData.fCustomAimingMoveSpeed;
				}
			}
			if (m_artifactMovementData.bModifyChargeMoveSpeed == true)
			{
				_movementData.m_eChargeMoveSpeedModifier = m_artifactMovementData.m_eChargeMoveSpeedModifier;
				// Same rule for charging: the custom speed is copied only with the Custom
				// modifier.
				if (m_artifactMovementData.m_eChargeMoveSpeedModifier == ELLEDEX.Entities.SubComponents.EntityCharacterController.MovementModifier.Custom)
				{
					_movementData.m_fCustomChargeMoveSpeed = m_artifactMovementData.fCustomChargeMoveSpeed;
				}
			}
			if (m_artifactMovementData.bModifyContinuousMoveSpeed == true)
			{
				_movementData.m_eContinuousMoveSpeedModifier = m_artifactMovementData.m_eContinuousMoveSpeedModifier;
				// Same rule for the continuous phase.
				if (m_artifactMovementData.m_eContinuousMoveSpeedModifier == ELLEDEX.Entities.SubComponents.EntityCharacterController.MovementModifier.Custom)
				{
					_movementData.m_fCustomContinuousMoveSpeed = m_artifactMovementData.fCustomContinuousMoveSpeed;
				}
			}
			if (m_artifactMovementData.bModifyRecoveryMoveSpeed == true)
			{
				_movementData.m_eRecoveryMoveSpeedModifier = m_artifactMovementData.m_eRecoveryMoveSpeedModifier;
				// Same rule for the recovery phase.
				if (m_artifactMovementData.m_eRecoveryMoveSpeedModifier == ELLEDEX.Entities.SubComponents.EntityCharacterController.MovementModifier.Custom)
				{
					_movementData.m_fCustomRecoveryMoveSpeed = m_artifactMovementData.fCustomRecoveryMoveSpeed;
				}
			}
			return;
		}

		/// <summary>
		/// Maps a power level to its preset slot. None, Minimum and any other value reach the
		/// default branch and return the minimum preset; Maximum returns m_maxArtifactAreaPreset.
		/// </summary>
		private AbilityAreaPreset GetPresetByPowerlevel(AbilityPowerLevel _ePowerLevel)
		{
			switch (_ePowerLevel)
			{
				case AbilityPowerLevel.Medium:
					return m_mediumArtifactAreaPreset;
				case AbilityPowerLevel.Maximum:
					return m_maxArtifactAreaPreset;
				default:
					return m_minArtifactAreaPreset;
			}
		}

		/// <summary>
		/// Same mapping as GetPresetByPowerlevel, applied to the per-field override blocks.
		/// </summary>
		private ArtifactAbilityAreaData GetArtifactAbilityAreaDataByPowerLevel(AbilityPowerLevel _ePowerLevel)
		{
			switch (_ePowerLevel)
			{
				case AbilityPowerLevel.Medium:
					return m_mediumArtifactAreaData;
				case AbilityPowerLevel.Maximum:
					return m_maxArtifactAreaData;
				default:
					return m_minArtifactAreaData;
			}
		}

		/// <summary>
		/// Patches an ability area for one power level. An assigned preset for that level
		/// overwrites every listed field and returns early. Without a preset, the level's override
		/// block applies only the fields whose flags are set.
		/// </summary>
		public void ModifyAbilityArea(AbilityAreaData r_abilityArea, AbilityPowerLevel _ePowerLevel)
		{
			AbilityAreaPreset abilityAreaPreset = GetPresetByPowerlevel(_ePowerLevel);

			// The preset is used whenever it is assigned, whatever the matching m_bModify
			// AreaPreset flag says.
			if (abilityAreaPreset != null)
			{
				AbilityAreaData presetAreaData = abilityAreaPreset.AreaData;
				r_abilityArea.eAreaType = presetAreaData.eAreaType;
				// The shape goes through GetCopy() while the other fields are assigned as they
				// are. Because of ?., AreaShape becomes null when the preset has no shape.
				r_abilityArea.AreaShape = presetAreaData.AreaShape?.GetCopy();
				r_abilityArea.eDuration = presetAreaData.eDuration;
				r_abilityArea.fLingerDuration = presetAreaData.fLingerDuration;
				r_abilityArea.bStopAfterFirstActivation = presetAreaData.bStopAfterFirstActivation;
				r_abilityArea.fActivationDelay = presetAreaData.fActivationDelay;
				r_abilityArea.bApplyEffectsWithinSameGroup = presetAreaData.bApplyEffectsWithinSameGroup;
				r_abilityArea.bCanApplyWithoutTargetOnTick = presetAreaData.bCanApplyWithoutTargetOnTick;
				r_abilityArea.bHasCustomTickRate = presetAreaData.bHasCustomTickRate;
				r_abilityArea.fCustomTickRate = presetAreaData.fCustomTickRate;
				r_abilityArea.bIgnoreTargets = presetAreaData.bIgnoreTargets;
				r_abilityArea.bDontApplyEffectGroupsOnEnter = presetAreaData.bDontApplyEffectGroupsOnEnter;
				r_abilityArea.eMovementType = presetAreaData.eMovementType;
				r_abilityArea.bOverrideDispositionMask = presetAreaData.bOverrideDispositionMask;
				r_abilityArea.DispositionMaskOverride = presetAreaData.DispositionMaskOverride;
				r_abilityArea.bStickyCopyTargetRotation = presetAreaData.bStickyCopyTargetRotation;
				r_abilityArea.bClampCursorToTarget = presetAreaData.bClampCursorToTarget;
				r_abilityArea.bOverrideGroundHeightCheckDistance = presetAreaData.bOverrideGroundHeightCheckDistance;
				r_abilityArea.fGroundHeightCheckDistanceOverride = presetAreaData.fGroundHeightCheckDistanceOverride;
				r_abilityArea.fMovementSpeed = presetAreaData.fMovementSpeed;
				r_abilityArea.fRotationSpeed = presetAreaData.fRotationSpeed;
				r_abilityArea.VfxAreaPreview = presetAreaData.VfxAreaPreview;
				r_abilityArea.VfxAreaPreviewDuringDelay = presetAreaData.VfxAreaPreviewDuringDelay;
				r_abilityArea.VfxOnStart = presetAreaData.VfxOnStart;
				r_abilityArea.VfxWhileActive = presetAreaData.VfxWhileActive;
				r_abilityArea.VfxOnEnd = presetAreaData.VfxOnEnd;
				r_abilityArea.VfxWhileAtEndRadius = presetAreaData.VfxWhileAtEndRadius;
				r_abilityArea.AreaAbilityLine = presetAreaData.AreaAbilityLine;
				r_abilityArea.Audio3dSettings = presetAreaData.Audio3dSettings;
				r_abilityArea.SfxOnStart = presetAreaData.SfxOnStart;
				r_abilityArea.SfxWhileActive = presetAreaData.SfxWhileActive;
				r_abilityArea.SfxOnEnd = presetAreaData.SfxOnEnd;
				r_abilityArea.bHitThroughObstacles = presetAreaData.bHitThroughObstacles;
				r_abilityArea.bHitThroughWalls = presetAreaData.bHitThroughWalls;
				r_abilityArea.bHitThroughEntities = presetAreaData.bHitThroughEntities;
				r_abilityArea.bReflective = presetAreaData.bReflective;
				r_abilityArea.bDestructive = presetAreaData.bDestructive;
				// Returning here means the per-field area data for this level is ignored while a
				// preset is assigned.
				return;
			}

			ArtifactAbilityAreaData artifactAbilityAreaData = GetArtifactAbilityAreaDataByPowerLevel(_ePowerLevel);

			// Area type and shape change together, so the shape casts below see a shape that
			// matches the new type.
			if (artifactAbilityAreaData.m_bModifyAreaType == true)
			{
				r_abilityArea.eAreaType = artifactAbilityAreaData.eAreaType;
				// Unlike the preset path, the shape is assigned directly without GetCopy().
				r_abilityArea.AreaShape = artifactAbilityAreaData.AreaShape;
			}

			// Both the target shape and the artifact's shape must be BoxAbilityArea, or the cast
			// throws InvalidCastException. Each shape flag below has the same precondition for its
			// own shape type.
			if (artifactAbilityAreaData.m_bModifyBoxSize == true)
			{
				((BoxAbilityArea)r_abilityArea.AreaShape).m_v3Size = ((BoxAbilityArea)artifactAbilityAreaData.AreaShape).m_v3Size;
			}

			// Both shapes must be SphereAbilityArea for this and the three sphere flags that
			// follow.
			if (artifactAbilityAreaData.m_bModifySphereRadius == true)
			{
				((SphereAbilityArea)r_abilityArea.AreaShape).m_fRadius = ((SphereAbilityArea)artifactAbilityAreaData.AreaShape).m_fRadius;
			}

			// Only the on/off switch is copied here. The end radius and duration have their own
			// flags.
			if (artifactAbilityAreaData.m_bModifyChangeSphereRadiusOverTime == true)
			{
				((SphereAbilityArea)r_abilityArea.AreaShape).m_bChangeRadiusOverTime = ((SphereAbilityArea)artifactAbilityAreaData.AreaShape).m_bChangeRadiusOverTime;
			}

			if (artifactAbilityAreaData.m_bModifySphereEndRadius == true)
			{
				((SphereAbilityArea)r_abilityArea.AreaShape).m_fEndRadius = ((SphereAbilityArea)artifactAbilityAreaData.AreaShape).m_fEndRadius;
			}

			if (artifactAbilityAreaData.m_bModifySphereRadiusChangeDuration == true)
			{
				((SphereAbilityArea)r_abilityArea.AreaShape).m_fRadiusChangeDuration = ((SphereAbilityArea)artifactAbilityAreaData.AreaShape).m_fRadiusChangeDuration;
			}

			// Both shapes must be FanAbilityArea for this and every fan flag that follows.
			if (artifactAbilityAreaData.m_bModifyFanRadius == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_fRadius = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_fRadius;
			}

			if (artifactAbilityAreaData.m_bModifyFanHeight == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_fHeight = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_fHeight;
			}

			if (artifactAbilityAreaData.m_bModifyFanAngle == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_iFanAngle = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_iFanAngle;
			}

			if (artifactAbilityAreaData.m_bModifyFanVertices == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_iVertices = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_iVertices;
			}

			// Copies only the switch; the end scale and change duration have separate flags.
			if (artifactAbilityAreaData.m_bModifyFanScaleOverTime == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_bChangeScaleOverTime = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_bChangeScaleOverTime;
			}

			if (artifactAbilityAreaData.m_bModifyFanEndScale == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_v3EndScale = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_v3EndScale;
			}

			if (artifactAbilityAreaData.m_bModifyFanScaleChangeDuration == true)
			{
				((FanAbilityArea)r_abilityArea.AreaShape).m_fScaleChangeDuration = ((FanAbilityArea)artifactAbilityAreaData.AreaShape).m_fScaleChangeDuration;
			}

			// The duration kind and the linger duration are replaced together.
			if (artifactAbilityAreaData.bModifyDuration == true)
			{
				r_abilityArea.eDuration = artifactAbilityAreaData.eDuration;
				r_abilityArea.fLingerDuration = artifactAbilityAreaData.fLingerDuration;
			}

			if (artifactAbilityAreaData.bModifyStopAfterFirstActivation == true)
			{
				r_abilityArea.bStopAfterFirstActivation = artifactAbilityAreaData.bStopAfterFirstActivation;
			}

			if (artifactAbilityAreaData.bModifyActivationDelay == true)
			{
				r_abilityArea.fActivationDelay = artifactAbilityAreaData.fActivationDelay;
			}

			if (artifactAbilityAreaData.bModifyApplyEffectsWithinSameGroup == true)
			{
				r_abilityArea.bApplyEffectsWithinSameGroup = artifactAbilityAreaData.bApplyEffectsWithinSameGroup;
			}

			if (artifactAbilityAreaData.bModifyHasCustomTickRate == true)
			{
				r_abilityArea.bHasCustomTickRate = artifactAbilityAreaData.bHasCustomTickRate;
				// Checks the value just written, so the custom rate is copied only when custom
				// ticking ends up on. Otherwise the previous fCustomTickRate stays.
				if (r_abilityArea.bHasCustomTickRate == true)
				{
					r_abilityArea.fCustomTickRate = artifactAbilityAreaData.fCustomTickRate;
				}
			}

			if (artifactAbilityAreaData.bModifyIgnoreTargets == true)
			{
				r_abilityArea.bIgnoreTargets = artifactAbilityAreaData.bIgnoreTargets;
			}

			if (artifactAbilityAreaData.bModifyMovementType == true)
			{
				r_abilityArea.eMovementType = artifactAbilityAreaData.eMovementType;
			}

			if (artifactAbilityAreaData.bModifyOverrideDispositionMask == true)
			{
				r_abilityArea.bOverrideDispositionMask = artifactAbilityAreaData.bOverrideDispositionMask;
				// The mask override is copied only when overriding ends up enabled; otherwise the
				// old mask value is left in place.
				if (r_abilityArea.bOverrideDispositionMask == true)
				{
					r_abilityArea.DispositionMaskOverride = artifactAbilityAreaData.DispositionMaskOverride;
				}
			}

			if (artifactAbilityAreaData.bModifyStickyCopyTargetRotation == true)
			{
				r_abilityArea.bStickyCopyTargetRotation = artifactAbilityAreaData.bStickyCopyTargetRotation;
			}

			if (artifactAbilityAreaData.bModifyClampCursor == true)
			{
				r_abilityArea.bClampCursorToTarget = artifactAbilityAreaData.bClampCursorToTarget;
			}

			// Movement and rotation speeds have separate flags, so one can change without the
			// other.
			if (artifactAbilityAreaData.bModifyMovementSpeed == true)
			{
				r_abilityArea.fMovementSpeed = artifactAbilityAreaData.fMovementSpeed;
			}

			if (artifactAbilityAreaData.bModifyRotationSpeed == true)
			{
				r_abilityArea.fRotationSpeed = artifactAbilityAreaData.fRotationSpeed;
			}

			if (artifactAbilityAreaData.bModifyVfxAreaPreview == true)
			{
				r_abilityArea.VfxAreaPreview = artifactAbilityAreaData.VfxAreaPreview;
			}

			if (artifactAbilityAreaData.bModifyVfxAreaPreviewDuringDelay == true)
			{
				r_abilityArea.VfxAreaPreviewDuringDelay = artifactAbilityAreaData.VfxAreaPreviewDuringDelay;
			}

			if (artifactAbilityAreaData.bModifyVfxOnStart == true)
			{
				r_abilityArea.VfxOnStart = artifactAbilityAreaData.VfxOnStart;
			}

			if (artifactAbilityAreaData.bModifyVfxWhileActive == true)
			{
				r_abilityArea.VfxWhileActive = artifactAbilityAreaData.VfxWhileActive;
			}

			if (artifactAbilityAreaData.bModifyVfxOnEnd == true)
			{
				r_abilityArea.VfxOnEnd = artifactAbilityAreaData.VfxOnEnd;
			}

			if (artifactAbilityAreaData.bModifyVfxWhileAtEndRadius == true)
			{
				r_abilityArea.VfxWhileAtEndRadius = artifactAbilityAreaData.VfxWhileAtEndRadius;
			}

			if (artifactAbilityAreaData.bModifyAreaAbilityLine == true)
			{
				r_abilityArea.AreaAbilityLine = artifactAbilityAreaData.AreaAbilityLine;
			}

			if (artifactAbilityAreaData.bModifyAudio3dSettings == true)
			{
				r_abilityArea.Audio3dSettings = artifactAbilityAreaData.Audio3dSettings;
			}

			if (artifactAbilityAreaData.bModifySfxOnStart == true)
			{
				r_abilityArea.SfxOnStart = artifactAbilityAreaData.SfxOnStart;
			}

			if (artifactAbilityAreaData.bModifySfxWhileActive == true)
			{
				r_abilityArea.SfxWhileActive = artifactAbilityAreaData.SfxWhileActive;
			}

			if (artifactAbilityAreaData.bModifySfxOnEnd == true)
			{
				r_abilityArea.SfxOnEnd = artifactAbilityAreaData.SfxOnEnd;
			}

			if (artifactAbilityAreaData.bModifyHitThroughObstacles == true)
			{
				r_abilityArea.bHitThroughObstacles = artifactAbilityAreaData.bHitThroughObstacles;
			}

			if (artifactAbilityAreaData.bModifyHitThroughWalls == true)
			{
				r_abilityArea.bHitThroughWalls = artifactAbilityAreaData.bHitThroughWalls;
			}

			if (artifactAbilityAreaData.bModifyHitThroughEntities == true)
			{
				r_abilityArea.bHitThroughEntities = artifactAbilityAreaData.bHitThroughEntities;
			}

			if (artifactAbilityAreaData.bModifyReflective == true)
			{
				r_abilityArea.bReflective = artifactAbilityAreaData.bReflective;
			}

			if (artifactAbilityAreaData.bModifyDestructive == true)
			{
				r_abilityArea.bDestructive = artifactAbilityAreaData.bDestructive;
			}

			return;
		}

		/// <summary>
		/// Appends the artifact's extra effect groups to the usage data list for the given power
		/// level. None is treated like Minimum, and each level only adds when its collection flag
		/// is set.
		/// </summary>
		public void AddEffectGroupData(AbilityUsageData _abilityUsageData, AbilityPowerLevel _ePowerLevel)
		{
			switch (_ePowerLevel)
			{
				// None falls through to the minimum lists, matching the area slot mapping.
				case AbilityPowerLevel.Minimum:
				case AbilityPowerLevel.None:
				{
					if (m_artifactAbilityEffectGroupCollection.bAddsMinAbilityEffectGroupData == true)
					{
						AddArtifactEffectGroup(_abilityUsageData.liMinAbilityEffectGroupData, m_artifactAbilityEffectGroupCollection.liAddMinAbilityEffectGroupData);
					}
				}
				break;

				case AbilityPowerLevel.Medium:
				{
					if (m_artifactAbilityEffectGroupCollection.bAddsMediumAbilityEffectGroupData == true)
					{
						AddArtifactEffectGroup(_abilityUsageData.liMediumAbilityEffectGroupData, m_artifactAbilityEffectGroupCollection.liAddMediumAbilityEffectGroupData);
					}
				}
				break;

				case AbilityPowerLevel.Maximum:
				{
					if (m_artifactAbilityEffectGroupCollection.bAddsMaxAbilityEffectGroupData == true)
					{
						AddArtifactEffectGroup(_abilityUsageData.liMaxAbilityEffectGroupData, m_artifactAbilityEffectGroupCollection.liAddMaxAbilityEffectGroupData);
					}
				}
				break;
			}

			return;
		}

		/// <summary>
		/// Appends entries in order to the end of the target list. Existing entries keep their
		/// indices, so the index pairing in ModifyExistingEffectGroupData still holds for them.
		/// </summary>
		private void AddArtifactEffectGroup(List<AbilityEffectGroupData> _liListToAddTo, List<AbilityEffectGroupData> _liEffectGroups)
		{
			for (int iEffectGroupIndex = 0; iEffectGroupIndex < _liEffectGroups.Count; iEffectGroupIndex++)
			{
				// An entry with no effect group is logged with the artifact's name and skipped,
				// and the rest are still added.
				if (_liEffectGroups[iEffectGroupIndex].EffectGroup == null)
				{
					Debug.LogError("Attemping to add an Effect Group to an artifact, but the Effect Group was null! Artifact: " + strGetName());
					continue;
				}
				// Adds the same entry instance held by the artifact's list.
				_liListToAddTo.Add(_liEffectGroups[iEffectGroupIndex]);
			}

			return;
		}

		/// <summary>
		/// Edits effect groups the base ability already has, pairing the artifact's entry i with
		/// the usage data entry i. The usage list must therefore hold at least as many entries as
		/// the artifact list for that level.
		/// </summary>
		public void ModifyExistingEffectGroupData(AbilityUsageData _abilityUsageData, AbilityPowerLevel _ePowerLevel)
		{
			// Any exception is logged and then rethrown with throw;, which keeps the original
			// stack trace.
			try
			{
				switch (_ePowerLevel)
				{
					case AbilityPowerLevel.Minimum:
					case AbilityPowerLevel.None:
					{
						for (int iEffectGroupIndex = 0; iEffectGroupIndex < m_artifactAbilityEffectGroupCollection.liMinArtifactAbilityEffectGroupData.Count; iEffectGroupIndex++)
						{
							// For example, with 2 artifact entries and 3 ability entries, entries
							// 0 and 1 are edited and entry 2 is untouched. With 3 artifact entries
							// and 2 ability entries, index 2 throws ArgumentOutOfRangeException.
							ModifyEffectGroupData(_abilityUsageData.liMinAbilityEffectGroupData, m_artifactAbilityEffectGroupCollection.liMinArtifactAbilityEffectGroupData[iEffectGroupIndex], iEffectGroupIndex);
						}
					}
					break;

					case AbilityPowerLevel.Medium:
					{
						for (int iEffectGroupIndex = 0; iEffectGroupIndex < m_artifactAbilityEffectGroupCollection.liMediumArtifactAbilityEffectGroupData.Count; iEffectGroupIndex++)
						{
							ModifyEffectGroupData(_abilityUsageData.liMediumAbilityEffectGroupData, m_artifactAbilityEffectGroupCollection.liMediumArtifactAbilityEffectGroupData[iEffectGroupIndex], iEffectGroupIndex);
						}
					}
					break;

					case AbilityPowerLevel.Maximum:
					{
						for (int iEffectGroupIndex = 0; iEffectGroupIndex < m_artifactAbilityEffectGroupCollection.liMaxArtifactAbilityEffectGroupData.Count; iEffectGroupIndex++)
						{
							ModifyEffectGroupData(_abilityUsageData.liMaxAbilityEffectGroupData, m_artifactAbilityEffectGroupCollection.liMaxArtifactAbilityEffectGroupData[iEffectGroupIndex], iEffectGroupIndex);
						}
					}
					break;
				}
			}
			catch (Exception e)
			{
				Debug.Log(e);
				throw;
			}

			return;
		}

		/// <summary>
		/// Applies each flagged change to one entry through its setters.
		/// </summary>
		private void ModifyEffectGroupData(List<AbilityEffectGroupData> _liListToModify, ArtifactAbilityEffectGroupData _artifactEffectGroupData, int _iIndex)
		{
			if (_artifactEffectGroupData.bModifyOverrideDurationType == true)
			{
				// The override switch and the override value have separate flags, so an artifact
				// can change one without the other.
				_liListToModify[_iIndex].SetOverrideDurationType(_artifactEffectGroupData.bOverrideDurationType);
			}
			if (_artifactEffectGroupData.bModifyDurationTypeOverride == true)
			{
				_liListToModify[_iIndex].SetDurationTypeOverride(_artifactEffectGroupData.eDurationTypeOverride);
			}
			if (_artifactEffectGroupData.bModifyActivationTiming == true)
			{
				_liListToModify[_iIndex].SetActivationTiming(_artifactEffectGroupData.eActivationTiming);
			}
			if (_artifactEffectGroupData.bModifyOverrideDuration == true)
			{
				_liListToModify[_iIndex].SetOverrideDuration(_artifactEffectGroupData.bOverrideDuration);
			}
			if (_artifactEffectGroupData.bModifyDurationOverride == true)
			{
				_liListToModify[_iIndex].SetDurationOverride(_artifactEffectGroupData.fDurationOverride);
			}
			if (_artifactEffectGroupData.bModifyApplicationDelay == true)
			{
				_liListToModify[_iIndex].SetApplicationDelay(_artifactEffectGroupData.fApplicationDelay);
			}
			if (_artifactEffectGroupData.bModifyEffectGroup == true)
			{
				// Replaces the entry's effect group, including with null when the artifact field
				// is empty.
				_liListToModify[_iIndex].SetEffectGroup(_artifactEffectGroupData.EffectGroup);
			}
			// Adds every listed child group in order; this method does not check for duplicates.
			if (_artifactEffectGroupData.bModifyAddChildEffectGroups == true)
			{
				for (int iNewChildEffectGroupIndex = 0; iNewChildEffectGroupIndex < _artifactEffectGroupData.liAddChildEffectGroups.Count; iNewChildEffectGroupIndex++)
				{
					_liListToModify[_iIndex].AddChildEffectGroup(_artifactEffectGroupData.liAddChildEffectGroups[iNewChildEffectGroupIndex]);
				}
			}
		}

		/// <summary>
		/// Empty hook: adding this artifact to a player changes nothing here.
		/// </summary>
		public void OnArtifactAdded(PlayerArtifactData _playerArtifactData) {}

		/// <summary>
		/// Empty hook: removing the artifact changes nothing here.
		/// </summary>
		public void OnArtifactRemoved(PlayerArtifactData _playerArtifactData) {}

		/// <summary>
		/// Empty: shop initialization and shop opening need no setup for this item.
		/// </summary>
		public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, RandomSeedData _seedData) {}

		public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity) {}

		/// <summary>
		/// Passes this asset into the shared static purchase handler.
		/// </summary>
		public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, Action _OnValidPurchaseCallback)
		{
			OnPurchaseArtifact(this, _shopItemBase, _shopCategory, _entity, _OnValidPurchaseCallback);
		}

		/// <summary>
		/// Handles a purchase for any IAbilityArtifact passed in, not only this instance. A sale
		/// removes the artifact from the buyer's player controller; a purchase queues it as a shop
		/// drop.
		/// </summary>
		internal static void OnPurchaseArtifact(IAbilityArtifact _IArtifact, ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, Action _onValidPurchaseCallback)
		{
			// When the shop rejects the purchase, the method returns before any change and the
			// callback is not invoked.
			if (ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase) == false) { return; }

			// The category type decides the direction. The sell category means the player is
			// giving the artifact up.
			if (_shopCategory is PlayerSellArtifactShopCategory)
			{
				// Looks up the controller by the entity's player id and tags the removal with the
				// Shop source.
				EntityPossessionManager.Instance.GetPlayerController(_entity.iPlayerId).RemoveArtifact(_IArtifact, Entities.PossessionSystem.ArtifactChangeSource.Shop);
				ShopManager.Instance.OnPlayerSoldArtifact();
			}
			else
			{
				// The bought artifact is wrapped in a drop entry and queued rather than granted
				// directly.
				ShopManager.QueueShopDrop(new DropEntry(new DropFramework.ArtifactDrop(_IArtifact), DropEntry.DropType.Artifact));
			}
			
			// Runs only after a valid sale or purchase, and skipped when the callback is null.
			_onValidPurchaseCallback?.Invoke();
		}

		/// <summary>
		/// Explicit interface implementation, so it is callable only through IShopItem.
		/// </summary>
		string IShopItem.strGetShopItemName()
		{
			return strGetName();
		}

		public Sprite GetShopItemIcon()
		{
			return Icon;
		}

		public string strGetShopItemDescription()
		{
			return strGetDescription();
		}

		/// <summary>
		/// Both return null when no display asset is assigned.
		/// </summary>
		public string strGetName() => m_displayDataSO?.Name.strGetLocalizedText();
		public string strGetDescription() => m_displayDataSO?.Description.strGetLocalizedText();

		/// <summary>
		/// Uses the display asset's sub-description as the shop item type label.
		/// </summary>
		public string strGetShopItemType() => m_displayDataSO?.SubDescription.strGetLocalizedText();

		#endregion


		/// <summary>
		/// Always grants the artifact to the controller of player 0 with the Cheat source, and
		/// always returns true.
		/// </summary>
		public bool bAddUnlockable()
		{
			EntityPossessionManager.Instance.GetPlayerController(0).AddArtifact(this, Entities.PossessionSystem.ArtifactChangeSource.Cheat);
			return true;
		}

		/// <summary>
		/// Removes the artifact from the controller of player 0 with the Cheat source, and always
		/// returns true.
		/// </summary>
		public bool bRemoveUnlockable()
		{
			EntityPossessionManager.Instance.GetPlayerController(0).RemoveArtifact(this, Entities.PossessionSystem.ArtifactChangeSource.Cheat);
			return true;
		}

		/// <summary>
		/// Checks only player 0's artifact data.
		/// </summary>
		public bool bIsUnlocked()
		{
			return EntityPossessionManager.Instance.GetPlayerController(0).PlayerArtifactData.bHasArtifact(this);
		}

		/// <summary>
		/// The value type of m_eType, exposed through eType.
		/// </summary>
		public enum ArtifactType
		{
			Unique,
			Generic
		}
		#endregion
	}
}
