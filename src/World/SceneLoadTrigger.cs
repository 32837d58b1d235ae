using ELLEDEX.SceneManagement;
using System;
using UnityEngine;

namespace ELLEDEX.World
{
	/// <summary>
	/// Swaps scenes when a player walks in: the listener of OnPlayerEnteredTrigger gets the
	/// callback that unloads and loads the scenes, and calls it when the screen is covered.
	/// </summary>
	public class SceneLoadTrigger : MonoBehaviour
	{
		/// <summary>
		/// The callback that swaps the scenes, and whether the players are placed back at the
		/// origin afterwards.
		/// </summary>
		public static event Action<Action, bool> OnPlayerEnteredTrigger;

		[SerializeField]
		private string[] m_arScenesToUnload = new string[0];

		[SerializeField]
		private string[] m_arScenesToLoad = new string[0];

		[SerializeField]
		private bool m_bResetPlayerPosition = false;

		private void OnTriggerEnter(Collider _other)
		{
			if (!_other.CompareTag("Player"))
			{
				return;
			}

			OnPlayerEnteredTrigger?.Invoke(SwapScenes, m_bResetPlayerPosition);
		}

		private void SwapScenes()
		{
			for (int i = 0; i < m_arScenesToUnload.Length; i++)
			{
				UnitySceneManager.UnloadScene(m_arScenesToUnload[i]);
			}

			for (int i = 0; i < m_arScenesToLoad.Length; i++)
			{
				UnitySceneManager.LoadScene(m_arScenesToLoad[i]);
			}
		}
	}
}
