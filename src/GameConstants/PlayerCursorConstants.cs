/*
 * Stores the tuning for the player's aiming cursor: whether movement input moves it, its speed and
 * smoothing, the guided target distance, how target swapping weighs distance, input direction and
 * line of sight, viewport cutoffs for targeting, the auto-unlock delay and a ground-snap ray
 * length. All values are set in the inspector and exposed unchanged through read-only properties.
 */
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    /// <summary>
    /// The default asset name is CursorConstants, not the class name, so search for that name to
    /// find the asset.
    /// </summary>
    [CreateAssetMenu(fileName = "CursorConstants", menuName = "GameConstants/Cursor")]
    public class PlayerCursorConstants : ScriptableObject
    {
        [SerializeField]
        private bool m_bMoveCursorWithMovementInput = true;

        [SerializeField]
        private float m_fMoveSpeed = 0.25f;

        [SerializeField]
        private float m_fSmoothTime = 0.025f;

        [SerializeField]
        private float m_fGuidedMaxTargetDistance = 2f;

        [SerializeField]
        [Tooltip("If true, line of sight is considered when snapping from target to another target")]
        private bool m_bEnableLineOfSightTargetSwapping = false;

        /// <summary>
        /// Both importance weights default to 1, so distance and input direction count equally
        /// unless one of them is changed.
        /// </summary>
        [SerializeField]
        [Tooltip("Modifies the importance of the DISTANCE when snapping from target to another target")]
        private float m_fSnapTargetDistanceImportance = 1f;

        [SerializeField]
        [Tooltip("Modifies the importance of the INPUT DIRECTION when snapping from target to another target")]
        private float m_fSnapInputDirectionImportance = 1f;
        
        /// <summary>
        /// Viewport coordinates run from 0 at one screen edge to 1 at the other, which is why the
        /// Range is 0 to 1; both cutoffs default to 0.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float m_fCameraMaxXViewportCursorTargetingCutoff = 0f;

        [SerializeField]
        [Range(0f, 1f)]
        private float m_fCameraMaxYViewportCursorTargetingCutoff = 0f;

        [SerializeField]
        [Tooltip("The time in seconds after manual target lock is disabled when there is no target.")]
        private float m_fAutoUnlockNoTargetTime = 0.5f;

        /// <summary>
        /// The ground-snap raycast reaches 8 world units unless the asset sets another length.
        /// </summary>
        [SerializeField]
        private float m_fDefaultGroundSnapRaycastDistance = 8f;

        public bool bMoveCursorWithMovementInput => m_bMoveCursorWithMovementInput;
        public float fMoveSpeed => m_fMoveSpeed;
        public float fSmoothTime => m_fSmoothTime;
        public float fGuidedMaxTargetDistance => m_fGuidedMaxTargetDistance;
        public bool bEnableLineOfSightTargetSwapping => m_bEnableLineOfSightTargetSwapping;
        public float fSnapTargetDistanceImportance => m_fSnapTargetDistanceImportance;
        public float fSnapInputDirectionImportance => m_fSnapInputDirectionImportance;
        public float fCameraMaxXViewportCursorTargetingCutoff => m_fCameraMaxXViewportCursorTargetingCutoff;
        public float fCameraMaxYViewportCursorTargetingCutoff => m_fCameraMaxYViewportCursorTargetingCutoff;
        public float fAutoUnlockNoTargetTime => m_fAutoUnlockNoTargetTime; 
        public float fDefaultGroundSnapRaycastDistance => m_fDefaultGroundSnapRaycastDistance;
    }
}
