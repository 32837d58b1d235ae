using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.SceneManagement;
using System;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.Environment
{
	/// <summary>
	/// Keeps the time of day. Each daytime has its own lighting scene; changing the daytime unloads
	/// the lighting scene of the old one and loads that of the new one.
	/// </summary>
	public class DaytimeManager : MonoBehaviourSingleton<DaytimeManager>
	{
		public enum Daytime
		{
			Day,
			Night,
		}

		[Serializable]
		private struct DaytimeLightingScene
		{
			public Daytime m_eDaytime;
			public string m_strLightingSceneName;
		}

		[SerializeField]
		private DaytimeLightingScene[] m_arLightingScenes = new DaytimeLightingScene[0];

		private static Daytime s_eActiveDaytime = Daytime.Day;

		public static event Action<Daytime> OnDaytimeChanged;

		public static Daytime eActiveDaytime => s_eActiveDaytime;

		/// <summary>
		/// Changes the daytime and calls back once its lighting scene is in place. With the screen
		/// transition, the screen is covered while the scenes swap and the callback runs after it
		/// is uncovered again.
		/// </summary>
		public static void RequestDaytimeChange(Daytime _eDaytime, Action _onLightingSceneChanged, bool _bUseScreenTransition)
		{
			if (!_bUseScreenTransition)
			{
				ChangeDaytime(_eDaytime, _onLightingSceneChanged);
				return;
			}

			LoadingScreenSystem.LoadingScreen.RequestFadeIn(TransitionType.Fade, () =>
			{
				ChangeDaytime(_eDaytime, () => LoadingScreenSystem.LoadingScreen.RequestFadeOut(TransitionType.Fade, _onLightingSceneChanged));
			}, true);
		}

		private static void ChangeDaytime(Daytime _eDaytime, Action _onLightingSceneChanged)
		{
			string strOldLightingScene = Instance != null ? Instance.strGetLightingSceneName(s_eActiveDaytime) : null;
			string strNewLightingScene = Instance != null ? Instance.strGetLightingSceneName(_eDaytime) : null;

			s_eActiveDaytime = _eDaytime;
			OnDaytimeChanged?.Invoke(_eDaytime);

			if (strOldLightingScene == strNewLightingScene)
			{
				_onLightingSceneChanged?.Invoke();
				return;
			}

			// Scene operations run in order, so the callback goes with the last one.
			bool bLoadNewScene = !string.IsNullOrEmpty(strNewLightingScene);
			if (!string.IsNullOrEmpty(strOldLightingScene))
			{
				UnitySceneManager.UnloadScene(strOldLightingScene, bLoadNewScene ? null : _onLightingSceneChanged);
			}

			if (bLoadNewScene)
			{
				UnitySceneManager.LoadScene(strNewLightingScene, _onLightingSceneChanged);
			}
		}

		private string strGetLightingSceneName(Daytime _eDaytime)
		{
			for (int i = 0; i < m_arLightingScenes.Length; i++)
			{
				if (m_arLightingScenes[i].m_eDaytime == _eDaytime)
				{
					return m_arLightingScenes[i].m_strLightingSceneName;
				}
			}

			return null;
		}
	}
}
