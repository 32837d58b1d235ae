/*
 * Drives a player's ground marker and look-direction indicator. Awake subscribes to the static
 * IngameUIToggledEvent and sets up a fade-out; SetOwnerEntity must be called before OnUpdate,
 * since the look-direction update reads the owner, the input handler and the cursor. OnUpdate is
 * called from outside each frame and both updates the look direction and advances any running
 * fade. Toggling the wand starts a fade of scale and colour; the look direction's z-scale moves
 * toward a target at a capped rate, and its colour depends on lock state and joystick input.
 */
namespace ELLEDEX.Entities
{
    using UnityEngine;
    using Sirenix.OdinInspector;
    using UnityEngine.Rendering;
    using WelroRix.Singletons;
    using ELLEDEX.InputUtils;
    using System;
    using ELLEDEX.Entities.PossessionSystem;
    using ELLEDEX.Entities.SubComponents;
    using ELLEDEX.LoadingScreenSystem;

    public class PlayerGroundMarker : MonoBehaviour
    {
        /// <summary>
        /// Min(0) allows zero; a zero duration gives fT of infinity after any positive delta, which
        /// Lerp clamps to 1, so the fade ends in one update.
        /// </summary>
        [SerializeField, Min(0)] private float m_fFadeInDuration = 0.5f;
        [SerializeField, Min(0)] private float m_fFadeOutDuration = 0.5f;

        /// <summary>
        /// Fade-in shrinks from this scale to one; fade-out keeps scale at one.
        /// </summary>
        [SerializeField] private Vector3 m_v3FadeInStartScale = new Vector3(2, 2, 2);
        [SerializeField] private Color m_wandDrawnGroundMarkerColor = new Color(1, 1, 1, 1);
        [SerializeField] private Color m_wandStowedGroundMarkerColor = new Color(1, 1, 1, 0.33f);

        [SerializeField] private GameObject m_goVisualParent;

        // animation
        private bool m_bFadeAnimationActive = false;
        private float m_fFadeAnimationTime;

        private float m_fFadeAnimationDuration;

        private Vector3 m_v3FadeStartScale;
        private Vector3 m_v3FadeTargetScale;

        private Color m_groundMarkerFadeStartColor;
        private Color m_groundMarkerFadeTargetColor;

        [SerializeField] private SpriteRenderer m_groundMarkerRenderer;
        [SerializeField] private Sprite m_playerTwoGroundMarkerSprite;

        // look direction

        [SerializeField] private Transform m_tLookDirectionVisualAnchor;
        [SerializeField] private SpriteRenderer m_lookDirectionRenderer;

        [SerializeField] private Sprite m_playerTwoLookDirectionSprite;

        [SerializeField] private float m_fLookDirectionZScaleLerpSpeed = 200;

        [SerializeField] private bool m_bLookDirectionLockScaleZWithDistance = false;

        [SerializeField] private float m_fLookDirectionZScaleNoLock = 1.5f;
        [SerializeField] private float m_fLookDirectionZScaleLockNoTarget = 1.5f;
        [SerializeField] private float m_fLookDirectionZScaleOffsetToTargetDistance = 1.5f;

        [SerializeField] private Color m_lookDirectionDefaultColor = Color.white;
        [SerializeField] private Color m_lookDirectionNoLockColor = new Color(1, 1, 1, 0.66f);
        [SerializeField] private Color m_lookDirectionLockColor = new Color(1, 1, 1, 0.33f);

        private Entity m_ownerEntity;

        private EntityInputHandler m_inputHandler;

        private PlayerCursorController m_cursorController;

        private bool m_bLockOnTarget = false;

        private bool m_bWandActive = false;

        /// <summary>
        /// Static and shared by every marker; each instance subscribes in Awake and unsubscribes in
        /// OnDestroy, and invoking it with false deactivates every subscribed marker's GameObject.
        /// </summary>
        public static Action<bool> IngameUIToggledEvent;

        private void Awake()
        {
            IngameUIToggledEvent += OnIngameUIToggled;

            // Only sets up the fade; nothing animates until OnUpdate is called.
            FadeOut();
        }



        private void OnDestroy()
        {
            IngameUIToggledEvent -= OnIngameUIToggled;
        }

        internal void SetOwnerEntity(Entity _ownerEntity, EntityInputHandler _inputHandler, PlayerCursorController _playerCursor)
        {
            m_ownerEntity = _ownerEntity;
            m_inputHandler = _inputHandler;
            m_cursorController = _playerCursor;
        }

        internal void SetPlayerId(int _iPlayerId)
        {
            // Any id above 0 gets the player-two sprites; id 0 keeps the inspector sprites, and
            // the swap is never undone.
            if (_iPlayerId > 0)
            {
                m_lookDirectionRenderer.sprite = m_playerTwoLookDirectionSprite;
                m_groundMarkerRenderer.sprite = m_playerTwoGroundMarkerSprite;
            }
        }

        internal void SetVisualState(bool _bEnable)
        {
            m_goVisualParent.SetActive(_bEnable);
        }

        internal void OnUpdate(float _fDeltaTime)
        {
            UpdateLookDirectionVisuals(_fDeltaTime);

            if (m_bFadeAnimationActive)
            {
                UpdateFadeAnimation(_fDeltaTime);
            }
        }

        private void OnIngameUIToggled(bool _bState)
        {
            gameObject.SetActive(_bState);
        }

        internal void SetLockOnTarget(bool _bLockOnTarget)
        {
            m_bLockOnTarget = _bLockOnTarget;
        }

        internal void SetWandActive(bool _bWandActive)
        {
            // m_bWandActive starts false, so an initial call with false does nothing and the
            // fade-out from Awake covers that state.
            if (m_bWandActive == _bWandActive)
            {
                return;
            }

            m_bWandActive = _bWandActive;

            if (m_bWandActive)
            {
                FadeIn();
            }
            else
            {
                FadeOut();
            }
        }

        private void UpdateLookDirectionVisuals(float _fDeltaTime)
        {
            // Without lock-on or joystick look input, the indicator uses z-scale 1 and the default
            // colour.
            float fTargetZScale = 1;
            Color targetColor = m_lookDirectionDefaultColor;

            if (m_bLockOnTarget)
            {
                targetColor = m_lookDirectionLockColor;

                if (m_cursorController.TargetingData.CurrentTarget != null && m_bLookDirectionLockScaleZWithDistance)
                {
                    // Example: a target 4 units away with offset 1.5 gives a target z-scale of
                    // 5.5.
                    fTargetZScale = Vector3.Distance(m_ownerEntity.transform.position, m_ownerEntity.EntityCursor.CurrentSnapTargetEntity.transform.position) + m_fLookDirectionZScaleOffsetToTargetDistance;
                }
                else
                {
                    fTargetZScale = m_fLookDirectionZScaleLockNoTarget;
                }
            }
            else if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_ownerEntity.iPlayerId) && m_inputHandler.v2LookDirectionInput != Vector2.zero)
            {
                targetColor = m_lookDirectionNoLockColor;
                fTargetZScale = m_fLookDirectionZScaleNoLock;
            }

            Vector3 v3LocalScale = m_tLookDirectionVisualAnchor.localScale;
            // MoveTowards caps the change at delta times speed; with speed 200 and a delta of
            // 0.016 that is up to 3.2 units per update.
            Vector3 v3ScaleTarget = new Vector3(v3LocalScale.x, v3LocalScale.y, Mathf.MoveTowards(v3LocalScale.z, fTargetZScale, _fDeltaTime * m_fLookDirectionZScaleLerpSpeed));
            m_tLookDirectionVisualAnchor.localScale = v3ScaleTarget;

            // A stowed wand hides the indicator by zeroing alpha; the scale still updates.
            targetColor.a = m_bWandActive ? targetColor.a : 0;
            m_lookDirectionRenderer.color = targetColor;
        }

        private void FadeIn()
        {
            // Fade-in grows colour from stowed to drawn while shrinking scale from
            // m_v3FadeInStartScale to one.
            StartFadeAnimation(m_fFadeInDuration, m_v3FadeInStartScale, Vector3.one, m_wandStowedGroundMarkerColor, m_wandDrawnGroundMarkerColor);
        }

        private void FadeOut()
        {
            StartFadeAnimation(m_fFadeOutDuration, Vector3.one, Vector3.one, m_wandDrawnGroundMarkerColor, m_wandStowedGroundMarkerColor);
        }

        private void StartFadeAnimation(float _fDuration, Vector3 _v3StartScale, Vector3 _v3TargetScale, Color _groundMarkerStartColor, Color _groundMarkerTargetColor)
        {
            m_fFadeAnimationDuration = _fDuration;

            m_v3FadeStartScale = _v3StartScale;
            m_v3FadeTargetScale = _v3TargetScale;

            m_groundMarkerFadeStartColor = _groundMarkerStartColor;
            m_groundMarkerFadeTargetColor = _groundMarkerTargetColor;

            // Resetting time means a new fade replaces a running one, starting from its own start
            // values rather than the current look.
            m_fFadeAnimationTime = 0;

            m_bFadeAnimationActive = true;
        }

        private void UpdateFadeAnimation(float _fDeltaTime)
        {
            m_fFadeAnimationTime += _fDeltaTime;
            // Example: duration 0.5 with 0.2 elapsed gives fT 0.4; on the last update fT can pass
            // 1, and Lerp clamps it so the values land on their targets.
            float fT = m_fFadeAnimationTime / m_fFadeAnimationDuration;

            transform.localScale = Vector3.Lerp(m_v3FadeStartScale, m_v3FadeTargetScale, fT);
            m_groundMarkerRenderer.color = Color.Lerp(m_groundMarkerFadeStartColor, m_groundMarkerFadeTargetColor, fT);

            if (m_fFadeAnimationTime >= m_fFadeAnimationDuration)
            {
                m_bFadeAnimationActive = false;
            }
        }
    }
}
