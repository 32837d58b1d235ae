using System.Collections;
using UnityEngine;

namespace WelroRix.Unity.Extensions
{
    /// <summary>
    /// Coroutines kept in an IEnumerator field, so they can be replaced or stopped through it.
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Starts the routine on the behaviour and stores it in the reference. With _bStopRunning
        /// a coroutine still held in the reference is stopped first.
        /// </summary>
        public static void StartCoroutine(this MonoBehaviour _behaviour, ref IEnumerator r_coroutine, IEnumerator _routine, bool _bStopRunning = true)
        {
            if (_bStopRunning)
            {
                _behaviour.StopCoroutine(ref r_coroutine);
            }

            r_coroutine = _routine;
            _behaviour.StartCoroutine(_routine);
        }

        /// <summary>
        /// As StartCoroutine with the reference, but only when the behaviour is active and enabled,
        /// since an inactive one cannot run coroutines. Returns whether it started.
        /// </summary>
        public static bool TryStartCoroutine(this MonoBehaviour _behaviour, ref IEnumerator r_coroutine, IEnumerator _routine)
        {
            if (!_behaviour.isActiveAndEnabled)
            {
                return false;
            }

            _behaviour.StartCoroutine(ref r_coroutine, _routine);
            return true;
        }

        /// <summary>
        /// Stops the coroutine held in the reference, if any, and clears the reference.
        /// </summary>
        public static void StopCoroutine(this MonoBehaviour _behaviour, ref IEnumerator r_coroutine)
        {
            if (r_coroutine != null)
            {
                _behaviour.StopCoroutine(r_coroutine);
                r_coroutine = null;
            }
        }
    }
}
