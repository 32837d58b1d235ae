/*
 * Imprints the owner player's last active artifact and saves it as collected. It also unlocks a
 * progression milestone that depends on whether the game is in the dungeon or the hub.
 */
using WelroRix.Singletons;
using ELLEDEX.Artifacts;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.PlayerProgression;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class ReclaimEntityEffectData : EntitySpecialEffectData
	{
		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new ReclaimAbilityEffectImplementation(this, _effectImplementationData);
		}
	}

	public class ReclaimAbilityEffectImplementation : EntitySpecialEffectImplementation
	{
		
		public ReclaimAbilityEffectImplementation(ReclaimEntityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData){ }

		protected override void Activate(float _fTickRate = 0)
		{
			// If there is no controller for the owner's player id, or no active artifacts, the
			// effect ends without changes.
			PlayerEntityController playerEntityController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(EntityOwner.iPlayerId);

			if (playerEntityController == null)
				return;

			PlayerArtifactData playerArtifactData = playerEntityController.PlayerArtifactData;
			if (playerArtifactData.m_liActiveArtifacts.Count <= 0)
				return;

			// Takes the last list entry: with three active artifacts, this is index 2.
			IAbilityArtifact artifact = playerArtifactData.m_liActiveArtifacts[playerArtifactData.m_liActiveArtifacts.Count - 1];
			playerArtifactData.ImprintArtifact(artifact, EntityOwner.iPlayerId);

			// Saved by the artifact's strGuid after imprinting.
			ProgressionSaveData.SaveCollectedArtifact(artifact.strGuid);

			// The dungeon and hub checks are separate ifs, and each unlocks its own milestone from
			// GameConstants.
			if (GameStateManager.bInDungeon)
				ProgressionSaveData.bUnlockProgressionMilestone(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.ProgressionMilestoneConstants.Faction2AreaUnlocked);

			if (GameStateManager.bInHub)
				ProgressionSaveData.bUnlockProgressionMilestone(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.ProgressionMilestoneConstants.Faction2FeatureUsed);
		}
	}
}
