using UnityEngine;

namespace WelroRix.Unity.ScriptableObjectVariables
{
    /// <summary>
    /// Unity needs a non-generic class to make an asset from the menu.
    /// </summary>
    [CreateAssetMenu(fileName = "BoolVariable_", menuName = "WelroRix/Variables/Bool")]
    public class BoolVariable_SO : ScriptableObjectVariable<bool>
    {
    }
}
