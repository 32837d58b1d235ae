using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// The game's side of Rewired: each player's stack of controller map rule sets, which device
    /// each player uses, and where the mouse points.
    /// </summary>
    public class RewiredControllerManager : MonoBehaviourSingleton<RewiredControllerManager>
    {
        [SerializeField]
        private InputConstants m_inputConstants;

        [SerializeField]
        private RumbleConstants m_rumbleConstants;

        /// <summary>
        /// Set by the options: keys move the character, so clicks do not.
        /// </summary>
        public static bool s_bKeyboardMovementEnabled = false;

        /// <summary>
        /// Set by the UI while the pointer is over a selectable, so the click goes to the UI only.
        /// </summary>
        public static bool s_bPointerOverUiSelectable = false;

        /// <summary>
        /// Raised with the player id whenever a rule set is pushed for that player.
        /// </summary>
        public static event Action<int> OnControllerRuleSetPushed;

        /// <summary>
        /// Raised with the new type and the player id when the player's last used device changes
        /// its type.
        /// </summary>
        public event Action<ControllerType, int> OnJoystickInputActiveChanged;

        private readonly Dictionary<int, RewiredPlayerControllerMapRuleSetData> m_dictRuleSetData = new Dictionary<int, RewiredPlayerControllerMapRuleSetData>();
        private readonly Dictionary<int, Action<ControllerMapRuleSet>> m_dictRuleSetChangedListeners = new Dictionary<int, Action<ControllerMapRuleSet>>();
        private readonly Dictionary<int, ControllerType> m_dictLastActiveControllerTypes = new Dictionary<int, ControllerType>();

        public static InputConstants InputConstants => Instance.m_inputConstants;

        public RumbleConstants RumbleConstants => m_rumbleConstants;

        /// <summary>
        /// Where the mouse is on the screen, in pixels from the bottom left. Set by whatever moves
        /// the mouse.
        /// </summary>
        public Vector2 v2MouseScreenPosition { get; set; }

        public Vector3 v3MouseViewportPos => v2GetMouseViewportPosition();

        #region Rule sets
        public void PushControllerMapRuleSet(int _iPlayerId, ControllerMapRuleSet _eRuleSet, bool _bClearStack = false)
        {
            PushControllerMapRuleSet(_iPlayerId, _eRuleSet, RewiredPlayerControllerMapRuleSetData.iGetDefaultPriorityForRuleSet(_eRuleSet), _bClearStack);
        }

        public void PushControllerMapRuleSet(int _iPlayerId, ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bClearStack = false)
        {
            RewiredPlayerControllerMapRuleSetData data = GetRuleSetData(_iPlayerId);
            ControllerMapRuleSet ePrevious = data.eActiveRuleSet;

            data.Push(_eRuleSet, _iPriority, _bClearStack);
            ApplyControllerMaps(_iPlayerId);

            OnControllerRuleSetPushed?.Invoke(_iPlayerId);
            NotifyIfActiveRuleSetChanged(_iPlayerId, ePrevious);
        }

        public void PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet, bool _bClearStack = false)
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                PushControllerMapRuleSet(i, _eRuleSet, _bClearStack);
            }
        }

        public void PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bClearStack = false)
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                PushControllerMapRuleSet(i, _eRuleSet, _iPriority, _bClearStack);
            }
        }

        /// <summary>
        /// Removes the rule set pushed last of that kind; popping one that was not pushed does
        /// nothing.
        /// </summary>
        public void PopControllerMapRuleSet(int _iPlayerId, ControllerMapRuleSet _eRuleSet)
        {
            RewiredPlayerControllerMapRuleSetData data = GetRuleSetData(_iPlayerId);
            ControllerMapRuleSet ePrevious = data.eActiveRuleSet;

            if (data.bPop(_eRuleSet))
            {
                ApplyControllerMaps(_iPlayerId);
                NotifyIfActiveRuleSetChanged(_iPlayerId, ePrevious);
            }
        }

        public void PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet)
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                PopControllerMapRuleSet(i, _eRuleSet);
            }
        }

        /// <summary>
        /// None while the player has nothing pushed.
        /// </summary>
        public ControllerMapRuleSet GetActiveRuleSet(int _iPlayerId)
        {
            return GetRuleSetData(_iPlayerId).eActiveRuleSet;
        }

        public bool bIsActiveRuleSetDefaultControls(int _iPlayerId)
        {
            return GetActiveRuleSet(_iPlayerId) == ControllerMapRuleSet.Gameplay;
        }

        public void AddActiveRuleSetChangedListener(int _iPlayerId, Action<ControllerMapRuleSet> _listener)
        {
            m_dictRuleSetChangedListeners.TryGetValue(_iPlayerId, out Action<ControllerMapRuleSet> listeners);
            m_dictRuleSetChangedListeners[_iPlayerId] = listeners + _listener;
        }

        public void RemoveActiveRuleSetChangedListener(int _iPlayerId, Action<ControllerMapRuleSet> _listener)
        {
            if (m_dictRuleSetChangedListeners.TryGetValue(_iPlayerId, out Action<ControllerMapRuleSet> listeners))
            {
                m_dictRuleSetChangedListeners[_iPlayerId] = listeners - _listener;
            }
        }

        private RewiredPlayerControllerMapRuleSetData GetRuleSetData(int _iPlayerId)
        {
            if (!m_dictRuleSetData.TryGetValue(_iPlayerId, out RewiredPlayerControllerMapRuleSetData data))
            {
                data = new RewiredPlayerControllerMapRuleSetData();
                m_dictRuleSetData.Add(_iPlayerId, data);
            }
            return data;
        }

        /// <summary>
        /// Enables only the player's maps of the categories of the rule set in force, so the
        /// other inputs stop reaching the game. Also when nothing is left pushed (None).
        /// </summary>
        private void ApplyControllerMaps(int _iPlayerId)
        {
            if (_iPlayerId < 0 || _iPlayerId >= ReInput.players.playerCount)
            {
                return;
            }

            Player.ControllerHelper.MapHelper maps = ReInput.players.GetPlayer(_iPlayerId).controllers.maps;
            maps.SetAllMapsEnabled(false);
            foreach (string strCategory in RewiredPlayerControllerMapRuleSetData.arGetMapCategoriesForRuleSet(GetActiveRuleSet(_iPlayerId)))
            {
                maps.SetMapsEnabled(true, strCategory);
            }
        }

        private void NotifyIfActiveRuleSetChanged(int _iPlayerId, ControllerMapRuleSet _ePrevious)
        {
            ControllerMapRuleSet eActive = GetActiveRuleSet(_iPlayerId);
            if (eActive == _ePrevious)
            {
                return;
            }

            if (m_dictRuleSetChangedListeners.TryGetValue(_iPlayerId, out Action<ControllerMapRuleSet> listeners))
            {
                listeners?.Invoke(eActive);
            }
        }
        #endregion

        #region Devices
        /// <summary>
        /// True when the device the player used last is a joystick.
        /// </summary>
        public bool bJoystickInput(int _iPlayerId)
        {
            return eGetLastActiveControllerType(_iPlayerId) == ControllerType.Joystick;
        }

        /// <summary>
        /// Keyboard for a player who has used no device yet or does not exist.
        /// </summary>
        private static ControllerType eGetLastActiveControllerType(int _iPlayerId)
        {
            if (_iPlayerId < 0 || _iPlayerId >= ReInput.players.playerCount)
            {
                return ControllerType.Keyboard;
            }

            Controller controller = ReInput.players.GetPlayer(_iPlayerId).GetLastActiveController();
            return controller != null ? controller.type : ControllerType.Keyboard;
        }

        private void Update()
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                ControllerType eType = eGetLastActiveControllerType(i);
                if (m_dictLastActiveControllerTypes.TryGetValue(i, out ControllerType ePrevious) && ePrevious == eType)
                {
                    continue;
                }

                bool bKnownBefore = m_dictLastActiveControllerTypes.ContainsKey(i);
                m_dictLastActiveControllerTypes[i] = eType;
                if (bKnownBefore)
                {
                    OnJoystickInputActiveChanged?.Invoke(eType, i);
                }
            }
        }
        #endregion

        #region Mouse
        /// <summary>
        /// The mouse in the main camera's viewport: (0, 0) bottom left, (1, 1) top right. Zero
        /// without a main camera.
        /// </summary>
        public Vector2 v2GetMouseViewportPosition()
        {
            Camera camera = Camera.main;
            if (camera == null || camera.pixelWidth <= 0 || camera.pixelHeight <= 0)
            {
                return Vector2.zero;
            }

            return new Vector2(v2MouseScreenPosition.x / camera.pixelWidth, v2MouseScreenPosition.y / camera.pixelHeight);
        }

        public bool bMouseRaycast(out RaycastHit _hit, LayerMask _layerMask, QueryTriggerInteraction _eQueryTriggerInteraction)
        {
            return bMouseRaycast(out _hit, out Ray _, _layerMask, _eQueryTriggerInteraction);
        }

        /// <summary>
        /// Casts the ray from the main camera through the mouse. Without a main camera nothing is
        /// hit and the ray is the default one.
        /// </summary>
        public bool bMouseRaycast(out RaycastHit _hit, out Ray _ray, LayerMask _layerMask, QueryTriggerInteraction _eQueryTriggerInteraction)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                _hit = default;
                _ray = default;
                return false;
            }

            _ray = camera.ScreenPointToRay(v2MouseScreenPosition);
            return Physics.Raycast(_ray, out _hit, Mathf.Infinity, _layerMask, _eQueryTriggerInteraction);
        }
        #endregion
    }
}
