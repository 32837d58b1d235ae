using System;

namespace WelroRix.Unity.OdinInspector
{
    /// <summary>
    /// Draws the referenced asset's editor inline in the inspector, with version control controls.
    /// It has no effect at runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class VCSInlineEditorAttribute : Attribute
    {
    }
}
