using ELLEDEX.Achievements;
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Unity;

namespace ELLEDEX.PlayerProgression
{
	/// <summary>
	/// A step of the player's progression, e.g. an achievement or an area opened up. Unlocking it
	/// unlocks the things it holds and hands out its rewards; its unlocked state is kept by guid
	/// in the ProgressionSaveData.
	/// </summary>
	[CreateAssetMenu(fileName = "ProgressionMilestone_", menuName = "ProgressionMilestones/Milestone")]
	public class ProgressionMilestoneBase_SO : ScriptableObject, IAssetGuidProvider
	{
		[SerializeField]
		private string m_strGUID;

		[SerializeField]
		protected string m_strName;

		[SerializeField, TextArea]
		protected string m_strDescription;

		[SerializeField]
		protected Sprite m_imgIcon;

		[SerializeField, Tooltip("Each entry must be an IProgressionUnlockable, e.g. a spell, an artifact or a stat mod; they are unlocked with the milestone.")]
		private List<ScriptableObject> m_liUnlockables = new List<ScriptableObject>();

		[SerializeField, Tooltip("Handed out once, when the milestone is unlocked.")]
		private List<AchievementRewardBase_SO> m_liRewards = new List<AchievementRewardBase_SO>();

		public string strGuid
		{
			get => m_strGUID;
			set => m_strGUID = value;
		}

		public Sprite Icon => m_imgIcon;

		public virtual string strGetName()
		{
			return m_strName;
		}

		public virtual string strGetDescription()
		{
			return m_strDescription;
		}

		public bool bIsUnlocked()
		{
			return ProgressionSaveData.bIsProgressionMilestoneUnlocked(this);
		}

		/// <summary>
		/// Unlocks the milestone; false when it was unlocked already.
		/// </summary>
		public bool bUnlock()
		{
			return ProgressionSaveData.bUnlockProgressionMilestone(this);
		}

		/// <summary>
		/// Locks the milestone again; false when it was not unlocked.
		/// </summary>
		public bool bLock()
		{
			return ProgressionSaveData.bRemoveProgressionMilestone(this);
		}

		/// <summary>
		/// Called by the ProgressionSaveData when the milestone has been unlocked.
		/// </summary>
		internal void OnUnlocked()
		{
			ApplyUnlockables();

			for (int i = 0; i < m_liRewards.Count; i++)
			{
				m_liRewards[i]?.UnlockReward();
			}
		}

		/// <summary>
		/// Called by the ProgressionSaveData when the milestone has been locked again.
		/// </summary>
		internal void OnLocked()
		{
			for (int i = 0; i < m_liUnlockables.Count; i++)
			{
				(m_liUnlockables[i] as IProgressionUnlockable)?.bRemoveUnlockable();
			}
		}

		/// <summary>
		/// Unlocks what the milestone holds; what is unlocked already stays as it is.
		/// </summary>
		internal void ApplyUnlockables()
		{
			for (int i = 0; i < m_liUnlockables.Count; i++)
			{
				(m_liUnlockables[i] as IProgressionUnlockable)?.bAddUnlockable();
			}
		}
	}
}
