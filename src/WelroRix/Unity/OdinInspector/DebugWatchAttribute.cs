using System;

namespace WelroRix.Unity.OdinInspector
{
    /// <summary>
    /// Marks a field or property whose runtime value the inspector shows in debug builds. It has
    /// no effect at runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DebugWatchAttribute : Attribute
    {
    }
}
