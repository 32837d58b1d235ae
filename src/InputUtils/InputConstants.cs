using UnityEngine;

namespace ELLEDEX.InputUtils
{
    [CreateAssetMenu(fileName = "InputConstants", menuName = "GameConstants/Input/InputConstants")]
    public class InputConstants : ScriptableObject
    {
        /// <summary>
        /// When set, movement uses the raw input direction at full speed instead of the analogue
        /// magnitude.
        /// </summary>
        [SerializeField]
        private bool m_bUseClampedMovementSpeed = false;

        /// <summary>
        /// How long a single click-to-move keeps walking toward the clicked point.
        /// </summary>
        [SerializeField, Min(0f)]
        private float m_fInitialDirectionalMovementDuration = 0.2f;

        [Header("Hold interaction durations")]
        [SerializeField, Min(0f)]
        private float m_fShortInteractionDuration = 0.5f;

        [SerializeField, Min(0f)]
        private float m_fMediumInteractionDuration = 1f;

        [SerializeField, Min(0f)]
        private float m_fLongInteractionDuration = 2f;

        public bool bUseClampedMovementSpeed => m_bUseClampedMovementSpeed;

        public float fInitialDirectionalMovementDuration => m_fInitialDirectionalMovementDuration;

        public float fShortInteractionDuration => m_fShortInteractionDuration;

        public float fMediumInteractionDuration => m_fMediumInteractionDuration;

        public float fLongInteractionDuration => m_fLongInteractionDuration;
    }
}
