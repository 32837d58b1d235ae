using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroRix.Singletons;

namespace ELLEDEX.SceneManagement
{
	/// <summary>
	/// Loads and unloads scenes additively through the engine's scene manager, one operation after
	/// the other in the order they were requested, and keeps the scene dependant behaviours in step
	/// with the scenes they live in.
	/// </summary>
	public class UnitySceneManager : MonoBehaviourSingletonLazy<UnitySceneManager>
	{
		public delegate void SceneOperationFinishedEvent();

		private class SceneOperation
		{
			public string m_strSceneName;
			public bool m_bLoad;
			public Action m_onFinished;
		}

		private static readonly Queue<SceneOperation> s_queueSceneOperations = new Queue<SceneOperation>();
		private static readonly HashSet<string> s_hashLoadingScenes = new HashSet<string>();
		private static readonly Dictionary<string, List<ISceneDependantBehaviour>> s_dictSceneDependantBehaviours = new Dictionary<string, List<ISceneDependantBehaviour>>();

		private bool m_bProcessingSceneOperations = false;

		/// <summary>
		/// Raised once when every requested scene operation has finished; handlers are removed
		/// after they ran, so each waits for the operations that were running when it was added.
		/// </summary>
		public static event SceneOperationFinishedEvent OnSceneOperationsFinished;

		public static bool bIsLoadingOrUnloading => s_queueSceneOperations.Count > 0;

		#region Scene Operations

		public static void LoadScene(string _strSceneName, Action _onSceneLoaded = null)
		{
			EnqueueSceneOperation(_strSceneName, true, _onSceneLoaded);
		}

		public static void UnloadScene(string _strSceneName, Action _onSceneUnloaded = null)
		{
			EnqueueSceneOperation(_strSceneName, false, _onSceneUnloaded);
		}

		private static void EnqueueSceneOperation(string _strSceneName, bool _bLoad, Action _onFinished)
		{
			s_queueSceneOperations.Enqueue(new SceneOperation { m_strSceneName = _strSceneName, m_bLoad = _bLoad, m_onFinished = _onFinished });
			Instance.TryStartSceneOperations();
		}

		private void TryStartSceneOperations()
		{
			if (m_bProcessingSceneOperations)
			{
				return;
			}

			m_bProcessingSceneOperations = true;
			StartCoroutine(coroProcessSceneOperations());
		}

		private IEnumerator coroProcessSceneOperations()
		{
			while (s_queueSceneOperations.Count > 0)
			{
				SceneOperation sceneOperation = s_queueSceneOperations.Peek();

				if (sceneOperation.m_bLoad)
				{
					s_hashLoadingScenes.Add(sceneOperation.m_strSceneName);
					AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneOperation.m_strSceneName, LoadSceneMode.Additive);
					while (asyncOperation != null && !asyncOperation.isDone)
					{
						yield return null;
					}
					s_hashLoadingScenes.Remove(sceneOperation.m_strSceneName);

					NotifySceneLoaded(sceneOperation.m_strSceneName);
				}
				else
				{
					NotifySceneUnloading(sceneOperation.m_strSceneName);

					AsyncOperation asyncOperation = SceneManager.UnloadSceneAsync(sceneOperation.m_strSceneName);
					while (asyncOperation != null && !asyncOperation.isDone)
					{
						yield return null;
					}
				}

				s_queueSceneOperations.Dequeue();
				sceneOperation.m_onFinished?.Invoke();
			}

			m_bProcessingSceneOperations = false;

			SceneOperationFinishedEvent onSceneOperationsFinished = OnSceneOperationsFinished;
			OnSceneOperationsFinished = null;
			onSceneOperationsFinished?.Invoke();
		}

		#endregion

		#region Scene Dependant Behaviours

		public static void RegisterSceneDependantBehaviour(ISceneDependantBehaviour _behaviour)
		{
			if (!(_behaviour is Component component))
			{
				return;
			}

			Scene scene = component.gameObject.scene;
			string strSceneName = scene.name ?? string.Empty;
			if (!s_dictSceneDependantBehaviours.TryGetValue(strSceneName, out List<ISceneDependantBehaviour> liBehaviours))
			{
				liBehaviours = new List<ISceneDependantBehaviour>();
				s_dictSceneDependantBehaviours[strSceneName] = liBehaviours;
			}

			if (liBehaviours.Contains(_behaviour))
			{
				return;
			}

			liBehaviours.Add(_behaviour);
			_behaviour.OnSceneDependantBehaviourRegistered();

			// A behaviour registered while its scene is being loaded waits for the load to finish;
			// one registered in a loaded scene hears of it a frame later, after its own start-up,
			// as it would once a scene load finishes.
			if (scene.isLoaded && !s_hashLoadingScenes.Contains(strSceneName))
			{
				Instance.StartCoroutine(NotifySceneLoadedNextFrame(_behaviour, strSceneName));
			}
		}

		private static IEnumerator NotifySceneLoadedNextFrame(ISceneDependantBehaviour _behaviour, string _strSceneName)
		{
			yield return null;
			if (s_dictSceneDependantBehaviours.TryGetValue(_strSceneName, out List<ISceneDependantBehaviour> liBehaviours) && liBehaviours.Contains(_behaviour))
			{
				_behaviour.OnDependantSceneLoaded();
			}
		}

		public static void UnregisterSceneDependantBehaviour(ISceneDependantBehaviour _behaviour)
		{
			foreach (List<ISceneDependantBehaviour> liBehaviours in s_dictSceneDependantBehaviours.Values)
			{
				if (liBehaviours.Remove(_behaviour))
				{
					return;
				}
			}
		}

		private static void NotifySceneLoaded(string _strSceneName)
		{
			if (!s_dictSceneDependantBehaviours.TryGetValue(_strSceneName, out List<ISceneDependantBehaviour> liBehaviours))
			{
				return;
			}

			// Copied, so a behaviour may unregister while it is told.
			ISceneDependantBehaviour[] arBehaviours = liBehaviours.ToArray();
			for (int i = 0; i < arBehaviours.Length; i++)
			{
				arBehaviours[i].OnDependantSceneLoaded();
			}
		}

		private static void NotifySceneUnloading(string _strSceneName)
		{
			if (!s_dictSceneDependantBehaviours.TryGetValue(_strSceneName, out List<ISceneDependantBehaviour> liBehaviours))
			{
				return;
			}

			s_dictSceneDependantBehaviours.Remove(_strSceneName);
			for (int i = 0; i < liBehaviours.Count; i++)
			{
				liBehaviours[i].OnDependantSceneUnloaded();
			}
		}

		#endregion
	}
}
