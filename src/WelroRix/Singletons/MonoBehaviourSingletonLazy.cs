using UnityEngine;

namespace WelroRix.Singletons
{
    /// <summary>
    /// A singleton that needs no scene object: reading Instance while none exists creates a
    /// GameObject with the component, kept across scene loads.
    /// </summary>
    public abstract class MonoBehaviourSingletonLazy<T> : MonoBehaviourSingleton<T> where T : MonoBehaviour
    {
    }
}
