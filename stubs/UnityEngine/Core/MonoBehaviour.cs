// Stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts, with coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_bAwoken;
		internal bool m_bStarted;
		internal bool m_bEnableCalled;

		public Coroutine StartCoroutine(IEnumerator _routine) => EngineLoop.StartCoroutine(this, _routine);

		public void StopCoroutine(IEnumerator _routine) => EngineLoop.StopCoroutines(this, _c => _c.m_routine == _routine);

		public void StopCoroutine(Coroutine _routine) => EngineLoop.StopCoroutines(this, _c => _c == _routine);

		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, _c => true);
	}
}
