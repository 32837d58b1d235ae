using UnityEngine;

namespace ELLEDEX.StatTrackingSystem
{
	/// <summary>
	/// A number the game counts, e.g. dungeon runs started or enemies defeated. The guid is the
	/// key the stat is tracked and saved under.
	/// </summary>
	[CreateAssetMenu(fileName = "GameplayStat_NAME", menuName = "StatTracking/Gameplay Stat")]
	public class GameplayStat_SO : ScriptableObject
	{
		[SerializeField]
		private string m_strGUID;

		public string strGuid
		{
			get => m_strGUID;
			set => m_strGUID = value;
		}
	}
}
