// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;

		public bool enabled
		{
			get => m_bEnabled;
			set
			{
				if (m_bEnabled == value)
				{
					return;
				}
				bool bWasActive = isActiveAndEnabled;
				m_bEnabled = value;
				EngineLoop.OnEnabledChanged(this, bWasActive);
			}
		}

		public bool isActiveAndEnabled => m_bEnabled && !m_bDestroyed && m_gameObject != null && m_gameObject.activeInHierarchy;
	}
}
