using ELLEDEX.SaveLoad;
using System;
using System.Collections.Generic;
using WelroRix.Singletons;

namespace ELLEDEX.World.Story
{
	/// <summary>
	/// Keeps where the story stands: the story state, the story sequence being played and the
	/// objectives that are running or finished. The story state and the finished objectives are
	/// saved, and read back from the save on first use.
	/// </summary>
	public class StoryStateHandler : MonoBehaviourSingleton<StoryStateHandler>
	{
		public enum StoryState
		{
			None,
			Cutscene_PreProgression_01,
			Cutscene_PreProgression_02,
			Cutscene_PreProgression_03,
			Cutscene_Progress_01To02,
		}

		private const string c_strStoryStateKey = "StoryState";
		private const string c_strFinishedStoryObjectivesKey = "FinishedStoryObjectives";

		private static bool s_bLoaded = false;
		private static StoryStateData s_activeStoryState;
		private static List<string> s_liFinishedStoryObjectiveGuids;
		private static readonly HashSet<StoryObjective_SO> s_hashActiveStoryObjectives = new HashSet<StoryObjective_SO>();
		private static StorySequence_SO s_activeStorySequence;

		public static event Action<StoryStateData> OnStoryStateChanged;
		public static event Action<StorySequence_SO> OnActiveStorySequenceChanged;
		public static event Action<StoryObjective_SO> OnStoryObjectiveStarted;
		public static event Action<StoryObjective_SO> OnStoryObjectiveFinished;

		public static StoryStateData ActiveStoryState
		{
			get
			{
				EnsureLoaded();
				return s_activeStoryState;
			}
		}

		/// <summary>
		/// The sequence being played, or null when none is.
		/// </summary>
		public static StorySequence_SO ActiveStorySequence => s_activeStorySequence;

		#region Story State

		public static void SetStoryState(StoryState _eStoryState)
		{
			EnsureLoaded();
			s_activeStoryState = new StoryStateData(_eStoryState);
			MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData(c_strStoryStateKey, s_activeStoryState);

			OnStoryStateChanged?.Invoke(s_activeStoryState);
		}

		#endregion

		#region Story Sequence

		/// <summary>
		/// Adds the listener and returns the sequence that is already active, so the caller can
		/// catch up with it.
		/// </summary>
		public static StorySequence_SO AddActiveStorySequenceChangedListener(Action<StorySequence_SO> _listener)
		{
			OnActiveStorySequenceChanged += _listener;
			return s_activeStorySequence;
		}

		/// <summary>
		/// Makes the sequence the active one and starts its first objective that is not finished;
		/// null ends the active sequence.
		/// </summary>
		public static void SetActiveStorySequence(StorySequence_SO _storySequence)
		{
			if (s_activeStorySequence == _storySequence)
			{
				return;
			}

			s_activeStorySequence = _storySequence;
			OnActiveStorySequenceChanged?.Invoke(s_activeStorySequence);

			if (s_activeStorySequence != null)
			{
				StartNextObjectiveOfActiveSequence();
			}
		}

		private static void StartNextObjectiveOfActiveSequence()
		{
			StorySequence_SO storySequence = s_activeStorySequence;
			for (int i = 0; i < storySequence.liObjectives.Count; i++)
			{
				StoryObjective_SO storyObjective = storySequence.liObjectives[i];
				if (storyObjective != null && !bIsStoryObjectiveFinished(storyObjective))
				{
					StartStoryObjective(storyObjective);
					return;
				}
			}

			// Every objective is finished: the story moves on and the sequence ends.
			if (storySequence.eStoryStateOnFinished != StoryState.None)
			{
				SetStoryState(storySequence.eStoryStateOnFinished);
			}

			if (s_activeStorySequence == storySequence)
			{
				SetActiveStorySequence(null);
			}
		}

		#endregion

		#region Story Objectives

		public static bool bIsStoryObjectiveActive(StoryObjective_SO _storyObjective)
		{
			return _storyObjective != null && s_hashActiveStoryObjectives.Contains(_storyObjective);
		}

		public static bool bIsStoryObjectiveFinished(StoryObjective_SO _storyObjective)
		{
			EnsureLoaded();
			return _storyObjective != null && s_liFinishedStoryObjectiveGuids.Contains(_storyObjective.strGuid);
		}

		/// <summary>
		/// Starts the objective unless it is running or finished already.
		/// </summary>
		public static void StartStoryObjective(StoryObjective_SO _storyObjective)
		{
			if (_storyObjective == null || bIsStoryObjectiveFinished(_storyObjective) || !s_hashActiveStoryObjectives.Add(_storyObjective))
			{
				return;
			}

			OnStoryObjectiveStarted?.Invoke(_storyObjective);
		}

		/// <summary>
		/// Finishes and saves the objective; in the active sequence, the next objective starts.
		/// </summary>
		public static void FinishStoryObjective(StoryObjective_SO _storyObjective)
		{
			if (_storyObjective == null || bIsStoryObjectiveFinished(_storyObjective))
			{
				return;
			}

			s_hashActiveStoryObjectives.Remove(_storyObjective);
			s_liFinishedStoryObjectiveGuids.Add(_storyObjective.strGuid);
			MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData(c_strFinishedStoryObjectivesKey, s_liFinishedStoryObjectiveGuids);

			OnStoryObjectiveFinished?.Invoke(_storyObjective);

			if (s_activeStorySequence != null && s_activeStorySequence.liObjectives.Contains(_storyObjective))
			{
				StartNextObjectiveOfActiveSequence();
			}
		}

		#endregion

		private static void EnsureLoaded()
		{
			if (s_bLoaded)
			{
				return;
			}

			s_bLoaded = true;
			SaveLoadManager saveLoadManager = MonoBehaviourSingleton<SaveLoadManager>.Instance;
			s_activeStoryState = saveLoadManager.LoadProgressionDataWithKey(c_strStoryStateKey, new StoryStateData());
			s_liFinishedStoryObjectiveGuids = saveLoadManager.LoadProgressionDataWithKey(c_strFinishedStoryObjectivesKey, new List<string>());
		}
	}
}
