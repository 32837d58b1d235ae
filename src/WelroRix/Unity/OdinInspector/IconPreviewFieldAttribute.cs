using System;

namespace WelroRix.Unity.OdinInspector
{
    /// <summary>
    /// Draws a sprite field as a small icon preview in the inspector. It has no effect at runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class IconPreviewFieldAttribute : Attribute
    {
    }
}
