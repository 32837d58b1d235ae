/*
 * Picks the entity a player is aiming at from the entities overlapping a fan-shaped trigger mesh
 * that follows the owner and turns toward a hard-locked target, the cursor or the look input.
 * Trigger enter and exit callbacks and targetability events keep two lists: every entity
 * overlapping the trigger, and the subset the owner can currently target. Each OnUpdate picks a
 * best target from that subset by precise aim, by weighted penalties, or by keeping a static
 * soft-lock target. Directional switching can also pick one from the screen direction of the
 * stick. Every change goes through SetBestTargetEntity, which raises OnBestTargetEntityChanged and
 * re-evaluates whether automatic selection may keep running.
 */
using System.Collections;
using System.Collections.Generic;
using CustomPrimitiveColliders;
using WelroRix.Extensions;
using WelroRix.Maths;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using ELLEDEX.LineOfSight;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using Rewired;
using UnityEngine;
using static ELLEDEX.Entities.PlayerTargetingData;

namespace ELLEDEX.Entities
{
    public class PlayerTargetingTrigger : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody m_rigidbody = default;
        [SerializeField]
        private PlayerCursorController m_playerCursorController = default;
        [SerializeField]
        private PlayerTargetingConstants_SO m_targetingSettingsSO = default;
        [SerializeField]
        private MeshCollider m_meshCollider = default;

        /// <summary>
        /// Fan shape used while look-direction input is inactive; SetLookDirectionInputActive swaps
        /// between this and m_colliderDataLookDirInput.
        /// </summary>
        [SerializeField]
        private FanColliderData m_colliderDataDefault = default;

        [SerializeField]
        private FanColliderData m_colliderDataLookDirInput = default;

        /// <summary>
        /// When true, the weighted scoring moves the entity to the trigger's height before
        /// measuring its sideways offset, so height differences add no penalty.
        /// </summary>
        [SerializeField]
        private bool m_bIgnoreYDistanceToTriggerCenter = true;

        /// <summary>
        /// Enables the second penalty term in UpdateBestTargetWithWeights; when false, the score is
        /// only horizontal distance to the owner, scaled for non-hostiles and by 100.
        /// </summary>
        [SerializeField]
        private bool m_bIncludeDistanceToTriggerCenter = default;

        /// <summary>
        /// In precise mode the aim point sits up to this far ahead of the trigger, scaled by
        /// look-input strength.
        /// </summary>
        [SerializeField, Min(0f)]
        private float m_fMaxPreciseTargetingRange = 7.5f;

        /// <summary>
        /// Stays unset until Awake calls SetLookDirectionInputActive with a forced update, so the
        /// radius lookups in Start and later depend on Awake running first.
        /// </summary>
        private FanColliderData m_currentColliderData = default;

        [SerializeField]
        private GameObject m_goPreciseTargetingVisual = default;

        /// <summary>
        /// Seconds after a successful directional switch during which bSwitchTargetInDirection
        /// refuses further switches.
        /// </summary>
        [SerializeField]
        private float m_fDirectionalSwitchBlockTime = default;
        private bool m_bDirectionalSwitchBlocked = false;

        /// <summary>
        /// Maps the dot product between stick direction and on-screen target direction to a
        /// direction score; only dots above zero reach it.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_dirSwitchDotCurve = AnimationCurve.Linear(0, 0, 1, 1);
        /// <summary>
        /// Divisor that turns a viewport-space distance into the input of m_distanceScoreCurve.
        /// </summary>
        [SerializeField]
        private float m_fMaxCurveDistance = 20f;
        [SerializeField]
        private AnimationCurve m_distanceScoreCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        private Transform m_tCenterAnchor = default;
        /// <summary>
        /// Fraction of the current fan radius at which the center anchor is placed along the
        /// trigger's forward axis.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float m_fRelativeCenterPosition = 0.5f;

        [SerializeField]
        private Transform m_tManaBarAnchor = default;

        [SerializeField]
        private PlayerGroundMarker m_playerGroundMarker = default;
        public PlayerGroundMarker PlayerGroundMarker => m_playerGroundMarker;

        public Entity OwnerEntity { get; private set; } = default;

        private EntityAbilityTarget m_abilityTarget;
        private EntityInputHandler m_inputHandler;

        /// <summary>
        /// Current target; set only through SetBestTargetEntity so teleport subscriptions and
        /// change listeners stay in sync.
        /// </summary>
        [DebugWatch]
        private Entity m_bestTargetableEntity = default;
        public Entity BestTargetableEntity => m_bestTargetableEntity;

        /// <summary>
        /// Every non-ignored entity whose collider overlaps the trigger, whether or not the owner
        /// may target it.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liEntitiesInTrigger = new List<Entity>();
        /// <summary>
        /// Subset of m_liEntitiesInTrigger that the owner can target; all selection modes except
        /// directional switching search this list.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liTargetableEntitiesInTrigger = new List<Entity>();

        /// <summary>
        /// Whether automatic selection runs each update; it is derived in RefreshUpdateBestTarget
        /// from m_bUpdatingAllowed, wand state, hard lock and whether a target exists.
        /// </summary>
        private bool m_bUpdateBestTarget = true;
        private bool m_bUpdatingAllowed = true;

        /// <summary>
        /// Layer cached in Awake and passed by reference to CustomEnableCollider when the collider
        /// is enabled or disabled.
        /// </summary>
        private int m_iColliderLayer = default;

        /// <summary>
        /// True only in the HardLock state; a hard lock with a target stops automatic reselection
        /// and lets the trigger face the target.
        /// </summary>
        private bool m_bLockOnTarget = false;
        private bool m_bStaticSoftLock = false;
        private bool m_bWandActive = false;

        public delegate void ClosestEntityChangedEvent(Entity _closestEntity);
        public event ClosestEntityChangedEvent OnBestTargetEntityChanged;
        
        public static System.Action<bool> OnIngameUIToggled = default;

        private bool m_bLookDirectionInputActive = false;

        private TargetingState m_eTargetingState = default;

        public Transform tCenterAnchor => m_tCenterAnchor;
        public Transform tManaBarAnchor => m_tManaBarAnchor;

        /// <summary>
        /// Per-index score details for the debug GUI; index i lines up with
        /// m_liTargetableEntitiesInTrigger[i] and is grown on demand while scoring.
        /// </summary>
        private List<TARGETINGDEBUGVALUES> m_liTargetingDebugPenalties = new List<TARGETINGDEBUGVALUES>();

        private class TARGETINGDEBUGVALUES 
        {
            public float m_fPenalty = 0f;
            public float m_iPlayerDistance = 0f;
            public float m_iTriggerDistance = 0f;

            public override string ToString() => $"PDist:{m_iPlayerDistance:F2}\nTDist:{m_iTriggerDistance:F2}\nPenalty:{m_fPenalty:F2}";
        }

        /// <summary>
        /// Inspector settings for one fan-shaped trigger shape, holding the prebuilt mesh given to
        /// the MeshCollider and the values used for range and angle checks.
        /// </summary>
        [System.Serializable]
        internal class FanColliderData
        {
            [SerializeField, Min(0.01f)]
            private float m_fRadius = 0.01f;
            internal float fRadius => m_fRadius;
            /// <summary>
            /// Squared radius so overlap checks can compare against sqrMagnitude without a square
            /// root.
            /// </summary>
            internal float fSqrRadius => m_fRadius * m_fRadius;

            [SerializeField, Min(0.01f)]
            private float m_fHeight = 0.01f;

            [SerializeField, Range(1, 360)]
            private int m_iAngle = 1;
            internal int iAngle => m_iAngle;

            [SerializeField, Min(4)]
            private int m_iVertices = 4;

            [SerializeField]
            private Mesh m_generatedMesh = default;
            internal Mesh GeneratedMesh => m_generatedMesh;

            [SerializeField]
            private bool m_bDrawGizmo = true;
            [Tooltip("If true, the generated Mesh is used to draw a Gizmo instead of the Collider settings.")]
            [SerializeField]
            private bool m_bDrawGeneratedMeshGizmo = default;
            [SerializeField]
            private Color m_gizmoColor = Color.white;
            /// <summary>
            /// Editor-only preview mesh built lazily from the radius, height, angle and vertex
            /// count when no generated mesh gizmo is drawn.
            /// </summary>
            private Mesh m_colliderPreviewMesh = default;

            internal void DrawGizmo(Transform _tTarget)
            {
                if (!m_bDrawGizmo) { return; }

                // The gizmo color is restored afterwards so other gizmo drawing is not tinted.
                Color previousColor = Gizmos.color;
                Gizmos.color = m_gizmoColor;

                if (m_bDrawGeneratedMeshGizmo && m_generatedMesh != null)
                {
                    Gizmos.DrawWireMesh(m_generatedMesh, _tTarget.position, _tTarget.rotation);
                }
                else
                {
                    if (m_colliderPreviewMesh == null)
                    {
                        CreateColliderPreviewMesh();
                    }

                    Gizmos.DrawWireMesh(m_colliderPreviewMesh, _tTarget.position, _tTarget.rotation);
                }

                Gizmos.color = previousColor;
            }

            /// <summary>
            /// Replaces the preview mesh; the old one is destroyed first so rebuilding does not
            /// leave orphaned meshes behind.
            /// </summary>
            private void CreateColliderPreviewMesh()
            {
                if (m_colliderPreviewMesh != null)
                {
                    Object.DestroyImmediate(m_colliderPreviewMesh);
                }
                m_colliderPreviewMesh = FanCylinderCollider.CreateMesh(m_fRadius, m_fHeight, m_iAngle, m_iVertices);
                // These flags keep the temporary mesh out of saved scenes and builds and stop it
                // from being edited.
                m_colliderPreviewMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            }
            private void OnColliderSettingChanged()
            {
                if (m_colliderPreviewMesh == null) { return; }

                CreateColliderPreviewMesh();
            }
        }

        /// <summary>
        /// Global switch for precise mode, read by every trigger in UpdateBestTargetEntity.
        /// </summary>
        public static bool s_bEnablePreciseTargeting = false;
        /// <summary>
        /// When false, a static soft lock keeps its target even after it fails the line-of-sight
        /// and on-screen checks.
        /// </summary>
        public static bool s_bEnableLoSTargetLossInStaticSoftLock = true;

        /// <summary>
        /// Player 0's trigger, registered in SetOwnerEntity and cleared in OnDestroy; it is the
        /// only one the static debug GUI entry point draws.
        /// </summary>
        private static PlayerTargetingTrigger s_p1TargetingTrigger = default;

        /// <summary>
        /// Does nothing when no player 0 trigger exists.
        /// </summary>
        public static void TryDrawTargetingDebugGUI(System.Func<Vector3, Vector2> _v2GetScreenPos) => s_p1TargetingTrigger?.DrawTargetingDebugGUI(_v2GetScreenPos);

        private static GUIStyle s_debugGuiStyle = null;
        private static Vector2 s_v2PenaltyDebugRectSize = new Vector2(200f, 50f);
        /// <summary>
        /// Labels each scored candidate with its penalty, larger and at the low end of the gradient
        /// for lower penalties. Example: penalties 200, 600 and 1000 give 600 a normalized value of
        /// 0.5 and a font size of 25.
        /// </summary>
        private void DrawTargetingDebugGUI(System.Func<Vector3, Vector2> _v2GetScreenPos)
        {
            // Skipped while automatic selection is off, because the stored penalties are then not
            // being refreshed.
            if (!m_bUpdateBestTarget) { return; }

            if (s_debugGuiStyle == null)
            {
                s_debugGuiStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, fontSize = 20 };
            }

            Color previousContentColor = GUI.contentColor;
            // First pass finds the penalty range so the second pass can normalize each value into
            // 0..1.
            float fMin = float.PositiveInfinity;
            float fMax = float.NegativeInfinity;

            for (int i = 0; i < m_liTargetableEntitiesInTrigger.Count && i < m_liTargetingDebugPenalties.Count; i++)
            {
                if (m_liTargetableEntitiesInTrigger[i] == null || m_liTargetingDebugPenalties[i] == null) { continue; }

                float fVal = m_liTargetingDebugPenalties[i].m_fPenalty;

                if (fVal > fMax) { fMax = fVal; }
                if (fVal < fMin) { fMin = fVal; }
            }

            float fRange = fMax - fMin;

#region SHOW TARGETING PENALTIES
            for (int i = 0; i < m_liTargetableEntitiesInTrigger.Count && i < m_liTargetingDebugPenalties.Count; i++)
            {
                if (m_liTargetableEntitiesInTrigger[i] == null || m_liTargetingDebugPenalties[i] == null) { continue; }

                Vector2 v2Pos = _v2GetScreenPos(m_liTargetableEntitiesInTrigger[i].transform.position + (Vector3.up * 1.2f));
                Rect rect = new Rect(v2Pos, s_v2PenaltyDebugRectSize);
                float fVal = m_liTargetingDebugPenalties[i].m_fPenalty;
                // When every penalty is equal the range is zero, so all labels use the normalized
                // value 0 instead of dividing by zero.
                float fNorm = fRange > 0f ? (fVal - fMin) / fRange : 0f;
                s_debugGuiStyle.fontSize = Mathf.RoundToInt(Mathf.Lerp(30, 20, fNorm));
                GUI.contentColor = m_targetingSettingsSO.TargetingPenaltyDebugGradient.Evaluate(fNorm);

                GUI.Label(rect, ((int)fVal).ToString(), s_debugGuiStyle);
            }
#endregion

            GUI.contentColor = previousContentColor;
        }

        private void Awake()
        {
            // Layer is cached before any enable or disable call passes it by reference.
            m_iColliderLayer = m_meshCollider.gameObject.layer;
            // Forced because the flag already equals false; without forcing, the default collider
            // data, its mesh and m_currentColliderData would never be assigned.
            SetLookDirectionInputActive(false, _bForceUpdate : true);
        }

        private void Start()
        {
            // Relies on Awake having chosen m_currentColliderData, since the anchor distance is a
            // fraction of its radius.
            SetCenterAnchorPosition();
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityTargetableConditionStateChangedEvent>(OnEntityTargetableConditionStateChanged);

            // Starts with no target and notifies listeners of that, and runs
            // RefreshUpdateBestTarget once.
            SetBestTargetEntity(null);
        }

        private void OnEnable()
        {
            m_meshCollider.gameObject.CustomEnableCollider(true, ref m_iColliderLayer);
        }

        /// <summary>
        /// Clearing the target on disable unsubscribes from its teleport event and tells listeners
        /// nothing is targeted.
        /// </summary>
        private void OnDisable()
        {
            m_meshCollider.gameObject.CustomEnableCollider(false, ref m_iColliderLayer);

            if (m_bestTargetableEntity != null)
            {
                SetBestTargetEntity(null);
            }
        }

        private void OnDestroy()
        {
            // The event manager may already be gone during shutdown, so removal is attempted only
            // when it still exists.
            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
            {
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityTargetableConditionStateChangedEvent>(OnEntityTargetableConditionStateChanged);
            }

            if (s_p1TargetingTrigger == this) { s_p1TargetingTrigger = null; }
        }

        /// <summary>
        /// Driven externally rather than by Unity's Update; the ground marker is advanced even
        /// while automatic selection is off.
        /// </summary>
        internal void OnUpdate(float _fDeltaTime)
        {
            m_playerGroundMarker.OnUpdate(_fDeltaTime);
            
            if (!m_bUpdateBestTarget)
            {
                return;
            }

            UpdateBestTargetEntity();
        }

        internal void OnFixedUpdate()
        {
            // Skips moving the trigger when there is no live owner, since the pose is derived from
            // the owner's position.
            if (OwnerEntity == null || OwnerEntity.bDestroyed) { return; }

            UpdatePositionAndRotation();
        }

        private void SetCenterAnchorPosition()
        {
            // Example: radius 8 and relative position 0.5 put the anchor 4 units in front of the
            // trigger.
            m_tCenterAnchor.localPosition = Vector3.forward * m_currentColliderData.fRadius * m_fRelativeCenterPosition;
        }


        /// <summary>
        /// After the refresh, if selection is still off (wand off, updating disallowed, or hard
        /// lock with a target), the target is cleared; that clear can re-enable selection when only
        /// the target kept it off.
        /// </summary>
        internal void SetWandActive(bool _bWandActive)
        {
            m_bWandActive = _bWandActive;
            m_playerGroundMarker.SetWandActive(m_bWandActive);

            RefreshUpdateBestTarget();

            if (m_bUpdateBestTarget == false)
            {
                SetBestTargetEntity(null);
            }
        }

        internal void SetUpdateAllowed(bool _bAllowed)
        {
            m_bUpdatingAllowed = _bAllowed;
            RefreshUpdateBestTarget();
        }

        /// <summary>
        /// Repeating the current state returns early, so the ground marker and the update flag are
        /// only touched on real changes.
        /// </summary>
        internal void SetTargetingState(TargetingState _eTargetingState)
        {
            if (m_eTargetingState == _eTargetingState) { return; }

            m_eTargetingState = _eTargetingState;
            m_bLockOnTarget = m_eTargetingState == PlayerTargetingData.TargetingState.HardLock;
            m_bStaticSoftLock = m_eTargetingState == TargetingState.StaticSoftLock;

            m_playerGroundMarker.SetLockOnTarget(m_bLockOnTarget);
            RefreshUpdateBestTarget();
        }

        /// <summary>
        /// Recomputes the selection flag and acts only when it flips: turning on selects
        /// immediately, turning off hides the precise-aim visual. Example: hard lock with a target
        /// yields false, so the locked target stays until it is cleared.
        /// </summary>
        private void RefreshUpdateBestTarget()
        {
            bool bUpdateBestTarget = m_bUpdatingAllowed && m_bWandActive && (BestTargetableEntity == null || !m_bLockOnTarget);

            if (bUpdateBestTarget != m_bUpdateBestTarget)
            {
                m_bUpdateBestTarget = bUpdateBestTarget;

                if (m_bUpdateBestTarget)
                {
                    UpdateBestTargetEntity();
                }
                else
                {
                    m_goPreciseTargetingVisual.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Only entities already overlapping the trigger are considered; others are picked up by
        /// OnTriggerEnter when they arrive.
        /// </summary>
        private void OnEntityTargetableConditionStateChanged(EntityTargetableConditionStateChangedEvent _event)
        {
            if (!m_liEntitiesInTrigger.Contains(_event.m_entitySender)) { return; }

            OnTriggerEntityTargetableConditionStateChanged(_event.m_entitySender);
        }

        /// <summary>
        /// Compares the entity's current targetability with its membership in the targetable list
        /// and adds or removes it, so the list never holds an entity twice.
        /// </summary>
        private void OnTriggerEntityTargetableConditionStateChanged(Entity _entity)
        {
            bool bTargetable = _entity.bCanBeTargetedByEntity(OwnerEntity);
            bool bIsListedAsTargetable = m_liTargetableEntitiesInTrigger.Contains(_entity);

            if (bTargetable != bIsListedAsTargetable)
            {
                if (bTargetable)
                {
                    OnTargetableEntityEnteredTrigger(_entity);
                }
                else
                {
                    OnTargetableEntityExitedTrigger(_entity);
                }
            }
        }

        /// <summary> Move the trigger near the targeting target or the mouse cursor position if no target exists accordingly </summary>
        private void UpdatePositionAndRotation(bool _bTeleport = false)
        {
            // Direction priority: hard-locked target, then the cursor when the player is looking
            // at it, then world-space look input.
            Vector3 v3Position = OwnerEntity.transform.position;
            Vector3 v3Direction = Vector3.zero;

            if (m_bLockOnTarget && m_bestTargetableEntity != null)
            {
                v3Direction = m_bestTargetableEntity.CharacterController.CharacterMovement.cachedRigidbody.position - OwnerEntity.transform.position;
            }
            else if (m_playerCursorController.bLookingAtCursor)
            {
                v3Direction = OwnerEntity.EntityCursor.transform.position - OwnerEntity.transform.position;
            }
            else if (m_inputHandler.v3WorldSpaceLookDirection != Vector3.zero)
            {
                v3Direction = m_inputHandler.v3WorldSpaceLookDirection;
            }

            // Direction is flattened so the trigger only yaws; with no usable direction the
            // trigger is not moved or turned.
            v3Direction.y = 0;

            if (v3Direction != Vector3.zero)
            {
                UpdatePositionAndRotation(v3Position, Quaternion.LookRotation(v3Direction, Vector3.up), _bTeleport);
            }
        }

        /// <summary>
        /// Teleport writes the rigidbody pose directly for an instant snap; otherwise MovePosition
        /// and MoveRotation move it through the physics step.
        /// </summary>
        private void UpdatePositionAndRotation(Vector3 _v3Position, Quaternion _qRotation, bool _bTeleport)
        {
            if (_bTeleport)
            {
                m_rigidbody.position = _v3Position;
                m_rigidbody.rotation = _qRotation;
                return;
            }

            m_rigidbody.MovePosition(_v3Position);
            m_rigidbody.MoveRotation(_qRotation);
        }

        internal void SetOwnerEntity(Entity _ownerEntity)
        {
            OwnerEntity = _ownerEntity;
            // Subcomponents are looked up once here; later targeting code uses them without null
            // checks, so a non-null owner is expected to have both.
            m_abilityTarget = OwnerEntity?.SubComponent<EntityAbilityTarget>();
            m_inputHandler = OwnerEntity?.SubComponent<EntityInputHandler>();
            m_playerGroundMarker.SetOwnerEntity(OwnerEntity, m_inputHandler, m_playerCursorController);

            if (OwnerEntity != null)
            {
                // Removes the owner from the overlap lists in case it was registered before
                // becoming the owner.
                OnEntityExitedTrigger(OwnerEntity);
                UpdatePositionAndRotation(true);

                // Copies the snapped rigidbody pose to the transform so transform-based checks see
                // the new pose before the next physics step.
                transform.position = m_rigidbody.position;
                transform.rotation = m_rigidbody.rotation;

                if (OwnerEntity.iPlayerId == 0) { s_p1TargetingTrigger = this; }
            }

            // Toggling enabled runs OnEnable or OnDisable, which switches the collider and clears
            // the target when ownerless.
            enabled = OwnerEntity != null;
        }

        internal void SetPlayerId(int _iPlayerId)
        {
            m_playerGroundMarker.SetPlayerId(_iPlayerId);
        }

        internal void SetGroundMarkerVisualState(bool _bEnable)
        {
            m_playerGroundMarker.SetVisualState(_bEnable);
        }

        /// <summary>
        /// Chooses the selection mode: nothing with mouse input when the cursor controller reports
        /// a closest entity under the mouse, precise mode when enabled, the static soft lock check,
        /// otherwise weighted scoring.
        /// </summary>
        internal void UpdateBestTargetEntity()
        {
            if (OwnerEntity == null)
            {
                return;
            }

            // Skip calculation if no closest object found (doesnt apply to joystick input)
            if (!MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_playerCursorController.RePlayer.id) && m_playerCursorController.ClosestEntityToMousePosition)
            {
                return;
            }

            // Precise mode sets a target first. Only the static soft lock check below still runs
            // after it; otherwise the precise result is final.
            if (s_bEnablePreciseTargeting)
            {
                UpdateBestTargetPreciseMode();
                if (!m_bStaticSoftLock) { return; }
            }

            if (m_bStaticSoftLock)
            {
                UpdateStaticSoftlockTarget();
                return;
            }

            UpdateBestTargetWithWeights();
        }

        /// <summary>
        /// Places an aim point ahead of the trigger by look-input strength and picks the targetable
        /// entity horizontally closest to it. Example: strength 0.4 and range 7.5 put the point 3
        /// units forward.
        /// </summary>
        private void UpdateBestTargetPreciseMode()
        {
            float fJoystickInputStrength = Vector3.ClampMagnitude(m_inputHandler.v3LookDirectionInputWorldSpace, 1f).magnitude;
            Vector3 v3PreciseTargetPos = transform.position + (fJoystickInputStrength * m_fMaxPreciseTargetingRange * transform.forward);

            // The aim visual shows only while there is look input; with no input the aim point is
            // the trigger position itself.
            bool bActivateVfx = fJoystickInputStrength > 0;
            if (bActivateVfx)
            {
                m_goPreciseTargetingVisual.transform.position = v3PreciseTargetPos;
            }

            m_goPreciseTargetingVisual.SetActive(bActivateVfx);

            Entity entityClosest = null;
            float fClosestEntitySqrDist = float.PositiveInfinity;

            for (int i = 0; i < m_liTargetableEntitiesInTrigger.Count; i++)
            {
                Entity entity = m_liTargetableEntitiesInTrigger[i];
                if (bCanTargetEntity(entity, false, true) == false)
                {
                    continue;
                }

                Vector3 v3EntityPosOnYAxisHeight = entity.transform.position;
                // The entity is moved to the aim point's height so only horizontal distance
                // counts.
                v3EntityPosOnYAxisHeight.y = v3PreciseTargetPos.y;

                float fSqrDist = Vector3.SqrMagnitude(v3EntityPosOnYAxisHeight - v3PreciseTargetPos);

                if (fSqrDist < fClosestEntitySqrDist)
                {
                    entityClosest = entity;
                    fClosestEntitySqrDist = fSqrDist;
                }
            }

            // The target is only set when it differs, so listeners are not re-notified for the
            // same entity.
            if (entityClosest != null)
            {
                if (entityClosest != m_bestTargetableEntity)
                {
                    SetBestTargetEntity(entityClosest);
                }
            }
            else if (m_bestTargetableEntity != null)
            {
                SetBestTargetEntity(null);
            }
        }

        /// <summary>
        /// Static overrides for the settings returned by GetActiveTargetingSettings; they apply
        /// only to joystick input.
        /// </summary>
        public static bool s_bOverrideTargetingSettingsP1 = false;
        public static bool s_bOverrideTargetingSettingsP2 = false;
        public static PlayerTargetingSettings s_targetingSettingsP1;
        public static PlayerTargetingSettings s_targetingSettingsP2;

        /// <summary>
        /// Keeps the current soft-lock target unless line-of-sight loss is enabled and the target
        /// fails bCanTargetEntity without the distance check; a null target also fails and is set
        /// to null again.
        /// </summary>
        private void UpdateStaticSoftlockTarget()
        {
            if (!s_bEnableLoSTargetLossInStaticSoftLock)
            {
                return;
            }

            if (bCanTargetEntity(m_bestTargetableEntity, false, false))
            {
                return;
            }

            SetBestTargetEntity(null);
        }

        /// <summary>
        /// Scores each targetable, on-screen entity and picks the lowest penalty; with equal
        /// penalties the earlier list entry wins because the comparison is strict.
        /// </summary>
        private void UpdateBestTargetWithWeights()
        {
            float fEntityClosestPenalty = float.PositiveInfinity;
            int iEntityClosestIndex = -1;

            for (int i = 0; i < m_liTargetableEntitiesInTrigger.Count; i++)
            {
                Entity entity = m_liTargetableEntitiesInTrigger[i];
                if (!bCanTargetEntity(entity, false, true))
                {
                    continue;
                }

                Vector3 v3EntityPos = entity.transform.position;
                Vector3 v3EntityPlayerDistance = v3EntityPos - OwnerEntity.transform.position;
                v3EntityPlayerDistance.y = 0;

                while (m_liTargetingDebugPenalties.Count <= i)
                {
                    m_liTargetingDebugPenalties.Add(new TARGETINGDEBUGVALUES());
                }

                if (m_liTargetingDebugPenalties[i] == null)
                {
                    m_liTargetingDebugPenalties[i] = new TARGETINGDEBUGVALUES();
                }

                // Base penalty is the owner-to-entity distance on the horizontal plane.
                float fEntityPenaltyCurrent = v3EntityPlayerDistance.magnitude;

                float fEntityPenaltyFinal = fEntityPenaltyCurrent;

                PlayerTargetingSettings targetingSettings = GetActiveTargetingSettings();

                m_liTargetingDebugPenalties[i].m_iPlayerDistance = fEntityPenaltyCurrent;

                if (m_bIncludeDistanceToTriggerCenter)
                {
                    // Example with the center term on: distance 4 with weight 1 gives 4; a
                    // sideways offset of 1 with weight 2 adds 2, for 6, which a non-hostile
                    // multiplier of 2 makes 12, shown as 1200.
                    fEntityPenaltyFinal *= targetingSettings.fGetPlayerDistanceWeight(m_targetingSettingsSO);

                    Debug.DrawRay(OwnerEntity.transform.position, v3EntityPlayerDistance, Color.red);

                    Vector3 v3PositionToUse = v3EntityPos;
                    if (m_bIgnoreYDistanceToTriggerCenter)
                    {
                        v3PositionToUse.y = transform.position.y;
                    }

                    // The result is used as the nearest point on the trigger's forward line, so
                    // the difference below is the entity's sideways offset from the aim line.
                    Vector3 v3NearestPoint = Math3d.ProjectPointOnLine(transform.position, transform.forward, v3PositionToUse);

                    Vector3 v3Difference = v3NearestPoint - v3PositionToUse;
                    fEntityPenaltyCurrent = v3Difference.magnitude;
                    fEntityPenaltyFinal += fEntityPenaltyCurrent * targetingSettings.fGetTriggerDistanceWeight(m_targetingSettingsSO);

                    Debug.DrawLine(OwnerEntity.transform.position, v3NearestPoint, Color.magenta);
                    Debug.DrawLine(v3PositionToUse, v3NearestPoint, Color.green);

                    m_liTargetingDebugPenalties[i].m_iTriggerDistance = v3Difference.magnitude;
                }
                else
                {
                    m_liTargetingDebugPenalties[i].m_iTriggerDistance = 0;
                }

                // Non-hostile entities get their penalty multiplied so hostile ones are preferred
                // at similar distances.
                bool bTargetIsHostile = MonoBehaviourSingleton<EntityManager>.Instance.eGetEntityDisposition(OwnerEntity.DataSheetInstance.eAffiliation, entity.DataSheetInstance.eAffiliation) == EntityDataEnums.Disposition.Hostile;
                if (!bTargetIsHostile)
                {
                    fEntityPenaltyFinal *= targetingSettings.fGetNonHostileTargetPenaltyMultiplier(m_targetingSettingsSO);
                }

                // Make value more readable for people iterating
                fEntityPenaltyFinal *= 100f;

                m_liTargetingDebugPenalties[i].m_fPenalty = fEntityPenaltyFinal;

                if (fEntityPenaltyFinal < fEntityClosestPenalty)
                {
                    fEntityClosestPenalty = fEntityPenaltyFinal;
                    iEntityClosestIndex = i;
                }
            }

            // No valid candidate clears the current target, so an out-of-view or invalid target is
            // dropped.
            if (iEntityClosestIndex >= 0)
            {
                if (m_liTargetableEntitiesInTrigger[iEntityClosestIndex] != m_bestTargetableEntity)
                {
                    SetBestTargetEntity(m_liTargetableEntitiesInTrigger[iEntityClosestIndex]);
                }
            }
            else if (m_bestTargetableEntity != null)
            {
                SetBestTargetEntity(null);
            }
        }

        /// <summary>
        /// Moves a current target to the candidate that scores highest for the stick direction in
        /// viewport space; returns whether a switch happened and is refused while blocked or
        /// without a current target.
        /// </summary>
        public bool bSwitchTargetInDirection(Vector2 _v2Input, float _fDirectionImportanceModifier, float _fDistanceImportanceModifier)
        {
            if (m_bDirectionalSwitchBlocked || _v2Input == Vector2.zero || m_bestTargetableEntity == null) { return false; }

            Entity entityClosest = null;
            float fEntityClosestScore = float.NegativeInfinity;

            Vector2 v2CurrentEntityPosition = Camera.main.WorldToViewportPoint(m_bestTargetableEntity.tVisualCenterAnchor.position);

            // Candidates come from the ability target's list, not the trigger lists, and must pass
            // the range check against the current fan radius.
            for (int i = 0; i < m_abilityTarget.liTargetableEntities.Count; i++)
            {
                var entity = m_abilityTarget.liTargetableEntities[i];

                if (bCanTargetEntity(entity, _bCheckDistance: true, _bCheckIfOnScreen: false) == false)
                {
                    continue;
                }

                var newEntityPosition = Camera.main.WorldToViewportPoint(entity.tVisualCenterAnchor.position);
                var v2EntityDirection = (Vector2)newEntityPosition - v2CurrentEntityPosition;

                // The current target has a zero offset from itself, its normalized direction is
                // zero and its dot is zero, so the skip below removes it.
                float fDotProduct = Vector2.Dot(_v2Input.normalized, v2EntityDirection.normalized);

                // Ignore backwards direction since we use a dot product curve later
                if (fDotProduct <= 0)
                {
                    continue;
                }

                // Hard clamping 0-1 range could be bad here since the evaluation in the AnimationCurve can continue beyond 1, but then we would get unwanted "complexity"
                // that we want to avoid. At least for now, since we didnt run into issues with this so far
                // Depending on the curve function scenarios like rapid flicks could sometimes cause zero direction importance because of the MaxCurveDistance settings
                float distNormalized  = v2EntityDirection.magnitude / m_fMaxCurveDistance;
                // Example with linear curves: input (1,0) and offset (0.3,0.3) give dot about
                // 0.707 and distance about 0.42; with max distance 20 the score is 0.707 times the
                // direction modifier plus 0.021 times the distance modifier.
                float fScore = (m_dirSwitchDotCurve.Evaluate(fDotProduct) * _fDirectionImportanceModifier) + (_fDistanceImportanceModifier * m_distanceScoreCurve.Evaluate(distNormalized));

                if (fScore > fEntityClosestScore)
                {
                    fEntityClosestScore = fScore;
                    entityClosest = entity;
                }
            }

            if (entityClosest != null)
            {
                // Blocked before the target is set, and the coroutine lifts the block after
                // m_fDirectionalSwitchBlockTime.
                m_bDirectionalSwitchBlocked = true;
                SetBestTargetEntity(entityClosest);

                MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(MonoBehaviourSingleton<ELLEDEX.GameConstants.GameConstants>.Instance.FXConstants.DirectionalHardlockSwitchSFX);

                StartCoroutine(coroUnblockDirectionalSwitchAfterSeconds());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared filter for all selection modes: the owner must be possessed and the entity alive
        /// and targetable by it. Player entities pass without the screen, distance and
        /// line-of-sight checks, which run only for others.
        /// </summary>
        internal bool bCanTargetEntity(Entity _entity, bool _bCheckDistance, bool _bCheckIfOnScreen)
        {
            if (!OwnerEntity.bIsPossessed || _entity == null || _entity.bDestroyed) { return false; }
            if (!_entity.bCanBeTargetedByEntity(OwnerEntity)) { return false; }

            if (_entity.bIsPlayerEntity) { return true; }

            if (_bCheckIfOnScreen && MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsLineOfSightObjectOnScreen(_entity) == false) { return false; }
            if (_bCheckDistance && bIsTargetInRange(_entity.transform) == false) { return false; }

            // Line of sight is checked only when the global cursor constant enables it.
            if (MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.PlayerCursorConstants.bEnableLineOfSightTargetSwapping && MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsObjectInPlayerLineOfSight(_entity, OwnerEntity.iPlayerId) == false) { return false; }

            return true;
        }

        private IEnumerator coroUnblockDirectionalSwitchAfterSeconds() {
            yield return new WaitForSeconds(m_fDirectionalSwitchBlockTime);
            m_bDirectionalSwitchBlocked = false;
        }

        /// <summary>
        /// Single path for changing the target: it moves the teleport subscription, re-evaluates
        /// the selection flag, then notifies listeners. Setting null while hard-locked turns
        /// selection back on, which may immediately pick a new target.
        /// </summary>
        public void SetBestTargetEntity(Entity _bestTargetEntity)
        {
            SubscribeToEntityTeleport(m_bestTargetableEntity, _bestTargetEntity);
            m_bestTargetableEntity = _bestTargetEntity;

            RefreshUpdateBestTarget();

            OnBestTargetEntityChanged?.Invoke(m_bestTargetableEntity);
        }

        private void SubscribeToEntityTeleport(Entity _currentBestTarget, Entity _newBestTarget)
        {
            // Same target means no change, avoiding a double subscription to the teleport event.
            if (_currentBestTarget == _newBestTarget)
            {
                return;
            }

            if (_currentBestTarget != null)
            {
                _currentBestTarget.OnEntityTeleported -= OnBestTargetEntityTeleported;
            }

            if (_newBestTarget != null)
            {
                _newBestTarget.OnEntityTeleported += OnBestTargetEntityTeleported;
            }
        }

        /// <summary>
        /// Only a hard lock re-snaps the trigger, because only then is its direction derived from
        /// the target's position.
        /// </summary>
        private void OnBestTargetEntityTeleported(Vector3 _v3NewPosition)
        {
            if (!m_bLockOnTarget)
            {
                return;
            }

            // The snap is deferred to the next collision-manager fixed update, and the local
            // handler unsubscribes itself so it runs once.
            EntityCollisionManager.OnFixedUpdate += TeleportOnFixedUpdate;

            void TeleportOnFixedUpdate()
            {
                UpdatePositionAndRotation(true);
                EntityCollisionManager.OnFixedUpdate -= TeleportOnFixedUpdate;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                return;
            }

            // The owner, null entities and destroyed entities are never added.
            if (bIgnoreEntity(entityCollisionHandler.Entity) || entityCollisionHandler.Entity.bDestroyed)
            {
                return;
            }

            OnEntityEnteredTrigger(entityCollisionHandler.Entity);
        }

        private void OnEntityEnteredTrigger(Entity _entity)
        {
            // Targetability is checked only when the entity is newly added, so duplicate enter
            // events cannot add it twice to the targetable list.
            if (m_liEntitiesInTrigger.bAddIfNotContains(_entity) && _entity.bCanBeTargetedByEntity(OwnerEntity))
            {
                OnTargetableEntityEnteredTrigger(_entity);
            }
        }

        private void OnTargetableEntityEnteredTrigger(Entity _entity)
        {
            m_liTargetableEntitiesInTrigger.Add(_entity);
        }

        private void OnTriggerExit(Collider other)
        {
            // Unlike entering, exiting does not check bDestroyed, so destroyed entities are still
            // removed.
            if (!other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler) || bIgnoreEntity(entityCollisionHandler.Entity))
            {
                return;
            }

            OnEntityExitedTrigger(entityCollisionHandler.Entity);
        }

        /// <summary>
        /// Index-based removal used by the reverse loop in
        /// TryRemoveNonOverlappingTargetsAfterColliderChange, avoiding a search through the list.
        /// </summary>
        private void OnEntityExitedTrigger(Entity _entity, int _iIndexInList)
        {
            m_liEntitiesInTrigger.RemoveAt(_iIndexInList);
            OnTargetableEntityExitedTrigger(_entity);
        }

        private void OnEntityExitedTrigger(Entity _entity)
        {
            if (m_liEntitiesInTrigger.Remove(_entity))
            {
                OnTargetableEntityExitedTrigger(_entity);
            }
        }

        /// <summary>
        /// When the current target leaves: under hard lock the cursor controller is asked to
        /// release its manual lock and a new target is chosen; otherwise the target is cleared.
        /// </summary>
        private void OnTargetableEntityExitedTrigger(Entity _entity)
        {
            m_liTargetableEntitiesInTrigger.Remove(_entity);

            if (m_bestTargetableEntity == _entity)
            {
                if (m_bLockOnTarget)
                {
                    m_playerCursorController.TryDisableManualTargetLock();
                    UpdateBestTargetEntity();
                }
                else
                {
                    SetBestTargetEntity(null);
                }
            }
        }

        private bool bIgnoreEntity(Entity entity)
        {
            return entity == null || entity == OwnerEntity;
        }

        private bool bIsTargetInRange(Transform _tTarget)
        {
            // Full 3D distance from the owner, not the trigger, measured against the active fan
            // radius.
            return Vector3.Distance(OwnerEntity.transform.position, _tTarget.position) <= m_currentColliderData.fRadius;
        }

        /// <summary>
        /// Switches the fan shape and collider mesh, then drops entities outside the new shape,
        /// since physics exit events may not arrive for a mesh swap.
        /// </summary>
        internal void SetLookDirectionInputActive(bool _bLookDirectionInputActive, bool _bForceUpdate = false)
        {
            if (m_bLookDirectionInputActive == _bLookDirectionInputActive && !_bForceUpdate) { return; }

            m_bLookDirectionInputActive = _bLookDirectionInputActive;
            m_currentColliderData = m_bLookDirectionInputActive ? m_colliderDataLookDirInput : m_colliderDataDefault;
            m_meshCollider.sharedMesh = m_currentColliderData.GeneratedMesh;

            TryRemoveNonOverlappingTargetsAfterColliderChange();
        }

        /// <summary>
        /// If target was selected via HardLockToggle or DirSwitch then we make sure to keep the target if it still overlaps with the reshaped trigger.
        /// </summary>
        private void TryRemoveNonOverlappingTargetsAfterColliderChange()
        {
            // Iterate in reverse because OnEntityExitedTrigger could change the collection
            for (int i = m_liEntitiesInTrigger.Count - 1; i >= 0; i--)
            {
                Entity entity = m_liEntitiesInTrigger[i];

                // Null entries are skipped, and a hard-locked current target is kept even when
                // outside the new shape.
                if (entity == null || (m_bestTargetableEntity == entity && m_playerCursorController.TargetingData.bHardLock))
                {
                    continue;
                }

                Vector3 v3EntityPosTriggerY = entity.transform.position;
                v3EntityPosTriggerY.y = transform.position.y;
                var forward = transform.forward;

                // Checks the flattened position against the fan: within the radius and within half
                // the fan angle of forward. Example: a 90 degree fan accepts points up to 45
                // degrees off forward.
                bool bIsPointWithinRadiusAndAngle(Vector3 _v3Point)
                {
                    var bestTargetOffset = _v3Point - transform.position;
                    if (bestTargetOffset.sqrMagnitude > m_currentColliderData.fSqrRadius) { return false; }

                    float fHalfAngle = m_currentColliderData.iAngle / 2f;
                    return Vector3.Angle(forward, bestTargetOffset) <= fHalfAngle;
                }

                if (!bIsPointWithinRadiusAndAngle(v3EntityPosTriggerY))
                {
                    OnEntityExitedTrigger(entity, i);
                }
            }
        }

        /// <summary>
        /// Mouse input or no owner uses the default settings. For joystick: player 0 uses the P1
        /// override when enabled; other players use the P2 override when both flags are set, P1's
        /// settings when only P1's flag is set, and the defaults when P1's flag is off.
        /// </summary>
        private PlayerTargetingSettings GetActiveTargetingSettings()
        {
            if (OwnerEntity == null || !MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_playerCursorController.RePlayer.id))
            {
                return m_targetingSettingsSO.DefaultTargetingSettings;
            }

            if (OwnerEntity.iPlayerId == 0)
            {
                return s_bOverrideTargetingSettingsP1 ? s_targetingSettingsP1 : m_targetingSettingsSO.DefaultTargetingSettings;
            }

            if (s_bOverrideTargetingSettingsP1)
            {
                return s_bOverrideTargetingSettingsP2 ? s_targetingSettingsP2 : s_targetingSettingsP1;
            }

            return m_targetingSettingsSO.DefaultTargetingSettings;
        }
    }
}
