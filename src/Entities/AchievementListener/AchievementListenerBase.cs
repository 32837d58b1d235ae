/*
 * Base for achievement listeners: Start calls AddListener only when bCanStartListener allows it,
 * and OnDestroy calls RemoveListener. m_bRegisteredListener makes removal happen only once and
 * only after a successful start.
 */
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
	public abstract class AchievementListenerBase : MonoBehaviour
	{
		protected bool m_bRegisteredListener;

		protected abstract bool bCanStartListener();
		protected abstract void AddListener();
		protected abstract void RemoveListener();

		private void Start()
		{
			StartListener();
		}

		private void OnDestroy()
		{
			StopListener();
		}

		protected virtual void StartListener()
		{
			if (!bCanStartListener())
				return;

			m_bRegisteredListener = true;
			AddListener();
		}

		protected virtual void StopListener()
		{
			if (m_bRegisteredListener)
			{
				m_bRegisteredListener = false;
				RemoveListener();
			}
		}
	}
}
