using UnityEngine;

namespace ELLEDEX.World.Story
{
	/// <summary>
	/// One objective of the story. The StoryStateHandler starts and finishes it; the guid is the
	/// key under which a finished objective is saved.
	/// </summary>
	[CreateAssetMenu(fileName = "StoryObjective_", menuName = "Story/Objective")]
	public class StoryObjective_SO : ScriptableObject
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
