using System.Collections;
using WelroRix.Singletons;

namespace WelroRix.Unity
{
    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour, or that must keep a coroutine running
    /// while its own object is inactive. Created on first use and kept across scene loads.
    /// </summary>
    public class Coroutiner : MonoBehaviourSingletonLazy<Coroutiner>
    {
        /// <summary>
        /// Stops the coroutine held in the reference, if any, then starts the new one and stores
        /// it there.
        /// </summary>
        public void StartCoroutine(ref IEnumerator r_coroutine, IEnumerator _routine)
        {
            StopCoroutine(ref r_coroutine);
            r_coroutine = _routine;
            StartCoroutine(_routine);
        }

        /// <summary>
        /// Stops the coroutine held in the reference, if any, and clears the reference.
        /// </summary>
        public void StopCoroutine(ref IEnumerator r_coroutine)
        {
            if (r_coroutine != null)
            {
                StopCoroutine(r_coroutine);
                r_coroutine = null;
            }
        }

        public static void StartCoroutineRef(ref IEnumerator r_coroutine, IEnumerator _routine)
        {
            Instance.StartCoroutine(ref r_coroutine, _routine);
        }

        public static void StopCoroutineRef(ref IEnumerator r_coroutine)
        {
            Instance.StopCoroutine(ref r_coroutine);
        }
    }
}
