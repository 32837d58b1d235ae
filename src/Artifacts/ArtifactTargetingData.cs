/*
 * Artifact-side targeting data that can override the targeting settings of the ability the
 * artifact belongs to. Each setting has its own m_bModify flag. When a flag is off, the base
 * class's editable field is disabled or hidden, and a read-only "Unmodified" property shows the
 * ability's value. When a flag is on, the artifact's own inherited field is edited, and GetColor
 * tints it with the modified colour. The private eActual properties resolve the effective value,
 * either the override or the ability's, which decides whether dependent fields such as room,
 * projectile, trajectory or block-target-switch are shown. Public getters expose each flag to
 * other code.
 */
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace ELLEDEX.Artifacts
{
	/// <summary>
	/// Inheritor of <see cref="AbilityBase.AbilityTargetingData"/> which will override the targeting properties of the targeting data of the ability this artifact belongs to.
	/// </summary>
	[Serializable]
	public class ArtifactTargetingData : AbilityBase.AbilityTargetingData
	{
		#region Artifact Attributes

		/// <summary>
		/// Empty attribute classes used only to tag members: the m_bModify checkboxes and the
		/// read-only properties that mirror the ability's values.
		/// </summary>
		[IncludeMyAttributes]
		private class TargetingModificationCheckboxAttribute : Attribute
		{
		}

		[IncludeMyAttributes]
		private class UnmodifiedTargetingData : Attribute
		{
		}

		#endregion Artifact Attributes

		#region Private Members

		/// <summary>
		/// The owning ability, serialized but hidden in the inspector. A missing ability is handled
		/// everywhere: eActual properties fall back to this object's own fields, and Unmodified
		/// properties fall back to fixed defaults.
		/// </summary>
		[SerializeField, HideInInspector] private AbilityBase m_ability;

		/// <summary>
		/// Used only to decide whether powered projectile and trajectory data are shown: the
		/// ability's activation type, or the default when no ability is assigned.
		/// </summary>
		private AbilityBase.ActivationType eActualActivationType =>
			m_ability != null ? m_ability.ActivationData.m_eActivationType : default;

		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyTargetingType;
		[TargetingModificationCheckbox, SerializeField] private bool m_bModifyMaxAimRange;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyTravelType;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyUseAbilityTargetAsOrigin;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyValidGraphType;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyRoomRange;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyRandomizeContinuously;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyConsiderUnwalkableNodes;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyRequiresPath;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyAreaOnTargetCenter;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyIgnoreAirbornePosOffset;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyProjectileData;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyTrajectoryData;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyAffectedDispositions;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyDontCheckDispositionsContinuously;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyTargetLockMode;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyBlockTargetSwitch;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyDontAffectOwner;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyAffectClosestOnly;
		[SerializeField, TargetingModificationCheckbox] private bool m_bModifyKeepFirstTarget;

		#endregion Private Members

		#region Private Properties

		/// <summary>
		/// Effective targeting type. For example, with the flag off and an ability assigned, the
		/// ability's type is used. With the flag on, or with no ability, this object's own
		/// m_eTargetingType is used.
		/// </summary>
		private AbilityBase.TargetingType eActualTargetingType =>
			!m_bModifyTargetingType && m_ability != null ? m_ability.TargetingData.m_eTargetingType : m_eTargetingType;

		private AbilityBase.TravelType eActualTravelType =>
			!m_bModifyTravelType && m_ability != null ? m_ability.TargetingData.m_eTravelType : m_eTravelType;

		private PlayerTargetingData.TargetingState eActualTargetLockMode =>
			!m_bModifyTargetLockMode && m_ability != null ? m_ability.TargetingData.m_eTargetLockModeWhileCasting : m_eTargetLockModeWhileCasting;

		/// <summary>
		/// Drives whether the block-target-switch setting is shown, using the effective mode rather
		/// than the override alone.
		/// </summary>
		private bool bActualTargetLockModeIsHardLock => eActualTargetLockMode == PlayerTargetingData.TargetingState.HardLock;

		/// <summary>
		/// Effective closest-only value, resolved the same way as the other eActual properties; it
		/// enables or disables the keep-first-target field.
		/// </summary>
		private bool bActualAffectClosestOnlyValue =>
			!m_bModifyAffectClosestOnly && m_ability != null ? m_ability.TargetingData.m_bAffectClosestOnly : m_bAffectClosestOnly;

		#endregion Private Properties

		#region Private Methods

		/// <summary>
		/// Modified colour when the matching flag is set, unmodified colour otherwise; every
		/// Get…Color override below routes through here.
		/// </summary>
		private Color GetColor(bool _bValue) => _bValue ? AbilityBase.ModifiedColor : AbilityBase.UnmodifiedColor;

		#endregion Private Methods

		#region Abstract/Virtual Members

		#region Targeting Type

		public override bool bDisableTargetingType => !m_bModifyTargetingType;

		/// <summary>
		/// Falls back to Aimed when no ability is assigned.
		/// </summary>
		[UnmodifiedTargetingData]
		private AbilityBase.TargetingType eUnmodifiedTargetingType => m_ability ? m_ability.TargetingData.m_eTargetingType : AbilityBase.TargetingType.Aimed;

		protected override Color GetTargetingTypeColor => GetColor(m_bModifyTargetingType);

		#endregion Targeting Type

		#region Max Aim Range

		/// <summary>
		/// The editable range needs both Aimed targeting and the flag. The read-only mirror below
		/// needs Aimed targeting and the flag off, so under Aimed targeting exactly one of the two
		/// is shown.
		/// </summary>
		public override bool bShowMaxAimRange =>
			eActualTargetingType == AbilityBase.TargetingType.Aimed && m_bModifyMaxAimRange;

		private bool bShowUnmodifiedMaxAimRange =>
			!m_bModifyMaxAimRange && eActualTargetingType == AbilityBase.TargetingType.Aimed;

		/// <summary>
		/// Unlike most mirrors, this falls back to this object's own m_fMaxAimRange rather than a
		/// constant when no ability is assigned.
		/// </summary>
		[UnmodifiedTargetingData]
		private float fUnmodifiedMaxAimRange => m_ability ? m_ability.TargetingData.m_fMaxAimRange : m_fMaxAimRange;

		protected override Color GetMaxAimRangeColor => GetColor(m_bModifyMaxAimRange);

		#endregion Max Aim Range

		#region Travel Type

		public override bool bDisableTravelType => !m_bModifyTravelType;

		[UnmodifiedTargetingData]
		private AbilityBase.TravelType eUnmodifiedTravelType => m_ability ? m_ability.TargetingData.m_eTravelType : AbilityBase.TravelType.Instant;

		protected override Color GetTravelTypeColor => GetColor(m_bModifyTravelType);

		#endregion Travel Type

		#region Use ability target as origin

		/// <summary>
		/// Shared visibility gate: the room-related mirrors below show only under effective Room
		/// targeting.
		/// </summary>
		public override bool bShowRoomParameter => eActualTargetingType == AbilityBase.TargetingType.Room;

		public override bool bDisableUseAbilityTargetAsOrigin =>
			!m_bModifyUseAbilityTargetAsOrigin;

		/// <summary>
		/// Shown only when the override is off and the effective targeting type is Room.
		/// </summary>
		private bool bShowUnmodifiedUseAbilityTargetAsOrigin =>
			bDisableUseAbilityTargetAsOrigin && bShowRoomParameter;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedUseAbilityTargetAsOrigin => m_ability && m_ability.TargetingData.m_bUseAbilityTargetAsOrigin;

		protected override Color GetUseAbilityTargetAsOriginColor => GetColor(m_bModifyUseAbilityTargetAsOrigin);

		#endregion Use ability target as origin

		#region Graph Type

		public override bool bDisableGraphType => !m_bModifyValidGraphType;

		private bool bShowUnmodifiedRoomGraphValue =>
			bDisableGraphType && bShowRoomParameter;

		[UnmodifiedTargetingData]
		private AbilityBase.GraphType eUnmodifiedRoomGraphType => m_ability ? m_ability.TargetingData.m_validGraphType : AbilityBase.GraphType.AirborneWalkable;

		protected override Color GetGraphTypeTypeColor => GetColor(m_bModifyValidGraphType);

		#endregion Graph Type

		#region Room Range

		public override bool bDisableRoomRange => !m_bModifyRoomRange;

		private bool bShowUnmodifiedRoomRangeValue =>
			bDisableRoomRange && bShowRoomParameter;

		[UnmodifiedTargetingData]
		private Vector2 v2UnmodifiedRoomRange => m_ability ? m_ability.TargetingData.m_v2Range : Vector2.zero;

		protected override Color GetRoomRangeColor => GetColor(m_bModifyRoomRange);

		#endregion Room Range

		#region Randomize continuously

		public override bool bDisableRandomizeContinuously =>
			!m_bModifyRandomizeContinuously;

		private bool bShowUnmodifiedRandomizeContValue =>
			bDisableRandomizeContinuously && bShowRoomParameter;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedContRandomize => m_ability && m_ability.TargetingData.m_bRandomizeContinuously;

		protected override Color GetRandomizeContinuouslyColor => GetColor(m_bModifyRandomizeContinuously);

		#endregion Randomize continuously

		#region Consider unwalkable nodes

		/// <summary>
		/// Unlike the disable-style flags above, this override hides the field entirely when off.
		/// </summary>
		public override bool bHideConsiderUnwalkableNodes =>
			!m_bModifyConsiderUnwalkableNodes;

		private bool bShowUnmodifiedConsiderUnwalkableNodesValue =>
			bHideConsiderUnwalkableNodes && bShowRoomParameter;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedConsiderUnwalkableNodes => m_ability && m_ability.TargetingData.m_bConsiderUnwalkableNodes;

		protected override Color GetConsiderUnwalkableNodesColor => GetColor(m_bModifyConsiderUnwalkableNodes);

		#endregion Consider unwalkable nodes

		#region Requires room to have path

		public override bool bHideRequiresPath =>
			!m_bModifyRequiresPath;

		private bool bShowUnmodifiedRequiresPathValue =>
			bHideRequiresPath && bShowRoomParameter;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedRequiresPath => m_ability && m_ability.TargetingData.m_bRequiresPath;

		protected override Color GetRequiresPathColor => GetColor(m_bModifyRequiresPath);

		#endregion Requires room to have path

		#region Area on target

		/// <summary>
		/// Applies only to Target or Self targeting, judged on the effective type.
		/// </summary>
		public override bool v_bShowAreaOnTargetCenter =>
			eActualTargetingType == AbilityBase.TargetingType.Target || eActualTargetingType == AbilityBase.TargetingType.Self;

		public override bool bDisableAreaOnTargetCenter =>
			!m_bModifyAreaOnTargetCenter;

		private bool bShowUnmodifiedAreaOnTargetCenter =>
			bDisableAreaOnTargetCenter && v_bShowAreaOnTargetCenter;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedAreaOnTargetCenter => m_ability && m_ability.TargetingData.m_bAreaOnTargetCenter;

		protected override Color GetAreaOnTargetColor => GetColor(m_bModifyAreaOnTargetCenter);

		#endregion Area on target

		#region Airborne pos offset

		/// <summary>
		/// Only Self targeting shows this; the read-only mirror additionally needs the override
		/// off.
		/// </summary>
		protected override bool bShowIgnoreAirbornePosOffset =>
			eActualTargetingType == AbilityBase.TargetingType.Self;

		protected override bool bDisableIgnoreAirbornePosOffset =>
			!m_bModifyIgnoreAirbornePosOffset;

		private bool bShowUnmodifiedIgnoreAirbornePosOffset =>
			bDisableIgnoreAirbornePosOffset && bShowIgnoreAirbornePosOffset;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedIgnoreAirbornePosOffset => m_ability && m_ability.TargetingData.m_bIgnoreAirbornePosOffset;

		protected override Color GetAirbornePosOffsetColor => GetColor(m_bModifyIgnoreAirbornePosOffset);

		#endregion Airborne pos offset

		#region Projectile Data

		/// <summary>
		/// Projectile settings apply only to Missile travel, judged on the effective travel type;
		/// for example, an ability with Missile travel and no travel override shows them.
		/// </summary>
		protected override bool v_bShowProjectileData => eActualTravelType == AbilityBase.TravelType.Missile;

		protected override bool bHideProjectileData => !m_bModifyProjectileData;

		/// <summary>
		/// Powered variants additionally require a Powercharged activation type, taken from the
		/// ability.
		/// </summary>
		protected override bool v_bShowPoweredProjectileData => eActualTravelType == AbilityBase.TravelType.Missile && eActualActivationType == AbilityBase.ActivationType.Powercharged;

		private bool bShowUnmodifiedProjectileData =>
			v_bShowProjectileData && !m_bModifyProjectileData;
		/// <summary>
		/// Same gate as the plain projectile mirror plus a Powercharged activation type from the
		/// ability.
		/// </summary>
		private bool bShowUnmodifiedPoweredProjectileData =>
			v_bShowPoweredProjectileData && !m_bModifyProjectileData;

		/// <summary>
		/// Base, medium and max projectile tiers are each mirrored; all are null without an
		/// ability.
		/// </summary>
		[UnmodifiedTargetingData]
		private EntityAbilities.Projectiles.ProjectileData bUnmodifiedProjectileData => m_ability ? m_ability.TargetingData.m_projectileData : null;
		[UnmodifiedTargetingData]
		private EntityAbilities.Projectiles.ProjectileData bUnmodifiedMedProjectileData => m_ability ? m_ability.TargetingData.m_mediumProjectileData : null;
		[UnmodifiedTargetingData]
		private EntityAbilities.Projectiles.ProjectileData bUnmodifiedMaxProjectileData => m_ability ? m_ability.TargetingData.m_maxProjectileData : null;

		protected override Color GetProjectileColor => GetColor(m_bModifyProjectileData);

		#endregion Projectile Data

		#region Trajectory Data

		/// <summary>
		/// Trajectory settings follow the same pattern as projectiles, gated on Trajectory travel.
		/// </summary>
		protected override bool v_bShowTrajectoryData => eActualTravelType == AbilityBase.TravelType.Trajectory;

		protected override bool v_bHideTrajectoryData => !m_bModifyTrajectoryData;

		/// <summary>
		/// Powered trajectory tiers also need the ability's activation type to be Powercharged.
		/// </summary>
		protected override bool v_bShowPoweredTrajectoryData => eActualTravelType == AbilityBase.TravelType.Trajectory && eActualActivationType == AbilityBase.ActivationType.Powercharged;

		private bool bShowUnmodifiedTrajectoryData =>
			v_bShowTrajectoryData && !m_bModifyTrajectoryData;

		private bool bShowUnmodifiedPoweredTrajectoryData =>
			v_bShowPoweredTrajectoryData && !m_bModifyTrajectoryData;

		/// <summary>
		/// Base, medium and max trajectory tiers; null without an ability.
		/// </summary>
		[UnmodifiedTargetingData]
		private EntityAbilities.Trajectory.TrajectoryData bUnmodifiedTrajectoryData => m_ability ? m_ability.TargetingData.m_trajectoryData : null;
		[UnmodifiedTargetingData]
		private EntityAbilities.Trajectory.TrajectoryData bUnmodifiedMediumTrajectoryData => m_ability ? m_ability.TargetingData.m_mediumTrajectoryData : null;
		[UnmodifiedTargetingData]
		private EntityAbilities.Trajectory.TrajectoryData bUnmodifiedMaxTrajectoryData => m_ability ? m_ability.TargetingData.m_maxTrajectoryData : null;

		protected override Color GetTrajectoryColor => GetColor(m_bModifyTrajectoryData);

		#endregion Trajectory Data

		#region Affected Dispositions

		/// <summary>
		/// From here on, most settings have no visibility condition beyond their flag: the mirror
		/// shows whenever the override is off.
		/// </summary>
		protected override bool v_bHideAffectedDispositions => !m_bModifyAffectedDispositions;

		private bool bShowUnmodifiedAffectedDispositions => !m_bModifyAffectedDispositions;

		[UnmodifiedTargetingData]
		private Entities.EntityDataEnums.DispositionPreset bUnmodifiedAffectedDispositions => m_ability ? m_ability.TargetingData.m_eAffectedDispositions : Entities.EntityDataEnums.DispositionPreset.All;

		protected override Color GetAffectedDispositionsColor => GetColor(m_bModifyAffectedDispositions);

		#endregion Affected Dispositions

		#region Dont check dispositions continuously

		protected override bool bHideDontCheckDispositionsContinuously =>
			!m_bModifyDontCheckDispositionsContinuously;

		private bool bShowUnmodifiedDontCheckDispositionsContinuously =>
			!m_bModifyDontCheckDispositionsContinuously;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedDontCheckDispositionsContinuously => m_ability && m_ability.TargetingData.m_bDontCheckDispositionsContinuously;

		protected override Color GetDontCheckDispositionsContinuouslyColor => GetColor(m_bModifyDontCheckDispositionsContinuously);

		#endregion Dont check dispositions continuously

		#region Target lock mode

		protected override bool v_bHideTargetLockModeWhileCasting => !m_bModifyTargetLockMode;

		private bool bShowUnmodifiedTargetLockMode =>
			!m_bModifyTargetLockMode;

		[UnmodifiedTargetingData]
		private PlayerTargetingData.TargetingState eUnmodifiedTargetLockMode => m_ability ? m_ability.TargetingData.m_eTargetLockModeWhileCasting : PlayerTargetingData.TargetingState.HiddenSoftLock;

		protected override Color GetTargetLockModeColor => GetColor(m_bModifyTargetLockMode);

		#endregion Target lock mode

		#region Block target switch

		/// <summary>
		/// Shown only when the effective lock mode is HardLock. For example, an ability using
		/// HardLock with the lock-mode flag off still shows this, because the ability's mode is
		/// used.
		/// </summary>
		protected override bool v_bShowBlockTargetSwitch => bActualTargetLockModeIsHardLock;

		protected override bool v_bHideBlockTargetSwitch => !m_bModifyBlockTargetSwitch;

		private bool bShowUnmodifiedBlockTargetSwitch =>
			bActualTargetLockModeIsHardLock && !m_bModifyBlockTargetSwitch;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedBlockTargetSwitch => m_ability && m_ability.TargetingData.m_bBlockTargetSwitchWhileCasting;

		protected override Color GetBlockTargetSwitchColor => GetColor(m_bModifyBlockTargetSwitch);

		#endregion Block target switch

		#region Dont affect owner

		/// <summary>
		/// Hides the owner-exclusion field unless its override is on.
		/// </summary>
		protected override bool bHideDontAffectOwner => !m_bModifyDontAffectOwner;

		private bool bShowUnmodifiedDontAffectOwner =>
			!m_bModifyDontAffectOwner;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedDontAffectOwner => m_ability && m_ability.TargetingData.m_bDontAffectOwner;

		protected override Color GetDontAffectOwnerColor => GetColor(m_bModifyDontAffectOwner);

		#endregion Dont affect owner

		#region Affect closest only

		/// <summary>
		/// Hides the closest-only field unless its override is on.
		/// </summary>
		protected override bool bHideAffectClosestOnly => !m_bModifyAffectClosestOnly;

		private bool bShowUnmodifiedAffectClosestOnly =>
			!m_bModifyAffectClosestOnly;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedAffectClosestOnly => m_ability && m_ability.TargetingData.m_bAffectClosestOnly;

		protected override Color GetAffectClosestOnlyColor => GetColor(m_bModifyAffectClosestOnly);

		#endregion Affect closest only

		#region Keep first target

		/// <summary>
		/// The editable keep-first-target field appears only when its override is on. It is
		/// disabled while the effective closest-only value is false, e.g. when the ability does not
		/// affect closest only and that setting is not overridden.
		/// </summary>
		protected override bool v_bShowKeepFirstTarget => m_bModifyKeepFirstTarget;

		protected override bool v_bDisableKeepFirstTarget => !bActualAffectClosestOnlyValue;

		/// <summary>
		/// The read-only mirror shows whenever the override is off, regardless of the closest-only
		/// value.
		/// </summary>
		private bool bShowUnmodifiedKeepFirstTarget =>
			!m_bModifyKeepFirstTarget;

		[UnmodifiedTargetingData]
		private bool bUnmodifiedKeepFirstTarget => m_ability && m_ability.TargetingData.m_bKeepFirstTarget;

		protected override Color GetKeepFirstTargetColor => GetColor(m_bModifyKeepFirstTarget);

		#endregion Keep first target

		#endregion Abstract/Virtual Members

		#region Public Properties

		/// <summary>
		/// Read-only access to the override flags so other code can tell which inherited fields
		/// carry artifact values instead of the ability's.
		/// </summary>
		public bool bModifyTargetingType => m_bModifyTargetingType;

		public bool bModifyMaxAimRange => m_bModifyMaxAimRange;

		public bool bModifyTravelType => m_bModifyTravelType;

		public bool bModifyValidGraphType => m_bModifyValidGraphType;

		public bool bModifyRoomRange => m_bModifyRoomRange;

		public bool bModifyUseAbilityTargetAsOrigin => m_bModifyUseAbilityTargetAsOrigin;

		public bool bModifyRandomizeContinuously => m_bModifyRandomizeContinuously;

		public bool bModifyConsiderWalkableNodes => m_bModifyConsiderUnwalkableNodes;

		public bool bModifyRequiresPath => m_bModifyRequiresPath;

		public bool bModifyAreaOnTargetCenter => m_bModifyAreaOnTargetCenter;

		public bool bModifyIgnoreAirbornePosOffet => m_bModifyIgnoreAirbornePosOffset;

		public bool bModifyProjectileData => m_bModifyProjectileData;

		public bool bModifyTrajectoryData => m_bModifyTrajectoryData;

		public bool bModifyAffectedDispositions => m_bModifyAffectedDispositions;

		public bool bModifyDontCheckDispositionsContinuously => m_bModifyDontCheckDispositionsContinuously;

		public bool bModifyTargetLockMode => m_bModifyTargetLockMode;

		public bool bModifyBlockTargetSwitch => m_bModifyBlockTargetSwitch;

		public bool bModifyDontAffectOwner => m_bModifyDontAffectOwner;

		public bool bModifyAffectClosestOnly => m_bModifyAffectClosestOnly;

		public bool bModifyKeepFirstTarget => m_bModifyKeepFirstTarget;

		#endregion Public Properties
	}
}
