using System;
using System.Collections;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.World
{
	/// <summary>
	/// Changes the speed of the game, e.g. for slow motion. A change blends the engine's time scale
	/// to the new value over a duration in real time; a new change replaces one still blending.
	/// </summary>
	public class GameTime : MonoBehaviourSingletonLazy<GameTime>
	{
		/// <summary>
		/// Raised with the new time scale on every step of a change.
		/// </summary>
		public static event Action<float> OnTimeScaleChanged;

		private Coroutine m_timeScaleCoroutine;

		/// <summary>
		/// Blends the time scale to the value over the duration; each step hands the progress from
		/// 0 to 1 and the time scale reached to the callback. A duration of 0 sets it at once.
		/// </summary>
		public static void SetGameTimeScale(float _fTimeScale, float _fLerpDuration, Action<float, float> _onTimeScaleUpdated = null)
		{
			GameTime gameTime = Instance;
			if (gameTime.m_timeScaleCoroutine != null)
			{
				gameTime.StopCoroutine(gameTime.m_timeScaleCoroutine);
				gameTime.m_timeScaleCoroutine = null;
			}

			if (_fLerpDuration <= 0f)
			{
				ApplyTimeScale(_fTimeScale, 1f, _onTimeScaleUpdated);
				return;
			}

			gameTime.m_timeScaleCoroutine = gameTime.StartCoroutine(gameTime.coroLerpTimeScale(_fTimeScale, _fLerpDuration, _onTimeScaleUpdated));
		}

		private IEnumerator coroLerpTimeScale(float _fTimeScale, float _fLerpDuration, Action<float, float> _onTimeScaleUpdated)
		{
			float fStartTimeScale = Time.timeScale;
			float fElapsed = 0f;

			while (fElapsed < _fLerpDuration)
			{
				yield return null;

				fElapsed += Time.unscaledDeltaTime;
				float fProgress = Mathf.Clamp01(fElapsed / _fLerpDuration);
				ApplyTimeScale(Mathf.Lerp(fStartTimeScale, _fTimeScale, fProgress), fProgress, _onTimeScaleUpdated);
			}

			m_timeScaleCoroutine = null;
		}

		private static void ApplyTimeScale(float _fTimeScale, float _fProgress, Action<float, float> _onTimeScaleUpdated)
		{
			Time.timeScale = _fTimeScale;
			_onTimeScaleUpdated?.Invoke(_fProgress, _fTimeScale);
			OnTimeScaleChanged?.Invoke(_fTimeScale);
		}
	}
}
