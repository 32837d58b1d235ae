using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.World.Story
{
	/// <summary>
	/// A part of the story played as a sequence of objectives, one after the other. While it is
	/// the active sequence, the players are held in it; once its last objective is finished the
	/// story moves on to the state set here.
	/// </summary>
	[CreateAssetMenu(fileName = "StorySequence_", menuName = "Story/Sequence")]
	public class StorySequence_SO : ScriptableObject
	{
		[SerializeField]
		private List<StoryObjective_SO> m_liObjectives = new List<StoryObjective_SO>();

		[SerializeField, Tooltip("The story state entered when the last objective is finished; None keeps the current one.")]
		private StoryStateHandler.StoryState m_eStoryStateOnFinished = StoryStateHandler.StoryState.None;

		public List<StoryObjective_SO> liObjectives => m_liObjectives;

		public StoryStateHandler.StoryState eStoryStateOnFinished => m_eStoryStateOnFinished;
	}
}
