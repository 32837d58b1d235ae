/*
 * Draws a curved indicator from the owning entity's visual center to its current target, using one
 * of two LineRenderers. A soft-lock renderer is used normally and a hard-lock renderer when hard
 * locked. Targeting-data events choose the target and which renderer is active. OnUpdate, called
 * with the current targeting state, recomputes the quadratic Bezier points, switches the hard-lock
 * material when the target passes the range threshold, and sets visibility. Initialize supplies
 * the player id and SetOwnerEntity the origin and input handler; events are ignored until both
 * match.
 */
using ELLEDEX.Entities.SubComponents;
using WelroRix.Maths;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities.PossessionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class PlayerTargetingLine : MonoBehaviour
    {
        [Tooltip("If hard locked, Bezier P1 will be placed this distance away from target depending on Look Direction Input.")]
        [SerializeField, Min(0f)] private float m_fHardLockBezierP1TargetDistance = 0.5f;
        [Tooltip("If the Target is further away than this distance, the HardLock Line Renderer Material will be changed to Out of Range Warning Material.")]
        [SerializeField, Min(0f)] private float m_fOutOfRangeThreshold = 12f;

        [SerializeField] private GameObject m_goVisualParent = null;
        [SerializeField] private LineRenderer m_lineRendererSoftLock = null;
        [SerializeField] private LineRenderer m_lineRendererHardLock = null;
        [SerializeField] private Material m_hardLockTargetInRangeMaterial = null;
        [SerializeField] private Material m_hardLockTargetOutOfRangeWarningMaterial = null;

        /// <summary>
        /// Point counts are read from each renderer's configured positionCount and set how finely
        /// the curve is sampled.
        /// </summary>
        private int m_iSoftLockLineRendererPositions;
        private int m_iHardLockLineRendererPositions;
        /// <summary>
        /// Point count of the active renderer, or 0 when no renderer is active.
        /// </summary>
        private int m_iActiveLineRendererPositions;
        private LineRenderer m_activeLineRenderer;
        private int m_iPlayer;
        private Transform m_tOrigin;
        private EntityInputHandler m_ownerInputHandler;
        /// <summary>
        /// Cached so the hard-lock material is only reassigned when the distance crosses the
        /// threshold.
        /// </summary>
        private bool m_bTargetAlmostOutOfRange;
        private PlayerTargetingData.TargetingState m_eTargetingState;

        [DebugWatch] private Transform m_tTarget;
        /// <summary>
        /// Origin-to-target vector from the last position update; the range check reads it.
        /// </summary>
        private Vector3 m_v3TargetDirection;

        /// <summary>
        /// Static debug switches shared by every targeting line.
        /// </summary>
        public static bool s_bDebugHideIndicator = false;
        public static bool s_bShowLineInHiddenSoftLock = false;
        private bool m_bHardLock;

        private void OnDestroy()
        {
            if (MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance != null)
            {
                MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.RemoveListener<PlayerTargetingDataChangedEvent>(OnPlayerTargetingDataChanged);
            }
        }

        private void Awake()
        {
            InitializeLineRenderers();
        }

        internal void Initialize(int _iPlayerId)
        {
            InitializeLineRenderers();

            m_iPlayer = _iPlayerId;

            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerTargetingDataChangedEvent>(OnPlayerTargetingDataChanged);
        }

        internal void EnableVisuals(bool _bEnable)
        {
            m_goVisualParent.SetActive(_bEnable);
        }

        private void InitializeLineRenderers()
        {
            // positionCount is read, not written, so each prefab's setting decides how smooth its
            // curve is.
            m_iHardLockLineRendererPositions = m_lineRendererHardLock.positionCount;
            m_lineRendererHardLock.enabled = false;
            m_iSoftLockLineRendererPositions = m_lineRendererSoftLock.positionCount;
            m_lineRendererSoftLock.enabled = false;
        }

        internal void OnUpdate(PlayerTargetingData.TargetingState _eTargetingState)
        {
            m_eTargetingState = _eTargetingState;

            UpdateLineRendererPositions();
            UpdateTargetRangeState();
            UpdateActiveLineRendererEnabledState();
        }

        internal void SetOwnerEntity(Entity _ownerEntity)
        {
            // A null owner clears the origin and input handler, and position updates then stop.
            m_tOrigin = _ownerEntity?.tVisualCenterAnchor;
            m_ownerInputHandler = _ownerEntity?.SubComponent<EntityInputHandler>();
        }

        private void OnPlayerTargetingDataChanged(PlayerTargetingDataChangedEvent _event)
        {
            // Events for another player or entity are ignored. Before SetOwnerEntity runs, the
            // null-conditional yields null, so events with a non-null sender are ignored.
            if (_event.m_iRePlayer != m_iPlayer || _event.m_entitySender != m_ownerInputHandler?.Entity)
            {
                return;
            }

            // Stored before SetTarget so the immediate position refresh uses the matching control
            // point.
            m_bHardLock = _event.m_targetingData.bHardLock;

            SetTarget(_event.m_targetingData.CurrentTarget?.tVisualCenterAnchor);

            if (m_tTarget != null)
            {
                if (_event.m_targetingData.bHardLock)
                {
                    SetActiveLineRenderer(m_lineRendererHardLock, m_iHardLockLineRendererPositions);
                }
                else
                {
                    SetActiveLineRenderer(m_lineRendererSoftLock, m_iSoftLockLineRendererPositions);
                }
            }
            else
            {
                // Without a target, the current renderer is disabled and none is active.
                SetActiveLineRenderer(null, 0);
            }
        }

        private void UpdateLineRendererPositions()
        {
            if (m_tOrigin == null || m_tTarget == null || m_activeLineRenderer == null || m_iActiveLineRendererPositions == 0)
            {
                return;
            }

            m_v3TargetDirection = m_tTarget.position - m_tOrigin.position;

            // Example: with 11 positions, iLast is 10 and t runs 0, 0.1 … 1, so the first point
            // sits on the origin and the last on the target.
            int iLast = m_iActiveLineRendererPositions - 1;
            Vector3 v3P0 = m_tOrigin.position;
            Vector3 v3P1 = v3GetBezierP1();
            Vector3 v3P2 = m_tTarget.position;

            for (int i = 0; i <= iLast; i++)
            {
                Vector3 v3Position = Math3d.v3QuadraticBezier(i / (float)iLast, v3P0, v3P1, v3P2);
                m_activeLineRenderer.SetPosition(i, v3Position);
            }
        }

        private Vector3 v3GetBezierP1()
        {
            if (m_bHardLock)
            {
                // Under hard lock the control point sits beyond the target along the look input.
                // For example, a distance of 0.5 and input (1,0,0) put P1 0.5 units to the side of
                // the target, bending the curve's end.
                return m_tTarget.position + m_ownerInputHandler.v3LookDirectionInputWorldSpace * m_fHardLockBezierP1TargetDistance;
            }
            else
            {
                // Under soft lock, P1 is derived from the look line through the origin and the
                // target position, so the line leaves the owner along its look direction before
                // curving to the target.
                return Math3d.ProjectPointOnLine(m_tOrigin.position, m_ownerInputHandler.v3WorldSpaceLookDirection.normalized, m_tTarget.position);
            }
        }

        private void UpdateTargetRangeState()
        {
            // Squared lengths are compared to avoid a square root; the default threshold of 12
            // means 144. The vector reflects only the last successful position update.
            bool bTargetAlmostRange = m_v3TargetDirection.sqrMagnitude >= m_fOutOfRangeThreshold * m_fOutOfRangeThreshold;

            if (bTargetAlmostRange != m_bTargetAlmostOutOfRange)
            {
                m_bTargetAlmostOutOfRange = bTargetAlmostRange;

                // Only the hard-lock renderer's material changes; the soft-lock line keeps its
                // material.
                UpdateHardLockLineRendererMaterial();
            }
        }

        private void SetTarget(Transform _tTarget)
        {
            // Positions, material and visibility are refreshed immediately, not at the next
            // OnUpdate.
            m_tTarget = _tTarget;

            UpdateLineRendererPositions();
            UpdateHardLockLineRendererMaterial();
            UpdateActiveLineRendererEnabledState();
        }

        private void SetActiveLineRenderer(LineRenderer _activeLineRenderer, int _iPositions)
        {
            // Reselecting the current renderer changes nothing, so no redundant disable or enable
            // happens.
            if (m_activeLineRenderer == _activeLineRenderer)
            {
                return;
            }
            if (m_activeLineRenderer != null)
            {
                // The previous renderer is disabled, so at most one line is visible.
                m_activeLineRenderer.enabled = false;
            }

            m_activeLineRenderer = _activeLineRenderer;
            m_iActiveLineRendererPositions = _iPositions;

            UpdateLineRendererPositions();
            UpdateActiveLineRendererEnabledState();
        }

        private void UpdateActiveLineRendererEnabledState()
        {
            if (m_activeLineRenderer != null)
            {
                m_activeLineRenderer.enabled = bGetActiveLineRendererTargetEnabledState();
            }
        }

        private bool bGetActiveLineRendererTargetEnabledState()
        {
            // The debug hide flag suppresses the line in every targeting state.
            bool bTargetNotNull = m_tTarget != null && s_bDebugHideIndicator == false;

            // In HiddenSoftLock, the line is shown only when the static override flag allows it.
            if (m_eTargetingState == PlayerTargetingData.TargetingState.HiddenSoftLock)
            {
                return bTargetNotNull && s_bShowLineInHiddenSoftLock;
            }
            else
            {
                return bTargetNotNull;
            }
        }

        private void UpdateHardLockLineRendererMaterial()
        {
            // sharedMaterial swaps the assigned material without creating a per-renderer instance.
            m_lineRendererHardLock.sharedMaterial = m_bTargetAlmostOutOfRange ? m_hardLockTargetOutOfRangeWarningMaterial : m_hardLockTargetInRangeMaterial;
        }
    }
}
