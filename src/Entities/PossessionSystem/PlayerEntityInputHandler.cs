/*
 * Routes one Rewired player's input actions to three places: the attached entity's
 * EntityInputHandler, the spell handler and the cursor controller. The constructor subscribes to
 * controller-manager events, and OnDispose must be called to remove them. SetEntityInputHandler
 * attaches an entity and registers the action delegates when inputs are not already enabled.
 * ClearEntityInputHandler removes the delegates and resets auto-walk state before detaching. Each
 * frame, OnUpdate aims the look direction at the mouse when no joystick is active and replays any
 * auto-walk direction, while mouse click-to-move uses a start/stop distance hysteresis so movement
 * does not flicker near the cursor.
 */
namespace ELLEDEX.Entities.PossessionSystem
{
    using ELLEDEX.Entities.Controls;
    using ELLEDEX.Entities.SubComponents;
    using ELLEDEX.InputUtils;
    using Rewired;
    using System;
    using UnityEngine;

    /// <summary>
    /// Plain class with no Unity lifecycle; its owner drives it through OnUpdate,
    /// SetEntityInputHandler, ClearEntityInputHandler and OnDispose.
    /// </summary>
    public class PlayerEntityInputHandler
    {
        private PlayerEntityControls m_controls;
        /// <summary>
        /// True after EnableAllInputs and false after DisableAllInputs; SetEntityInputHandler
        /// checks it so the action delegates are not added a second time.
        /// </summary>
        public bool bInputsEnabled { get; private set; }

        /// <summary>
        /// The spell handler and cursor controller are read from the controller once here, and the
        /// cursor controller can be replaced later through SetCursorController. The entity input
        /// handler stays null until SetEntityInputHandler is called.
        /// </summary>
        public PlayerEntityInputHandler(Player _rePlayer, PlayerEntityControls _controls, PlayerEntityController _playerEntityController)
        {
            m_rePlayer = _rePlayer;
            m_controls = _controls;

            m_spellHandler = _playerEntityController.SpellHandler;
            m_cursorController = _playerEntityController.CursorController;

            // The rule-set event is static while the joystick event is on the singleton instance;
            // both must be removed in OnDispose, or the manager keeps this object alive and keeps
            // calling it.
            RewiredControllerManager.OnControllerRuleSetPushed += this.OnRuleSetPushed;
            RewiredControllerManager.Instance.OnJoystickInputActiveChanged += this.OnInputDeviceChanged;
        }

        internal void OnDispose()
        {
            RewiredControllerManager.OnControllerRuleSetPushed -= this.OnRuleSetPushed;
            RewiredControllerManager.Instance.OnJoystickInputActiveChanged -= this.OnInputDeviceChanged;
        }

        /// <summary>
        /// Device-change events arrive for every player, so the id is compared first. Switching to
        /// a joystick cancels toggle auto-walk, which steers toward the mouse cursor.
        /// </summary>
        private void OnInputDeviceChanged(ControllerType _eLastActiveControllerType, int _iPlayerId)
        {
            if (m_rePlayer.id != _iPlayerId)
            {
                return;
            }

            if (_eLastActiveControllerType == ControllerType.Joystick)
            {
                this.DisableAutoWalk();
            }       
        }

        internal void OnUpdate(float _fDeltaTime)
        {
            // Mouse look only runs while the player has a mouse and no joystick is active;
            // joystick look arrives through the look action callbacks instead.
            if (m_rePlayer != null && m_rePlayer.controllers.hasMouse && !RewiredControllerManager.Instance.bJoystickInput(m_rePlayer.id))
            {
                UpdateMouseLookDirectionInput();
            }
         
            // Timed walk runs before toggle walk, so when toggle walk forwards input its values
            // overwrite the timed direction in the same frame.
            TryHandleTimedAutoWalk(_fDeltaTime);
            TryHandleAutoWalk();
        }

        /// <summary>
        /// Snapshots the player-to-mouse direction at click time; it is not updated while the timer
        /// runs. A click exactly on the player gives a zero vector, so the walk sends zero input.
        /// </summary>
        private void EnableTimedAutoWalk()
        {
            m_bTimedAutoWalkEnabled = true;

            Vector2 v2Direction = v2GetPlayerToMouseDirection();
            m_v2ShortAutoWalkDirection = v2Direction.normalized;    
        }

        /// <summary>
        /// Sends the stored direction every frame until the accumulated time reaches
        /// fInitialDirectionalMovementDuration, then resets the timer and stops. For example, a 0.2
        /// s duration at 60 fps sends input for about 12 frames. ClearEntityInputHandler turns the
        /// flag off before the handler becomes null.
        /// </summary>
        private void TryHandleTimedAutoWalk(float _fDeltaTime)
        {
            if (m_bTimedAutoWalkEnabled)
            {
                m_entityInputHandler.SetHorizontalMovementInput(m_v2ShortAutoWalkDirection.x);
                m_entityInputHandler.SetVerticalMovementInput(m_v2ShortAutoWalkDirection.y);

                m_fInitialDirectionalMovementTimer += _fDeltaTime;
                if (m_fInitialDirectionalMovementTimer >= RewiredControllerManager.InputConstants.fInitialDirectionalMovementDuration)
                {
                    m_fInitialDirectionalMovementTimer = 0.0f;
                    m_bTimedAutoWalkEnabled = false;
                }
            }
        }

        private void EnableAutoWalk()
        {
            m_bAutoWalkEnabled = true;
        }

        /// <summary>
        /// Unlike timed walk, this re-reads the mouse direction every frame so the entity keeps
        /// following the cursor, and it passes through the same start/stop hysteresis as a held
        /// click.
        /// </summary>
        private void TryHandleAutoWalk()
        {
            if (m_bAutoWalkEnabled)
            {
                Vector2 v2Direction = v2GetPlayerToMouseDirection();
                if (!bCanForwardMouseMovementInput(v2Direction))
                {
                    return;
                }

                m_entityInputHandler.SetHorizontalMovementInput(v2Direction.normalized.x);
                m_entityInputHandler.SetVerticalMovementInput(v2Direction.normalized.y);
            }
        }

        /// <summary>
        /// The static spell flag is set on every rule-set push, before the player check, so pushes
        /// for any player affect it.
        /// </summary>
        private void OnRuleSetPushed(int _iPlayerID)
        {
            PlayerSpellHandler.s_bOnlyButtonDownCanStartSpell = true;
            if (m_rePlayer.id != _iPlayerID)
            {
                return;
            }
            DisableAutoWalk();
        }

        private void DisableAutoWalk()
        {
            m_bAutoWalkEnabled = false;
        }

        /// <summary>
        /// Delegates are registered only for a non-null handler while inputs are disabled.
        /// Replacing one handler with another keeps the existing registrations, which reach the new
        /// handler because every callback reads this field.
        /// </summary>
        internal void SetEntityInputHandler(EntityInputHandler _inputHandler)
        {
            m_entityInputHandler = _inputHandler;

            if (m_entityInputHandler != null)
            {
                if (!bInputsEnabled)
                    EnableAllInputs();     
            }
        }

        /// <summary>
        /// Inputs are disabled first because DisableAllInputs calls ResetAllInputs on the current
        /// handler, which must still be set; auto-walk state is cleared so no stale direction
        /// carries over to the next entity.
        /// </summary>
        internal void ClearEntityInputHandler()
        {
            DisableAllInputs();
            DisableAutoWalk();
            m_bTimedAutoWalkEnabled = false;
            m_fInitialDirectionalMovementTimer = 0.0f;
            m_entityInputHandler = null;
        }

        internal void SetCursorController(PlayerCursorController _cursorController)
        {
            m_cursorController = _cursorController;
        }

        #region All
        public void EnableAllInputs()
        {
            this.EnableMovementInputs();
            this.EnableLookDirectionInputs();
            this.EnableSpellInputs();
            this.EnableOtherInputs();

            bInputsEnabled = true;
        }

        /// <summary>
        /// RewiredInputDelegateData bundles the update loop, event type and action id, so the add
        /// and remove calls pass matching arguments for the same action.
        /// </summary>
        private void EnableInputAction(RewiredInputDelegateData _delegateData, System.Action<InputActionEventData> _inputAction)
        {
            m_rePlayer.AddInputEventDelegate(_inputAction, _delegateData.eUpdateLoop, _delegateData.eInputActionEvent, _delegateData.iActionId);
        }

        public void DisableAllInputs()
        {
            // ClearInputEventDelegates removes every delegate on this Rewired player in one call.
            // The handler is dereferenced next, so this must run while an entity is attached.
            m_rePlayer.ClearInputEventDelegates();
            m_entityInputHandler.ResetAllInputs();

            bInputsEnabled = false;
        }

        private void DisableInputAction(RewiredInputDelegateData _delegateData, System.Action<InputActionEventData> _inputAction)
        {
            m_rePlayer.RemoveInputEventDelegate(_inputAction, _delegateData.eUpdateLoop, _delegateData.eInputActionEvent, _delegateData.iActionId);
        }
        #endregion //All

        #region Movement
        /// <summary>
        /// Passed as the movement-axis dead zone while a joystick is active; other devices pass 0.
        /// </summary>
        public static float s_fMovementInputDeadZoneJoystick = 0.5f;

        private void EnableMovementInputs()
        {
            this.EnableInputAction(m_controls.m_moveHorizontal, this.OnMoveHorizontalInput);
            this.EnableInputAction(m_controls.m_moveVertical, this.OnMoveVerticalInput);
            this.EnableInputAction(m_controls.m_clickToMove, this.OnClickToMove);
        }

        private void DisableMovementInputs()
        {
            this.DisableInputAction(m_controls.m_moveHorizontal, this.OnMoveHorizontalInput);
            this.DisableInputAction(m_controls.m_moveVertical, this.OnMoveVerticalInput);
            this.DisableInputAction(m_controls.m_clickToMove, this.OnClickToMove);
        }

        private void OnMoveHorizontalInput(InputActionEventData obj)
        {
            float fDeadZone = RewiredControllerManager.Instance.bJoystickInput(m_rePlayer.id) ? s_fMovementInputDeadZoneJoystick : 0.0f;
            m_entityInputHandler.SetHorizontalMovementInput(obj.GetAxis(), fDeadZone);
        }

        private void OnMoveVerticalInput(InputActionEventData obj)
        {
            float fDeadZone = RewiredControllerManager.Instance.bJoystickInput(m_rePlayer.id) ? s_fMovementInputDeadZoneJoystick : 0.0f;
            m_entityInputHandler.SetVerticalMovementInput(obj.GetAxis(), fDeadZone);
        }

        // Mouse & Keyboard
        public static bool s_bEnableDoubleClickMoveToggle = false;
        /// <summary>
        /// Hysteresis state for mouse-driven movement, shared by held clicks and toggle auto-walk,
        /// and kept between clicks.
        /// </summary>
        private bool m_bForwardMouseMovementInput;
        private bool m_bAutoWalkEnabled;
        private bool m_bTimedAutoWalkEnabled;
        /// <summary>
        /// Normalized direction captured when a timed walk starts.
        /// </summary>
        private Vector2 m_v2ShortAutoWalkDirection;
        /// <summary>
        /// Seconds elapsed in the current timed walk.
        /// </summary>
        private float m_fInitialDirectionalMovementTimer;

        /// <summary>
        /// Ignored when a joystick is active, keyboard movement is enabled, or the pointer is over
        /// a UI selectable. A press starts a timed walk toward the cursor, a double-press release
        /// turns on toggle auto-walk when the static switch allows it, and holding steers toward
        /// the cursor.
        /// </summary>
        private void OnClickToMove(InputActionEventData obj)
        {
            if (RewiredControllerManager.Instance.bJoystickInput(m_rePlayer.id) || RewiredControllerManager.s_bKeyboardMovementEnabled || RewiredControllerManager.s_bPointerOverUiSelectable)
            {
                return;
            }

            if (obj.GetButtonDown())
            {
                EnableTimedAutoWalk();
            }

            // The return skips the held branch, which would call DisableAutoWalk and cancel the
            // toggle just set.
            if (s_bEnableDoubleClickMoveToggle && obj.GetButtonDoublePressUp())
            {
                EnableAutoWalk();
                return;
            }

            if (obj.GetButton())
            {
                HandleMouseHoldMovementInput();
            }
        }

        /// <summary>
        /// Holding the button cancels toggle auto-walk, then forwards the normalized cursor
        /// direction only while the hysteresis allows it.
        /// </summary>
        private void HandleMouseHoldMovementInput()
        {
            DisableAutoWalk();

            Vector2 v2Direction = v2GetPlayerToMouseDirection();
            if (!bCanForwardMouseMovementInput(v2Direction))
            {
                return;
            }

            this.m_entityInputHandler.SetHorizontalMovementInput(v2Direction.normalized.x);
            this.m_entityInputHandler.SetVerticalMovementInput(v2Direction.normalized.y);
        }

        /// <summary>
        /// Both points are in viewport space (0 to 1 across the screen), so the result is a
        /// screen-relative offset: a player at (0.5, 0.5) and a mouse at (0.8, 0.5) give (0.3, 0).
        /// It needs an attached entity and Camera.main.
        /// </summary>
        private Vector2 v2GetPlayerToMouseDirection()
        {
            Vector2 v2PlayerViewportPosition = Camera.main.WorldToViewportPoint(m_entityInputHandler.Entity.transform.position);
            return RewiredControllerManager.Instance.v2GetMouseViewportPosition() - v2PlayerViewportPosition;
        }

        /// <summary>
        /// Movement starts once the offset reaches the start distance and stops only at or below
        /// the stop distance, and keeps its previous state in between; squared lengths avoid a
        /// square root. With start 0.1 and stop 0.05, an offset of 0.12 (0.0144 ≥ 0.01) turns it
        /// on, 0.04 (0.0016 ≤ 0.0025) turns it off, and 0.08 keeps the last state.
        /// </summary>
        private bool bCanForwardMouseMovementInput(Vector2 _v2MouseInput)
        {

            float fSqrmagnitude = _v2MouseInput.sqrMagnitude;
            if (fSqrmagnitude >= m_cursorController.fStartMouseMovementDistance * m_cursorController.fStartMouseMovementDistance    // start movement once the start distance is reached
                && !m_bForwardMouseMovementInput)
            {
                return m_bForwardMouseMovementInput = true;
            }
            else if (fSqrmagnitude <= m_cursorController.fStopMouseMovementDistance * m_cursorController.fStopMouseMovementDistance              // stop movement from short range for small distance
                    && m_bForwardMouseMovementInput)     
            {
                return m_bForwardMouseMovementInput = false;
            }

            return m_bForwardMouseMovementInput;  // nothing changed, movement forward as it was before
        }
        #endregion //Movement

        #region Look Direction
        /// <summary>
        /// Passed as the look-axis dead zone for joystick look input.
        /// </summary>
        public static float s_fLookDirectionInputDeadZoneJoystick = 0.5f;

        private void EnableLookDirectionInputs()
        {
            this.EnableInputAction(m_controls.m_lookDirectionHorizontal, this.OnLookHorizontalInput);
            this.EnableInputAction(m_controls.m_lookDirectionVertical, this.OnLookVerticalInput);
        }

        private void DisableLookDirectionInputs()
        {
            this.DisableInputAction(m_controls.m_lookDirectionHorizontal, this.OnLookHorizontalInput);
            this.DisableInputAction(m_controls.m_lookDirectionVertical, this.OnLookVerticalInput);
        }

        /// <summary>
        /// Skipped when no entity is attached or the player's active rule set is not the default
        /// controls. The look vector is the mouse's viewport offset from the aim point and is not
        /// normalized.
        /// </summary>
        internal void UpdateMouseLookDirectionInput()
        {
            if (m_entityInputHandler == null)
            {
                return;
            }

            if (!RewiredControllerManager.Instance.bIsActiveRuleSetDefaultControls(m_rePlayer.id))
            {
                return;
            }

            Vector2 v2MouseVp = RewiredControllerManager.Instance.v2GetMouseViewportPosition();
            // Aim point is halfway between the entity's transform position and its visual center
            // anchor.
            Vector3 v3EntityLookDir = m_entityInputHandler.Entity.transform.position + (m_entityInputHandler.Entity.tVisualCenterAnchor.position - m_entityInputHandler.Entity.transform.position) * 0.5f;
            Vector2 v2MouseToEntityVp = (Vector2)Camera.main.WorldToViewportPoint(v3EntityLookDir);
            Vector2 v2Look = v2MouseVp - v2MouseToEntityVp;

            this.m_entityInputHandler.SetHorizontalLookDirectionInput(v2Look.x);
            this.m_entityInputHandler.SetVerticalLookDirectionInput(v2Look.y);
        }

        /// <summary>
        /// Joystick only; mouse look is set each frame by UpdateMouseLookDirectionInput.
        /// </summary>
        private void OnLookHorizontalInput(InputActionEventData obj)
        {
            if (RewiredControllerManager.Instance.bJoystickInput(m_rePlayer.id) == false)
            {
                return;
            }

            this.m_entityInputHandler.SetHorizontalLookDirectionInput(obj.GetAxis(), s_fLookDirectionInputDeadZoneJoystick);
        }

        private void OnLookVerticalInput(InputActionEventData obj)
        {
            if (RewiredControllerManager.Instance.bJoystickInput(m_rePlayer.id) == false)
            {
                return;
            }

            this.m_entityInputHandler.SetVerticalLookDirectionInput(obj.GetAxis(), s_fLookDirectionInputDeadZoneJoystick);
        }
        #endregion //Look Direction

        #region Spell inputs
        /// <summary>
        /// These actions go to the spell handler or the cursor controller rather than the entity
        /// handler.
        /// </summary>
        private void EnableSpellInputs()
        {
            this.EnableInputAction(m_controls.m_spell1, this.OnSpell1Input);
            this.EnableInputAction(m_controls.m_spell2, this.OnSpell2Input);

            this.EnableInputAction(m_controls.m_castExtraSpell, this.OnCastExtraSpellInput);
            this.EnableInputAction(m_controls.m_abilityModifier, this.OnAbilityModifierInput);
            this.EnableInputAction(m_controls.m_useConsumable, this.OnUseConsumableInput);
            this.EnableInputAction(m_controls.m_previousExtraSpell, this.OnPreviousExtraSpellInput);
            this.EnableInputAction(m_controls.m_nextExtraSpell, this.OnNextExtraSpellInput);

            this.EnableInputAction(m_controls.m_selectFirstExtraSpell, this.OnSelectFirstExtraSpellInput);

            this.EnableInputAction(m_controls.m_hardLockPress, this.OnHardLockPressInput);
            this.EnableInputAction(m_controls.m_hardLockHold, this.OnHardLockHoldInput);
        }

        private void DisableSpellInputs()
        {
            this.DisableInputAction(m_controls.m_spell1, this.OnSpell1Input);
            this.DisableInputAction(m_controls.m_spell2, this.OnSpell2Input);

            this.DisableInputAction(m_controls.m_castExtraSpell, this.OnCastExtraSpellInput);
            this.DisableInputAction(m_controls.m_useConsumable, this.OnUseConsumableInput);
            this.DisableInputAction(m_controls.m_previousExtraSpell, this.OnPreviousExtraSpellInput);
            this.DisableInputAction(m_controls.m_nextExtraSpell, this.OnNextExtraSpellInput);

            this.DisableInputAction(m_controls.m_selectFirstExtraSpell, this.OnSelectFirstExtraSpellInput);

            this.DisableInputAction(m_controls.m_hardLockPress, this.OnHardLockPressInput);
            this.DisableInputAction(m_controls.m_hardLockHold, this.OnHardLockHoldInput);
        }

        private void OnSpell1Input(InputActionEventData obj)
        {
            m_spellHandler.OnSpell1Input(obj);
        }

        private void OnSpell2Input(InputActionEventData obj)
        {
            m_spellHandler.OnSpell2Input(obj);
        }

        /// <summary>
        /// Casting the extra spell maps to the spell handler's Spell3 entry.
        /// </summary>
        private void OnCastExtraSpellInput(InputActionEventData obj)
        {
            m_spellHandler.OnSpell3Input(obj);
        }

        private void OnAbilityModifierInput(InputActionEventData obj)
        {
            m_spellHandler.OnAbilityModifierInput(obj);
        }

        /// <summary>
        /// Using a consumable maps to the spell handler's Spell4 entry.
        /// </summary>
        private void OnUseConsumableInput(InputActionEventData obj)
        {
            m_spellHandler.OnSpell4Input(obj);
        }

        private void OnPreviousExtraSpellInput(InputActionEventData obj)
        {
            m_spellHandler.OnPreviousExtraSpellInput(obj);
        }

        private void OnNextExtraSpellInput(InputActionEventData obj)
        {
            m_spellHandler.OnNextExtraSpellInput(obj);
        }

        private void OnSelectFirstExtraSpellInput(InputActionEventData obj)
        {
            m_spellHandler.OnSelectFirstExtraSpellInput(obj);
        }

        /// <summary>
        /// The cursor controller is null-checked here; SetCursorController can replace it.
        /// </summary>
        private void OnHardLockPressInput(InputActionEventData obj)
        {
            if (m_cursorController != null)
            {
                m_cursorController.OnHardLockPressInput(obj);
            }
        }

        private void OnHardLockHoldInput(InputActionEventData obj)
        {
            if (m_cursorController != null)
            {
                m_cursorController.OnHardLockHoldInput(obj);
            }
        }
        #endregion //Spell inputs

        #region Other Inputs
        private void EnableOtherInputs()
        {
            this.EnableInputAction(m_controls.m_interact, this.OnInteract);
        }

        private void DisableOtherInputs()
        {
            this.DisableInputAction(m_controls.m_interact, this.OnInteract);
        }

        /// <summary>
        /// Interact goes to the entity handler, so it needs an attached entity.
        /// </summary>
        private void OnInteract(InputActionEventData obj)
        {
            m_entityInputHandler.OnInteract(obj);
        }
        #endregion //Other Inputs

        private Player m_rePlayer;
        private PlayerSpellHandler m_spellHandler;
        /// <summary>
        /// Null whenever no entity is attached; most callbacks dereference it without a check.
        /// </summary>
        private EntityInputHandler m_entityInputHandler;
        private PlayerCursorController m_cursorController;
    }
}
