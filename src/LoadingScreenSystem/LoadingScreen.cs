using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.LoadingScreenSystem
{
	/// <summary>
	/// The screen that covers the game during loads and teleports. Fade requests are carried out
	/// one after the other in the order they came in; each fade takes the time of its transition
	/// type in real time, then its callback runs. Nothing is drawn: only the visible state and the
	/// timing are kept.
	/// </summary>
	public class LoadingScreen : MonoBehaviourSingletonLazy<LoadingScreen>
	{
		private enum ScreenState
		{
			Hidden,
			FadingIn,
			Visible,
			FadingOut,
		}

		private class FadeRequest
		{
			public bool m_bFadeIn;
			public TransitionType m_eTransitionType;
			public bool m_bBlackScreenTransition;
			public Action m_onFinished;
		}

		private static readonly Queue<FadeRequest> s_queueFadeRequests = new Queue<FadeRequest>();
		private static ScreenState s_eScreenState = ScreenState.Hidden;
		private static bool s_bBlackScreenTransition = false;

		private bool m_bProcessingFadeRequests = false;

		/// <summary>
		/// True from the start of a fade-in until a fade-out has finished.
		/// </summary>
		public static bool bLoadingScreenVisible => s_eScreenState != ScreenState.Hidden;

		/// <summary>
		/// Whether the shown screen is plain black rather than the loading screen.
		/// </summary>
		public static bool bBlackScreenTransition => s_bBlackScreenTransition;

		public static float fGetFadeDuration(TransitionType _eTransitionType)
		{
			switch (_eTransitionType)
			{
				case TransitionType.Short:
					return 0.25f;
				case TransitionType.Medium:
					return 0.5f;
				case TransitionType.Long:
					return 1f;
				case TransitionType.RespawnTransition:
					return 1f;
				case TransitionType.AreaTransition:
				case TransitionType.Fade:
				default:
					return 0.5f;
			}
		}

		/// <summary>
		/// Covers the screen; the callback runs once it is fully covered, at once when it already is.
		/// </summary>
		public static void RequestFadeIn(TransitionType _eTransitionType, Action _onFadedIn = null, bool _bBlackScreenTransition = false)
		{
			EnqueueFadeRequest(true, _eTransitionType, _bBlackScreenTransition, _onFadedIn);
		}

		/// <summary>
		/// Uncovers the screen; the callback runs once it is fully uncovered, at once when it already is.
		/// </summary>
		public static void RequestFadeOut(TransitionType _eTransitionType, Action _onFadedOut = null)
		{
			EnqueueFadeRequest(false, _eTransitionType, false, _onFadedOut);
		}

		/// <summary>
		/// Covers the screen, runs the first callback, then uncovers it and runs the second.
		/// </summary>
		public static void RequestTransition(TransitionType _eTransitionType, bool _bBlackScreenTransition, Action _onFadedIn, Action _onFadedOut)
		{
			EnqueueFadeRequest(true, _eTransitionType, _bBlackScreenTransition, _onFadedIn);
			EnqueueFadeRequest(false, _eTransitionType, false, _onFadedOut);
		}

		private static void EnqueueFadeRequest(bool _bFadeIn, TransitionType _eTransitionType, bool _bBlackScreenTransition, Action _onFinished)
		{
			s_queueFadeRequests.Enqueue(new FadeRequest
			{
				m_bFadeIn = _bFadeIn,
				m_eTransitionType = _eTransitionType,
				m_bBlackScreenTransition = _bBlackScreenTransition,
				m_onFinished = _onFinished,
			});

			Instance.TryStartFadeRequests();
		}

		private void TryStartFadeRequests()
		{
			if (m_bProcessingFadeRequests)
			{
				return;
			}

			m_bProcessingFadeRequests = true;
			StartCoroutine(coroProcessFadeRequests());
		}

		private IEnumerator coroProcessFadeRequests()
		{
			while (s_queueFadeRequests.Count > 0)
			{
				FadeRequest request = s_queueFadeRequests.Dequeue();

				if (request.m_bFadeIn && s_eScreenState != ScreenState.Visible)
				{
					s_bBlackScreenTransition = request.m_bBlackScreenTransition;
					s_eScreenState = ScreenState.FadingIn;
					yield return new WaitForSecondsRealtime(fGetFadeDuration(request.m_eTransitionType));
					s_eScreenState = ScreenState.Visible;
				}
				else if (!request.m_bFadeIn && s_eScreenState != ScreenState.Hidden)
				{
					s_eScreenState = ScreenState.FadingOut;
					yield return new WaitForSecondsRealtime(fGetFadeDuration(request.m_eTransitionType));
					s_eScreenState = ScreenState.Hidden;
					s_bBlackScreenTransition = false;
				}

				request.m_onFinished?.Invoke();
			}

			m_bProcessingFadeRequests = false;
		}
	}
}
