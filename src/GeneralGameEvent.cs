using System;
using UnityEngine;
using WelroRix.Unity.EventManager;

namespace ELLEDEX
{
	/// <summary>
	/// Events for the camera, the HUD and other systems outside the entities, raised through
	/// UnityEventManager&lt;GeneralGameEvent&gt;. The sender is the object that caused the event and
	/// may be null.
	/// </summary>
	public class GeneralGameEvent : GameEvent
	{
		public GameObject m_goSender;

		public GeneralGameEvent(GameObject _goSender)
		{
			m_goSender = _goSender;
		}
	}

	#region Camera

	/// <summary>
	/// Every camera changes its field of view within its own limits.
	/// </summary>
	public class ChangeCameraFOVEvent : GeneralGameEvent
	{
		public float m_fCameraFOV;
		/// <summary>
		/// Values of 0 or less use the camera's default smooth time.
		/// </summary>
		public float m_fOverrideZoomSmoothTime;
		public float m_fDuration;
		/// <summary>
		/// If true, a changed field of view is reset instead.
		/// </summary>
		public bool m_bClearCameraFOVChange;

		public ChangeCameraFOVEvent(GameObject _goSender, float _fCameraFOV, float _fOverrideZoomSmoothTime, float _fDuration, bool _bClearCameraFOVChange) : base(_goSender)
		{
			m_fCameraFOV = _fCameraFOV;
			m_fOverrideZoomSmoothTime = _fOverrideZoomSmoothTime;
			m_fDuration = _fDuration;
			m_bClearCameraFOVChange = _bClearCameraFOVChange;
		}
	}

	/// <summary>
	/// Focuses the camera on a transform; a null transform clears the focus.
	/// </summary>
	public class SetCameraFocusEvent : GeneralGameEvent
	{
		public Transform m_tCameraFocusTransform;
		public float m_fCameraAnchorSmoothTime;
		public float m_fCameraFOV;
		public float m_fZoomSmoothTime;

		public SetCameraFocusEvent(GameObject _goSender, Transform _tCameraFocusTransform, float _fCameraAnchorSmoothTime, float _fCameraFOV, float _fZoomSmoothTime) : base(_goSender)
		{
			m_tCameraFocusTransform = _tCameraFocusTransform;
			m_fCameraAnchorSmoothTime = _fCameraAnchorSmoothTime;
			m_fCameraFOV = _fCameraFOV;
			m_fZoomSmoothTime = _fZoomSmoothTime;
		}
	}

	public class AddCameraFollowTargetEvent : GeneralGameEvent
	{
		/// <summary>
		/// Never null; entries may be null for spawners that have spawned nothing.
		/// </summary>
		public Transform[] m_arFollowTargets;

		public AddCameraFollowTargetEvent(GameObject _goSender, Transform[] _arFollowTargets) : base(_goSender)
		{
			m_arFollowTargets = _arFollowTargets;
		}
	}

	public class ClearCameraFollowTargetsEvent : GeneralGameEvent
	{
		public ClearCameraFollowTargetsEvent(GameObject _goSender) : base(_goSender)
		{
		}
	}

	/// <summary>
	/// Keeps the camera from jumping to the players after their next teleport.
	/// </summary>
	public class BlockCameraTeleportEvent : GeneralGameEvent
	{
		public BlockCameraTeleportEvent(GameObject _goSender) : base(_goSender)
		{
		}
	}

	/// <summary>
	/// Moves the camera into presentation mode, e.g. to look at a shop.
	/// </summary>
	public class EnterCameraPresentationModeEvent : GeneralGameEvent
	{
		/// <summary>
		/// Runs when the camera has finished moving to look at the object.
		/// </summary>
		public Action m_fpOnCameraLookingFinishedCallback;
		/// <summary>
		/// Runs when the camera has settled in presentation mode.
		/// </summary>
		public Action m_fpOnCameraFactoredInCallback;
		/// <summary>
		/// Optional object holding custom presentation camera data.
		/// </summary>
		public GameObject m_goCustomPresentationCameraDataObject;

		public EnterCameraPresentationModeEvent(Action _fpOnCameraLookingFinishedCallback, Action _fpOnCameraFactoredInCallback, GameObject _goCustomPresentationCameraDataObject = null, GameObject _goSender = null) : base(_goSender)
		{
			m_fpOnCameraLookingFinishedCallback = _fpOnCameraLookingFinishedCallback;
			m_fpOnCameraFactoredInCallback = _fpOnCameraFactoredInCallback;
			m_goCustomPresentationCameraDataObject = _goCustomPresentationCameraDataObject;
		}
	}

	/// <summary>
	/// Moves the camera back out of presentation mode.
	/// </summary>
	public class StopCameraPresentationModeEvent : GeneralGameEvent
	{
		/// <summary>
		/// Runs before the camera starts moving back.
		/// </summary>
		public Action m_fpOnBeforeCameraStopCallback;
		/// <summary>
		/// Runs when the camera is back to normal.
		/// </summary>
		public Action m_fpOnCameraStoppedCallback;

		public StopCameraPresentationModeEvent(Action _fpOnBeforeCameraStopCallback, Action _fpOnCameraStoppedCallback, GameObject _goSender) : base(_goSender)
		{
			m_fpOnBeforeCameraStopCallback = _fpOnBeforeCameraStopCallback;
			m_fpOnCameraStoppedCallback = _fpOnCameraStoppedCallback;
		}
	}

	#endregion

	#region HUD

	/// <summary>
	/// Adds (true) or removes (false) a blocker of the ingame HUD; the HUD shows while it has none.
	/// </summary>
	public class IngameHudVisibilityBlockerEvent : GeneralGameEvent
	{
		public bool m_bBlockVisibility;

		public IngameHudVisibilityBlockerEvent(GameObject _goSender, bool _bBlockVisibility) : base(_goSender)
		{
			m_bBlockVisibility = _bBlockVisibility;
		}
	}

	/// <summary>
	/// Progress of an interaction delay or charge, from 0 to 1; the sender is the interactable.
	/// </summary>
	public class InteractionDelayEvent : GeneralGameEvent
	{
		public float m_fProgress;

		public InteractionDelayEvent(GameObject _goSender, float _fProgress) : base(_goSender)
		{
			m_fProgress = _fProgress;
		}
	}

	/// <summary>
	/// Time left of an interactable's deactivation delay, from 1 down to 0.
	/// </summary>
	public class InteractionTimerEvent : GeneralGameEvent
	{
		public float m_fRemainingTime;

		public InteractionTimerEvent(GameObject _goSender, float _fRemainingTime) : base(_goSender)
		{
			m_fRemainingTime = _fRemainingTime;
		}
	}

	#endregion

	/// <summary>
	/// The seed of the dungeon generation changed; the visual seed is the text shown to players.
	/// </summary>
	public class OnDungeonGenerationSeedChanged : GeneralGameEvent
	{
		public int m_iSeed;
		public string m_strSeedVisual;

		public OnDungeonGenerationSeedChanged(GameObject _goSender, int _iSeed, string _strSeedVisual) : base(_goSender)
		{
			m_iSeed = _iSeed;
			m_strSeedVisual = _strSeedVisual;
		}
	}
}
