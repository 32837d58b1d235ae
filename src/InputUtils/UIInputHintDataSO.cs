using UnityEngine;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// Names the input action whose button a UI hint shows.
    /// </summary>
    [CreateAssetMenu(fileName = "UIInputHint_", menuName = "Input/UI Input Hint")]
    public class UIInputHintDataSO : ScriptableObject
    {
        [SerializeField]
        private int m_iActionId = -1;

        public int iActionId => m_iActionId;
    }
}
