using System;
using System.Collections.Generic;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;

namespace ELLEDEX.PlayerProgression
{
	/// <summary>
	/// Loads the player's progression when the scene starts. Listeners of
	/// OnBeforeLoadProgressionMilestones put in what the milestones build on, e.g. the default
	/// spells and the stat mods; once player 0's controller exists, the unlocked milestones
	/// unlock again what they hold.
	/// </summary>
	public class PlayerProgressionInitializer : MonoBehaviour
	{
		public static event Action OnBeforeLoadProgressionMilestones;

		/// <summary>
		/// Every progression milestone of the game; the unlocked ones are applied on load.
		/// </summary>
		[SerializeField]
		private List<ProgressionMilestoneBase_SO> m_liProgressionMilestones = new List<ProgressionMilestoneBase_SO>();

		public static bool bProgressionLoaded { get; private set; } = false;

		public static void ClearStatics()
		{
			OnBeforeLoadProgressionMilestones = null;
			bProgressionLoaded = false;
		}

		private void Start()
		{
			ProgressionSaveData.LoadFromStorage();

			OnBeforeLoadProgressionMilestones?.Invoke();

			EntityPossessionManager.AddInstanceCreatedListener(() => EntityPossessionManager.Instance.OnPlayerEntityControllerCreated += OnPlayerEntityControllerCreated);
		}

		/// <summary>
		/// The milestones unlock into player 0's controller, the first one created.
		/// </summary>
		private void OnPlayerEntityControllerCreated(PlayerEntityController _playerEntityController)
		{
			EntityPossessionManager.Instance.OnPlayerEntityControllerCreated -= OnPlayerEntityControllerCreated;
			ProgressionSaveData.ApplyUnlockedProgressionMilestones(m_liProgressionMilestones);
			bProgressionLoaded = true;
		}
	}
}
