using System;
using UnityEngine;

namespace ELLEDEX.World.Story
{
	/// <summary>
	/// Where the story stands, as it is saved and handed to the listeners of a change.
	/// </summary>
	[Serializable]
	public class StoryStateData
	{
		[SerializeField]
		private StoryStateHandler.StoryState m_eStoryState = StoryStateHandler.StoryState.None;

		public StoryStateData()
		{
		}

		public StoryStateData(StoryStateHandler.StoryState _eStoryState)
		{
			m_eStoryState = _eStoryState;
		}

		public StoryStateHandler.StoryState eStoryState => m_eStoryState;
	}
}
