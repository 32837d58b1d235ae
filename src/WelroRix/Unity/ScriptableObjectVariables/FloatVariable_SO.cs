using UnityEngine;

namespace WelroRix.Unity.ScriptableObjectVariables
{
    /// <summary>
    /// A non-generic class, so Unity can make float assets from the menu.
    /// </summary>
    [CreateAssetMenu(fileName = "FloatVariable_", menuName = "WelroRix/Variables/Float")]
    public class FloatVariable_SO : ScriptableObjectVariable<float>
    {
    }
}
