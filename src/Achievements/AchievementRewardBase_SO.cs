using UnityEngine;

namespace ELLEDEX.Achievements
{
	/// <summary>
	/// A reward the player gets once, when the progression milestone that holds it is unlocked.
	/// </summary>
	public abstract class AchievementRewardBase_SO : ScriptableObject
	{
		/// <summary>
		/// The name shown for the reward.
		/// </summary>
		public abstract string strGetName();

		/// <summary>
		/// Hands the reward to the player.
		/// </summary>
		public abstract void UnlockReward();
	}
}
