/*
 * Describes an artifact that changes abilities. It carries display data (icon, localized name and
 * description, UI data container), a settable string GUID, its artifact type and stat assets for
 * collected amount and finished dungeon runs. It is told when it is added to or removed from a
 * player's artifact data, and offers hooks that alter an ability's animation, targeting,
 * activation, movement and area, and that add or modify effect group data for a given power level.
 */
using WelroRix.Unity;
using ELLEDEX.AbilityArea;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.StatTrackingSystem;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Artifacts {
    public interface IAbilityArtifact {
        Sprite Icon { get; }

        LocalizedString LocalizedName { get; }
        LocalizedString LocalizedDescription { get; }

        UIDisplayDataContainer_SO UIDisplayDataSO { get; }
        IAbilityGetter IModifyAbility { get; }
        /// <summary>
        /// The GUID has a setter, unlike every other property here.
        /// </summary>
        string strGuid { get; set; }
        ArtifactData.ArtifactType eType { get; }
        GameplayStat_SO CollectedAmountStatSO { get; }
        GameplayStat_SO FinishedDungeonRunStatSO { get; }

        string strGetName();
        string strGetDescription();

        void OnArtifactAdded(PlayerArtifactData _playerArtifactData);
        void OnArtifactRemoved(PlayerArtifactData _playerArtifactData);

        void ModifyAnimation(AbilityUsageData _abilityUsageData);
        void ModifyTargeting(AbilityBase.AbilityTargetingData _targetingData);
        void ModifyActivation(AbilityBase.AbilityActivationData _activationData);
        void ModifyMovement(AbilityBase.AbilityMovementData _movementData);
        void ModifyAbilityArea(AbilityAreaData r_abilityArea, AbilityUsageData.AbilityPowerlevel _ePowerLevel);
        /// <summary>
        /// Two effect-group hooks: this one adds new data, the next changes data already on the
        /// usage.
        /// </summary>
        void AddEffectGroupData(AbilityUsageData _abilityUsageData, AbilityUsageData.AbilityPowerlevel _ePowerLevel);
        void ModifyExistingEffectGroupData(AbilityUsageData _abilityUsageData, AbilityUsageData.AbilityPowerlevel _ePowerLevel);
    }
}
