/*
 * Drives the visual half of a pooled entity: it follows its owner Entity's transform, gives each
 * instance its own animator override controllers, collects renderers and controls a Highlight Plus
 * effect for lock-on outlines, glow and flashes. Initialize binds the owner and, on its first call
 * only, creates the controllers, collects the renderers and sets the highlight targets. After
 * that, OnUpdate places the visual each frame. It either turns the visual toward the entity's
 * rotation at a capped speed or plays a timed turn-in-place blend that fires an animator trigger.
 * The pool calls OnBeforeSpawn, OnBeforeRecycle and OnPoolCulled, and the static event reports
 * when a visual becomes active or inactive. All instances share one EntityVisualConstants
 * reference, cached the first time any instance runs Awake.
 */
using HighlightPlus;
using LB_ObjectPooling;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.AnimationRigging;
using WelroRix.Unity.Colliders;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using EntityConstants = ELLEDEX.GameConstants.EntityVisualConstants;

namespace ELLEDEX.Entities.Visuals
{
    /// <summary>
    /// Pooled component. m_bInitialized carries over between reuses, so the one-time setup in
    /// Initialize runs once per instance, while OnBeforeRecycle undoes only the per-owner state.
    /// </summary>
    public class EntityVisuals : MonoBehaviour, IObjectPoolable
    {
        [SerializeField] protected Animator m_animator;
        /// <summary>
        /// A second animator that gets its own override controller. Initialize passes it to
        /// EntityAnimation alongside the main animator.
        /// </summary>
        [SerializeField] protected Animator m_copyParamsAnimator;
        [SerializeField] protected HighlightEffect m_highlightEffect;
        [Tooltip("Sets the 'Accurate' option of Highlight See Through Effect, affecting performance.")]
        [SerializeField] private bool m_bAccurateSeeThroughOcclusionTest = default;
        [SerializeField] private Interactables.Interactable m_interactable;
        /// <summary>
        /// When this is null or empty at first Initialize, CacheRenderers fills it and logs a
        /// warning. OnDestroy destroys each Renderer and sets the array to null.
        /// </summary>
        [SerializeField] private EntityVisualRuntimeRendererData[] m_arRendererDatas = default;
        [SerializeField] [FormerlySerializedAs("m_tAbilityVfxAnchor")] private Transform m_tUseAbilityVfxAnchor = default;
        [SerializeField] private Transform[] m_arNestingSockets = default;
        [SerializeField] private Transform m_tConsumableAnchor = default;
        [SerializeField] protected RigLookAtTarget m_rigLookAtTarget;
        [SerializeField] private Transform m_tLookAtCenterAnchor = default;
        /// <summary>
        /// SerializeReference, so this can be null. The editor helpers below decide whether it is
        /// shown and whether it is valid.
        /// </summary>
        [SerializeReference] [Tooltip("Ground Detection will use this data to find ground.")] private GenericColliderData m_groundDetectionColliderDataOverride;
        [SerializeField] private GenericColliderData m_colliderData = new GenericColliderData();
        [SerializeField] [Tooltip("If true, visual rotation can be controlled by setting a bool instead of being caused by the characters strafing.")] private bool m_bOverrideStrafingRotationalControl = default;
        [SerializeField] [Tooltip("If true, rotational changes of the entity will be instantly copied by the visual.")] private bool m_bCopyEntityRotation = default;
        /// <summary>
        /// Caps the RotateTowards step in GetVisualRotation. At 1200 degrees per second and a delta
        /// of 0.02 s, the visual turns at most 24 degrees per frame.
        /// </summary>
        [SerializeField] [Tooltip("In degrees per second.")] private float m_fAngularSpeed = 1200f;

        /// <summary>
        /// When false, UpdateHighlightSeeThroughIntensity forces see-through intensity to 0, so a
        /// hidden visual shows no see-through silhouette.
        /// </summary>
        private bool m_bRenderersEnabled = true;

        public Entity OwnerEntity { get; protected set; }
        /// <summary>
        /// Created per visual in CreateAnimatorOverrideController and assigned to m_animator.
        /// DestroyAnimatorOverrideControllers destroys it explicitly because it is a runtime
        /// object, not a component of this GameObject.
        /// </summary>
        internal AnimatorOverrideController AnimatorOverrideControllerInstance { get; private set; }
        internal AnimatorOverrideController CopyParamsAnimatorOverrideControllerInstance { get; private set; }

        /// <summary> Will use entity transform if no anchor is set. </summary>
        public Transform tUseAbilityVfxAnchor => m_tUseAbilityVfxAnchor ? m_tUseAbilityVfxAnchor : transform;

        public Animator Animator => m_animator;
        public GenericColliderData ColliderData => m_colliderData;
        /* If component is null or its collider shape is Entity-Shaped, it means it is not used. */
        public GenericColliderData GroundDetectionColliderDataOverride => m_groundDetectionColliderDataOverride;
        public Transform[] arNestingSockets => m_arNestingSockets;
        public EntityVisualRuntimeRendererData[] arRendererDatas => m_arRendererDatas;

        #region Turn in Place Rotation Data
        /// <summary>
        /// Length of the turn-in-place blend in seconds. The blend factor in
        /// UpdateTurnInPlaceRotationLerp is elapsed time divided by this value.
        /// </summary>
        [SerializeField] private float m_fTurnInPlaceRotationLerpDuration = 0.25f;
        /// <summary>
        /// Minimum angle in degrees between entity and visual before a turn-in-place starts.
        /// Smaller differences leave the visual's rotation untouched.
        /// </summary>
        [SerializeField] private float m_fTurnInPlaceAngleThreshold = 45f;
        #endregion

        #region Editor Support
        /// <summary>
        /// Editor helper: the ground-detection override only matters when the main collider is
        /// EntityShaped.
        /// </summary>
        private bool bShowGroundDetectionColliderDataOverride => m_colliderData.eColliderType == GenericColliderData.ColliderType.EntityShaped;
        /// <summary>
        /// Editor helper: an override that is itself EntityShaped counts as invalid. A null
        /// override yields false through the null-conditional comparison.
        /// </summary>
        private bool bGroundDetectionColliderDataInvalid => m_groundDetectionColliderDataOverride?.eColliderType == GenericColliderData.ColliderType.EntityShaped;
        #endregion

        #region Cached Values
        protected bool m_bInitialized;
        protected Material m_overrideMaterial;
        protected EntityFXComponent m_entityFX;
        #endregion

        /// <summary>
        /// Static, so all instances share it. The first OnAwake fills it, and SetHighlightedState
        /// and the flash methods read it.
        /// </summary>
        static EntityConstants s_visualConstants;

        private GameObject m_goConsumableVisual;

        /// <summary>
        /// Holds the profile's see-through intensity so it can be restored when renderers are
        /// re-enabled after being forced to 0.
        /// </summary>
        private float m_fSeeThroughIntensityCache = 0f;

        private bool m_bDisableLookAt;
        private bool m_bDisableLookAtByAbility;

        #region Scene Events
        public delegate void EntityVisualActiveChangedEvent(EntityVisuals _visuals, bool _bActive);
        /// <summary>
        /// Raised with true in OnBeforeSpawn and false in OnBeforeRecycle. ClearStatics drops every
        /// subscriber.
        /// </summary>
        public static EntityVisualActiveChangedEvent OnEntityVisualsActiveChanged;

        internal static void ClearStatics()
        {
            OnEntityVisualsActiveChanged = null;
        }
        #endregion

        #region Interactable
        /// <summary>
        /// Returns null when no Interactable is assigned. Otherwise it returns the drop tables from
        /// the interactable's activation state.
        /// </summary>
        public List<DropTable> liTryGetInteractableDropGameEventDropTable()
        {
            if (m_interactable == null)
                return null;
            return m_interactable.InteractableStateMachine.ActivationState.liTryGetDropLootEventDropTable();
        }
        #endregion

        #region Unity Events
        private void Awake()
        {
            OnAwake();
        }

        /// <summary>
        /// Points the look-at rig at the center anchor. The shared constants are fetched from the
        /// GameConstants singleton only while the static cache is still empty.
        /// </summary>
        protected virtual void OnAwake()
        {
            if (m_rigLookAtTarget != null)
            {
                m_rigLookAtTarget.SetSourceTransform(m_tLookAtCenterAnchor);
            }

            if (s_visualConstants == null)
            {
                s_visualConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityVisualConstants;
            }
        }

        /// <summary>
        /// Set at the end of OnDestroy. OnDestroy can be reached from OnPoolCulled as well as from
        /// Unity, and this flag makes a second call return at once.
        /// </summary>
        bool m_bDestroyed;
        // This is an expensive process. 
        // In specific segmented scenarios OnDestroy is called seemingly randomly, so a third party script needs to take care of that until the source of the problem is found.
        protected virtual void OnDestroy()
        {
            if (m_bDestroyed)
                return;

            OwnerEntity = null;
            m_entityFX = null;

            // The avatar is cleared before the animator reference is dropped, when an animator is
            // set.
            if (m_animator != null)
                m_animator.avatar = null;
            m_animator = null;
            m_copyParamsAnimator = null;

            if (m_highlightEffect != null)
                m_highlightEffect.InvokeOnDestroy();
            m_highlightEffect = null;

            // Walks the array from the end, destroying each Renderer component, disposing its data
            // and clearing the slot before the array itself is dropped.
            for (int i = m_arRendererDatas.Length - 1; i >= 0; i--)
            {
                Destroy(m_arRendererDatas[i].Renderer);
                m_arRendererDatas[i].Dispose();
                m_arRendererDatas[i] = null;
            }

            m_arRendererDatas = null;
            // Runs after the renderer cleanup. The two controller instances are destroyed only if
            // they were created.
            DestroyAnimatorOverrideControllers();
            m_bDestroyed = true;
        }

        private void DestroyAnimatorOverrideControllers()
        {
            if (AnimatorOverrideControllerInstance != null)
            {
                Destroy(AnimatorOverrideControllerInstance);
            }
            if (CopyParamsAnimatorOverrideControllerInstance != null)
            {
                Destroy(CopyParamsAnimatorOverrideControllerInstance);
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Called each time an entity takes this visual. The owner, m_entityFX, the EntityAnimation
        /// binding and the highlight state are refreshed every time. Inside the guard, the order
        /// matters: controllers must exist before InitializeAnimatorData receives them, and
        /// renderers must be cached before SetHighlightEffectTargets, which returns early on an
        /// empty array.
        /// </summary>
        internal virtual void Initialize(Entity _entity, EntityVisualData _visualDataSO, bool _bRevertedTransform)
        {
            OwnerEntity = _entity;
            m_entityFX = _entity.SubComponent<EntityFXComponent>();

            if (!m_bInitialized)
            {
                CreateAnimatorOverrideController(_visualDataSO);
                TryCacheRenderers();
                SetHighlightEffectTargets();
            }

            // When there is no animator or controller, the instance properties are still null and
            // are passed along as null.
            OwnerEntity.SubComponent<EntityAnimation>()?.InitializeAnimatorData(AnimatorOverrideControllerInstance, m_animator, CopyParamsAnimatorOverrideControllerInstance, m_copyParamsAnimator);

            UpdateHighlightedState();

            m_bInitialized = true;
        }

        /// <summary>
        /// Forwards the seed to the interactable, if present, and writes a debug line first.
        /// </summary>
        internal void OnEntitySeedDataSet(RandomSeedData _seedData)
        {
            if (m_interactable != null)
            {
                DebugWriter.AddDebugLine($"SEED-ENTITY-VISUALS: OnEntitySeedDataSet- Settings the interactable seed of {m_interactable.gameObject.name} next to {_seedData.iSeed}/{_seedData.strSeedVisual}");
                m_interactable.SetSeedData(_seedData);
            }
        }

        protected void CreateAnimatorOverrideController(EntityVisualData _visualDataSO)
        {
            if (m_animator == null)
                return;

            // The visual data's OverrideController takes precedence over the animator's own
            // controller. For example, with no override and a controller named "Humanoid", the
            // instance is named "anim_ctrl_Humanoid".
            var _baseAnimatorController = _visualDataSO.OverrideController != null ? _visualDataSO.OverrideController : m_animator.runtimeAnimatorController;
            if (_baseAnimatorController != null)
            {
                AnimatorOverrideControllerInstance = new AnimatorOverrideController(_baseAnimatorController);
                AnimatorOverrideControllerInstance.name = "anim_ctrl_" + _baseAnimatorController.name;
                m_animator.runtimeAnimatorController = AnimatorOverrideControllerInstance;
                // Rebind is called after the swap so the animator re-evaluates its bindings
                // against the new controller.
                m_animator.Rebind();
            }

            // The copy-params animator is wrapped only if it already has a controller, and its
            // instance name gets the "_copyparams" suffix.
            if (m_copyParamsAnimator != null && m_copyParamsAnimator.runtimeAnimatorController != null)
            {
                CopyParamsAnimatorOverrideControllerInstance = new AnimatorOverrideController(m_copyParamsAnimator.runtimeAnimatorController);
                CopyParamsAnimatorOverrideControllerInstance.name = m_copyParamsAnimator.runtimeAnimatorController.name + "_copyparams";
                m_copyParamsAnimator.runtimeAnimatorController = CopyParamsAnimatorOverrideControllerInstance;
                m_copyParamsAnimator.Rebind();
            }
        }
        #endregion

        #region Renderers
        protected void TryCacheRenderers(bool _bForce = false)
        {
            // _bForce recollects even when renderers are already set, and does so without the
            // warning. Without it, recollection happens only when the array is null or empty.
            if (_bForce || m_arRendererDatas == null || m_arRendererDatas.Length == 0)
            {
                if (!_bForce)
                    Debug.LogWarning($"EntityVisual {name} does not have its Renderers set! Caching Renderers now.\nIt is recommended to have Renderers set in Visual Prefab!", this);

                CacheRenderers();
            }
        }

        private void CacheRenderers()
        {
            List<Renderer> liRenderer = new();
            // Passing true also collects renderers on inactive children.
            GetComponentsInChildren(true, liRenderer);

            // Iterates backwards so RemoveAt does not skip the element after a removed one. Sprite
            // renderers, particle renderers and any renderer carrying HighlightIgnoreRenderer are
            // dropped.
            for (int i = liRenderer.Count - 1; i >= 0; i--)
            {
                var type = liRenderer[i].GetType();
                var isInvalidRenderer = typeof(SpriteRenderer).IsAssignableFrom(type)
                  || typeof(ParticleSystemRenderer).IsAssignableFrom(type)
                  || liRenderer[i].TryGetComponent(out HighlightIgnoreRenderer _);

                if (isInvalidRenderer)
                {
                    liRenderer.RemoveAt(i);
                }
            }

            // Each remaining renderer is wrapped in its own runtime data object, in list order.
            var arRenderers = new EntityVisualRuntimeRendererData[liRenderer.Count];
            for (int i = 0; i < liRenderer.Count; i++)
            {
                arRenderers[i] = new EntityVisualRuntimeRendererData(liRenderer[i]);
            }

            m_arRendererDatas = arRenderers;
        }
        #endregion

        #region HighlightEffect
        protected void SetHighlightEffectTargets()
        {
            if (m_highlightEffect == null || m_arRendererDatas == null || m_arRendererDatas.Length == 0)
                return;

            // Captures the effect's current see-through intensity before targets are set, for
            // later restoring in UpdateHighlightSeeThroughIntensity.
            m_fSeeThroughIntensityCache = m_highlightEffect.seeThroughIntensity;

            // Only renderers whose data has bHighlightEffect set become highlight targets, with
            // this transform as the root.
            m_highlightEffect.SetTargets(transform, m_arRendererDatas.Where(data => data.bHighlightEffect).Select(data => data.Renderer).ToArray());
        }
        #endregion

        #region Overridables
        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        internal virtual void OnEntityTransform()
        {

        }
        #endregion

        #region Update Methods
        /// <summary>
        /// Returns when no owner is bound, as after OnBeforeRecycle. Otherwise it chooses between
        /// free rotation following and the turn-in-place blend.
        /// </summary>
        internal void OnUpdate(float _fDeltaTime)
        {
            if (OwnerEntity == null)
                return;

            // NOTE: Due to async ordering, during the linger animation (state where entity might be moved heavily by ragdolling physics), the visual might be oriented in a different way than expected.
            // This is fine when the entity is in physics ragdoll (doesnt own any procedural or kinematic behaviour), but needs love when its in linger anim.
            // This has been in effect situationally since before the “in-linger-anim-smoothing” change, so not critical.
            if (!bHandleInPlaceRotation())
            {
                Quaternion qVisualRotation = GetVisualRotation(_fDeltaTime);
                SetPositionAndRotation(OwnerEntity.transform.position, qVisualRotation);
            }
            else
            {
                HandleInPlaceRotation(_fDeltaTime);
            }
        }

        /// <summary>
        /// In override mode, the visual snaps to the entity's rotation when m_bCopyEntityRotation
        /// is set and otherwise turns toward it at m_fAngularSpeed. Without override, a strafing
        /// player snaps and everything else turns at the capped speed.
        /// </summary>
        private Quaternion GetVisualRotation(float _fDeltaTime)
        {
            Quaternion qVisualRotation;
            // Manual control always is extreme lerped. This is used only by enemies at the moment.
            if (m_bOverrideStrafingRotationalControl)
            {
                qVisualRotation = m_bCopyEntityRotation
                    ? OwnerEntity.transform.rotation
                    : Quaternion.RotateTowards(transform.rotation, OwnerEntity.transform.rotation, m_fAngularSpeed * _fDeltaTime);
            }
            else
            {
                qVisualRotation = OwnerEntity.PlayerEntityController != null &&
                                  OwnerEntity.PlayerEntityController.CursorController.bStrafing
                    ? OwnerEntity.transform.rotation
                    : Quaternion.RotateTowards(transform.rotation, OwnerEntity.transform.rotation, m_fAngularSpeed * _fDeltaTime);
            }
            return qVisualRotation;
        }

        private void HandleInPlaceRotation(float _fDeltaTime)
        {
            // Read the difference between current visual and entity.
            // Always set position to entity position (meaning visual will still parent motions of the entity, but not of the collider).
            // If this is a meaningful difference (configured in entity), and we are not already rotating, trigger the animator.
            var fAngleDelta = fGetInPlaceAngleDelta();
            // A new blend starts only when none is running. For example, a 60 degree difference
            // against the 45 degree threshold starts one, while 30 degrees does not.
            if (!m_bTurnInPlaceLerpingRotation && fAngleDelta >= m_fTurnInPlaceAngleThreshold)
            {
                StartTurnInPlaceRotationLerp();
            }

            if (m_bTurnInPlaceLerpingRotation)
            {
                UpdateTurnInPlaceRotationLerp(_fDeltaTime);
            }
            else
            {
                // With no blend running, only the position follows the entity, so small rotation
                // differences build up until they reach the threshold.
                transform.position = OwnerEntity.transform.position;
            }
        }

        /// <summary>
        /// Unsigned angle between the two rotations, from 0 to 180 degrees.
        /// </summary>
        private float fGetInPlaceAngleDelta() => Quaternion.Angle(OwnerEntity.transform.rotation, transform.rotation);

        // The delta between Entity & Visual rotation is above the threshold.
        private void StartTurnInPlaceRotationLerp()
        {
            // Resets the elapsed time and stores the start rotation before firing the animator
            // trigger, so the blend always begins from the visual's current facing.
            m_bTurnInPlaceLerpingRotation = true;
            m_fTurnInPlaceLerpTime = 0f;
            m_qTurnInPlaceLerpStartRotation = transform.rotation;

            m_animator.SetTrigger(EntityAnimatorParameters.s_iStartStandingRotationLerpAnimParam);
        }

        // See: Animation State 'StandingRotationLerpState'
        private void UpdateTurnInPlaceRotationLerp(float _fDeltaTime)
        {
            // Now that the animation is actually connected to the combat movement system, it needs its data and value constant and independent of gained speed during combat movement.
            m_animator.SetFloat(EntityAnimatorParameters.s_iStandingRotationLerpAngleAnimParam, Vector3.SignedAngle(transform.forward, OwnerEntity.transform.forward, Vector3.up));

            // During the animation, the angle between visual and entity will change. 
            // Here we lerp the rotation here within the animation duration, to give the angle with which the animation can interpolate and end up with identical entity and visual rotation.
            m_fTurnInPlaceLerpTime += _fDeltaTime;
            // The blend factor is elapsed time divided by duration, and Quaternion.Lerp clamps it
            // to 0..1. At 0.1 s of 0.25 s the visual sits 40% of the way from the stored start
            // rotation toward the entity's current rotation, which can still be moving.
            SetPositionAndRotation(OwnerEntity.transform.position, Quaternion.Lerp(m_qTurnInPlaceLerpStartRotation, OwnerEntity.transform.rotation, m_fTurnInPlaceLerpTime / m_fTurnInPlaceRotationLerpDuration));
            // Once the elapsed time reaches the duration the factor is 1, the visual matches the
            // entity exactly, and the blend ends.
            if (m_fTurnInPlaceLerpTime >= m_fTurnInPlaceRotationLerpDuration)
            {
                m_bTurnInPlaceLerpingRotation = false;
            }
        }

        private bool m_bTurnInPlaceLerpingRotation = false;
        private float m_fTurnInPlaceLerpTime = 0f;
        private Quaternion m_qTurnInPlaceLerpStartRotation = Quaternion.identity;

        /// <summary>
        /// Turn-in-place applies only to a grounded, non-incapacitated player whose cached velocity
        /// has a squared magnitude of 0.001 or less, which is a speed of about 0.03. With no look
        /// input, it applies only while an ability with a Stationary movement modifier is in use. A
        /// missing CharacterController gives null and therefore false.
        /// </summary>
        private bool bHandleInPlaceRotation()
        {
            // In-place is only active for players.
            if (OwnerEntity.bIsPlayerEntity == false)
                return false;
            // These lerps are mostly for simple standing, any advanced movement & rotation animation should always overrule this. 
            // Its realistically only an issue when using a combination of in-place rotation and CPI attacks, since both manipluate the visual/entity rotation.
            if (OwnerEntity.bIsAirborne || OwnerEntity.bIncapacitated)
                return false;
            if (OwnerEntity.SubComponent<EntityCollisionHandler>().v3FixedVelocityCache.sqrMagnitude > 0.001f)
                return false;
            if (OwnerEntity.SubComponent<EntityInputHandler>().v2LookDirectionInput == Vector2.zero)
            {
                if (OwnerEntity.SubComponent<EntityAbilityHandler>().bUsingAbility == false)
                    return false;
                // RootMotion abilities are mostly rotation animations.
                if (OwnerEntity.CharacterController?.eActiveMovementModifier != EntityCharacterController.MovementModifier.Stationary)
                    return false;
            }

            return true;
        }

        internal void SetPositionAndRotation(Vector3 _v3Position, Quaternion _qRotation)
        {
            transform.SetPositionAndRotation(_v3Position, _qRotation);
        }
        #endregion

        #region LookAt
        /// <summary>
        /// Both look-at setters do nothing when no rig is assigned.
        /// </summary>
        public void SetLookAtMovingState(bool _bMoving)
        {
            if (m_rigLookAtTarget == null)
                return;

            m_rigLookAtTarget.m_bMoving = _bMoving;
        }
        public void SetLookAtTarget(Transform _tLookAt)
        {
            if (m_rigLookAtTarget == null)
                return;

            m_rigLookAtTarget.SetLookAtTarget(_tLookAt);
        }
        #endregion

        #region Highlighting
        /// <summary>
        /// Shows or hides renderers by setting their rendering layer mask to 1 or 0 and records the
        /// state for see-through intensity. Any exception is logged together with a dump of the
        /// renderer data.
        /// </summary>
        public void EnableRenderers(bool _bEnable)
        {
	        // Local function used only by the catch block to describe the renderer array.
	        string DebugRendererData()
	        {
		        if (m_arRendererDatas == null)
		        {
			        return $"m_arRendererData is null";
		        }

		        StringBuilder stringBuilder = new StringBuilder();
		        stringBuilder.AppendLine($"ArRendererDatas Length is {m_arRendererDatas.Length}");
		        for (int i = 0; i < m_arRendererDatas.Length; i++)
		        {
			        stringBuilder.AppendLine($"Renderer of index {i} is {m_arRendererDatas[i].Renderer}");
			        if (m_arRendererDatas[i].Renderer != null)
			        {
				        stringBuilder.AppendLine($"Materials of renderer of index {i} are: {m_arRendererDatas[i].Renderer.sharedMaterials}");	
			        }
		        }

		        return stringBuilder.ToString();
	        }
	        
	        try
            {
	            m_bRenderersEnabled = _bEnable;
            	for (int i = 0; i < m_arRendererDatas.Length; i++)
            {
	            EntityVisualRuntimeRendererData _data = m_arRendererDatas[i];
	            // This can call a 'Component has been destroyed exception'. Looks like its very rare in some segmented scenario, and is probably caused by a previous issue or bug related to entity visuals (check the logs after exception is called).
	            if (_data == null || _data.Renderer == null)
		            continue;

	            // Mask 0 takes the renderer out of every rendering layer.
	            // ResetRendererRenderingLayerMask sets it back to 1 on recycle.
	            _data.Renderer.renderingLayerMask = (uint) (_bEnable ? 1 : 0);
                UpdateHighlightSeeThroughIntensity();
            }
            }
            catch (System.Exception _e)
            {
	            Debug.LogError($"An exception {_e} occured trying to enable renderer of entity {m_entityFX?.Entity}. Logging renderer data: {DebugRendererData()}");
			}

            // Runs after the try block, even if an exception was caught. Only player entities also
            // toggle the highlight component itself.
            if (m_entityFX.Entity.bIsPlayerEntity)
            	m_highlightEffect.enabled = _bEnable;
        }

        private void UpdateHighlightSeeThroughIntensity()
        {
            if (m_highlightEffect != null)
            {
                // Uses the cached profile intensity while renderers are enabled and 0 while they
                // are hidden, then pushes the change into the effect's materials.
                m_highlightEffect.seeThroughIntensity = m_bRenderersEnabled ? m_fSeeThroughIntensityCache : 0f;
                m_highlightEffect.UpdateMaterialProperties();
            }
        }

	    /// <summary>
	    /// The highlight profile is reloaded only when the hard-lock state actually changes. The
	    /// highlighted flag and colors are refreshed on every call.
	    /// </summary>
	    internal void OnPlayerTargetingStateChanged(bool _bHardLockedBefore, bool _bHardLockedNow)
	    {
	        if (_bHardLockedBefore != _bHardLockedNow)
	        {
				SetHighlightEffectProfile(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityVisualConstants.GetEntityHighlightProfile(OwnerEntity.DataSheetInstance.eAffiliation, _bHardLockedNow));
	        }
	        UpdateHighlightedState();
	    }

	    private void UpdateHighlightedState()
	    {
	        // The visual is highlighted while any player visibly locks onto its owner.
	        var bHighlighted = OwnerEntity.bVisiblyLockedByAnyPlayer;
	        SetHighlightedState(bHighlighted);
	    }

	    /// <summary>
	    /// Unhighlighting returns before the color step. When highlighted, both the outline and
	    /// glow colors come from the targeting states of both players.
	    /// </summary>
	    private void SetHighlightedState(bool _bHighlighted)
	    {
	        if (m_highlightEffect == null)
	            return;
	        
	        m_highlightEffect.highlighted = _bHighlighted;
			if (_bHighlighted == false)
				return;

	        Color targetColor = s_visualConstants.GetPlayerTargetingOutlineColor(OwnerEntity.eTargetingStateP1, OwnerEntity.eTargetingStateP2);
	        m_highlightEffect.outlineColor = targetColor;
	        m_highlightEffect.SetGlowColor(targetColor);
	    }

	    

	    /// <summary>
	    /// Each flash method returns on an inactive object and sets hitFxMode before HitFX, so the
	    /// mode always matches the flash being started.
	    /// </summary>
	    public void StartPlayerHardLockFlash(Color _playerColor)
	    {
			if (gameObject.activeInHierarchy == false)
				return;
			
	        if (m_highlightEffect)
	        {
		        m_highlightEffect.hitFxMode = HitFxMode.InnerGlow;
		        m_highlightEffect.HitFX(_playerColor, s_visualConstants.fPlayerTargetLockFlashDuration, 1f);
	        }
	    }

	    public void StartDamageFlash()
	    {
			if (gameObject.activeInHierarchy == false)
		        return;

			if (m_highlightEffect)
			{
			    m_highlightEffect.hitFxMode = HitFxMode.FadeOut;
			    m_highlightEffect.HitFX(s_visualConstants.VisualFlashDamageColor, s_visualConstants.fDamageFlashDuration, 1);
			}
	    }

	    public void StartHostileLineOfSightVisibleFlash()
	    {
			if (gameObject.activeInHierarchy == false)
				return;
			
			if (m_highlightEffect)
	        {
		        m_highlightEffect.hitFxMode = HitFxMode.InnerGlow;
                m_highlightEffect.HitFX(s_visualConstants.VisualFlashOnVisibleColor, s_visualConstants.fOnHostileVisibleFlashDuration, 1f);
	        }
	    }
	    
	    public void StartHostileAttackFlash()
	    {
			if (gameObject.activeInHierarchy == false)
				return;
			
			if (m_highlightEffect)
	        {
		        m_highlightEffect.hitFxMode = HitFxMode.FadeOut;
		        m_highlightEffect.HitFX(s_visualConstants.VisualFlashHostileAttackColor, s_visualConstants.fHostileAttackFlashDuration, 1);
	        }
	    }
	    #endregion

	    #region Events
		/// <summary>
		/// Reloads the highlight profile for the new affiliation, keeping the owner's current
		/// hard-lock state.
		/// </summary>
		internal void OnEntityAffiliationChanged(EntityDataEnums.Affiliation _eAffiliation)
	    {
	        SetHighlightEffectProfile(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityVisualConstants.GetEntityHighlightProfile(_eAffiliation, OwnerEntity.bHardLockedByAnyPlayer));
	    }
	    /// <summary>
	    /// A null profile disables the effect, but ProfileLoad is still called with it. After
	    /// loading, the accurate-occlusion flag and the cached intensity are taken again, then the
	    /// hidden-renderer zeroing and highlighted state are reapplied on top of the loaded
	    /// profile.
	    /// </summary>
	    private void SetHighlightEffectProfile(HighlightProfile _profile)
	    {
	        if (m_highlightEffect == null)
	            return;
	        
	        m_highlightEffect.enabled = _profile != null;
	        m_highlightEffect.ProfileLoad(_profile);
	        
	        m_highlightEffect.seeThroughOccluderMaskAccurate = m_bAccurateSeeThroughOcclusionTest;
	        
	        m_fSeeThroughIntensityCache = m_highlightEffect.seeThroughIntensity;
	        UpdateHighlightSeeThroughIntensity();

	        UpdateHighlightedState();
	    }
	    #endregion

		#region Editor Callbacks
		public void EnableHighlightSeeThrough(bool _bEnable)
		{
			// Switches between always showing through occluders and never doing so.
			m_highlightEffect.seeThrough = _bEnable
				? SeeThroughMode.AlwaysWhenOccluded
				: SeeThroughMode.Never;
		}
		
        /// <summary>
        /// Sets the rig's disable flag and does nothing without a rig.
        /// </summary>
        internal void DisableLookAt(bool _bDisable)
		{
			if (m_rigLookAtTarget == null)
				return;

			m_rigLookAtTarget.m_bDisable = _bDisable;
		}
		#endregion

		#region Material Switching
		internal void SetOverrideMaterial(Material _overrideMaterial)
		{
			// Stored so ClearOverrideMaterial can tell whether there is anything to undo. The
			// material is then handed to every renderer data entry.
			m_overrideMaterial = _overrideMaterial;

			for (int i = 0; i < m_arRendererDatas.Length; i++)
			{
				m_arRendererDatas[i].SetOverrideMaterial(_overrideMaterial);
			}
		}

		internal void ClearOverrideMaterial()
		{
			// Returns at once when no override is stored, so repeated clears do not touch the
			// renderers.
			if (m_overrideMaterial == null)
				return;

			m_overrideMaterial = null;

			for (int i = 0; i < m_arRendererDatas.Length; i++)
			{
				m_arRendererDatas[i].ClearOverrideMaterial();
			}
		}
		#endregion
		
		#region Pooling
	    /// <summary>
	    /// Prepares the interactable for its new life before the active event is raised.
	    /// </summary>
	    public virtual void OnBeforeSpawn()
	    {
		    if (m_interactable != null)
		    {
			    m_interactable.InitializeOnSpawn();
		    }

		    OnEntityVisualsActiveChanged?.Invoke(this, true);
	    }
	    
	    /// <summary>
	    /// Puts every renderer back on layer mask 1 so a visual hidden before recycling renders
	    /// when reused. Any failure is logged and rethrown.
	    /// </summary>
	    private void ResetRendererRenderingLayerMask()
	    {
		    try
		    {
			    if (m_arRendererDatas != null && m_arRendererDatas.Length > 0)
			    {
				    for (int i = 0; i < m_arRendererDatas.Length; i++)
				    {
					    m_arRendererDatas[i].Renderer.renderingLayerMask = 1;
				    }
			    }
			}
		    catch (System.Exception _exception)
		    {
				Debug.LogError($"CAUGHT AN EXCEPTION {_exception} WHILE RECYCLING RENDERER OF VISUAL {name}. EXPECT MASSIVE ENTITY RECYCLING ISSUES.");
				throw;
		    }
	    }

		public void OnPoolCulled()
	    {
			// Runs the destroy cleanup only for visuals that are inactive and not already cleaned.
			if (gameObject.activeInHierarchy == false && m_bDestroyed == false)
				OnDestroy();
	    }
			
	    /// <summary>
	    /// The owner and FX references are cleared first, so OnUpdate and PlayFootstepSFX return
	    /// early from then on. Look-at, highlight, material, layer masks, rig and interactable are
	    /// then reset, and the animator gets normal speed and default values.
	    /// </summary>
	    public virtual void OnBeforeRecycle()
	    {
		    OwnerEntity = null;
		    m_entityFX = null;
				
		    SetLookAtMovingState(false);
		    SetLookAtTarget(null);

		    SetHighlightedState(false);
		    ClearOverrideMaterial();
		    ResetRendererRenderingLayerMask();

		    if (m_rigLookAtTarget != null)
		    {
			    m_rigLookAtTarget.OnBeforeRecycle();
		    }

		    if (m_interactable != null)
		    {
			    m_interactable.ResetInteractable();
		    }

		    if (m_animator != null)
		    {
			    m_animator.speed = 1f;
			    m_animator.WriteDefaultValues();
		    }

		    OnEntityVisualsActiveChanged?.Invoke(this, false);
	    }
	    #endregion
	    
	    #region Overrides
	    /// <summary>
	    /// Empty hook for subclasses.
	    /// </summary>
	    internal virtual void SetWandActiveState(bool _bActive)
	    {
		    // Do nothing.
	    }
	    #endregion
	    
	    #region Animator Parameters
		public void PlayFootstepSFX()
	    {
		    // Returns when no FX component is bound, as on a recycled visual.
		    if (m_entityFX == null)
			    return;
				
		    m_entityFX.PlayGroundTypeFootstepSFX();
	    }
	    
	    /// <summary>
	    /// Requires an anchor, an ability in use, a Consumable behind that ability and an in-hand
	    /// prefab. Any previous instance is despawned before the new one is created as a child of
	    /// the anchor.
	    /// </summary>
	    public void SpawnConsumableVisual()
	    {
		    if (m_tConsumableAnchor == null)
		    {
			    Debug.LogError("Trying to spawn Consumable Visual with no Consumable Anchor set in EntityVisuals!", this);
			    return;
		    }

		    AbilityUsageData abilityDataInUse = OwnerEntity.SubComponent<EntityAbilityHandler>().AbilityDataInUse;
		    if (abilityDataInUse == null)
			    return;
		    
		    Consumables.Consumable consumable = abilityDataInUse.IAbilityGetter as Consumables.Consumable;

		    if (consumable == null)
		    {
			    Debug.LogError($"Trying to spawn Consumable Visual while not using a Consumable Ability ({OwnerEntity.SubComponent<EntityAbilityHandler>().AbilityDataInUse.IAbilityGetter})!", this);
			    return;
		    }

		    if (consumable.goVisualInHand == null)
		    {
			    Debug.LogError($"Trying to spawn Consumable Visual with no Visual set in Consumable ({OwnerEntity.SubComponent<EntityAbilityHandler>().AbilityDataInUse.IAbilityGetter})!", this);
			    return;
		    }
		    
		    if (m_goConsumableVisual != null)
			    DespawnConsumableVisual();

		    m_goConsumableVisual = Instantiate(consumable.goVisualInHand, m_tConsumableAnchor);
	    }

	    public void DespawnConsumableVisual()
	    {
		    // Does nothing without an anchor or a spawned instance.
		    if (m_tConsumableAnchor == null || m_goConsumableVisual == null)
			    return;

		    Destroy(m_goConsumableVisual);
	    }

	    public void SetLeftLegDominant(int _iValue)
	    {
		    // Only the value 1 sets the parameter to true. Any other integer sets it to false.
		    m_animator.SetBool(EntityAnimatorParameters.s_iLeftLegDominantAnimParam, _iValue == 1);
	    }
	    #endregion
    }

    /// <summary>
    /// Marker component: CacheRenderers leaves out any renderer carrying it. RequireComponent
    /// ensures it sits next to a Renderer.
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class HighlightIgnoreRenderer : MonoBehaviour
    {
	   
    }
}
