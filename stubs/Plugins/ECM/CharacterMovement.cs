// Stand-in for the Easy Character Movement plug-in: CharacterMovement, moving the Rigidbody by the given velocity.
using System;
using System.Collections;
using UnityEngine;

namespace ECM.Components
{
	/// <summary>
	/// Each Move sets the Rigidbody's velocity: the lateral part (or all of it) turns toward the desired velocity
	/// by acceleration, friction and deceleration over m_fDeltaTime, the vertical part falls with gravity off the
	/// ground and is held on the ground when snapping; the engine's physics then moves the body. The body's own
	/// gravity is turned off. m_fDeltaTime is the step the owner sets before moving (its scaled delta time).
	/// </summary>
	public class CharacterMovement : MonoBehaviour
	{
		/// <summary>Ground closer than this under the feet counts as touching: no snapping pull then.</summary>
		private const float c_fGroundSkin = 0.01f;

		public float m_fDeltaTime;
		/// <summary>Height change the owner wants this step (hovering), applied as vertical velocity.</summary>
		public float m_fAirborneYOffset;
		public bool m_bDisablePreventGroundPenetration;
		/// <summary>How far below the feet ground still counts as under them.</summary>
		public float fReferenceCastDistance = 0.15f;
		public bool snapToGround = true;
		public bool platformUpdatesRotation;

		private Rigidbody m_rigidbody;
		private GroundDetection m_groundDetection;
		private bool m_bUseGravity = true;
		private bool m_bDetectGround = true;
		private bool m_bIsGrounded;
		private bool m_bPaused;
		private bool m_bWasKinematic;
		private Vector3 m_v3SavedVelocity;
		private Vector3 m_v3SavedAngularVelocity;
		private Coroutine m_lateFixedUpdate;

		/// <summary>Called with the new state whenever ground detection finds the character landing or leaving.</summary>
		public event Action<bool> OnIsGroundedChanged;

		public Rigidbody cachedRigidbody
		{
			get
			{
				if (m_rigidbody == null)
				{
					m_rigidbody = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
					m_rigidbody.useGravity = false;
				}
				return m_rigidbody;
			}
		}

		public GroundDetection GroundDetection
		{
			get
			{
				if (m_groundDetection == null)
				{
					m_groundDetection = GetComponent<GroundDetection>() ?? gameObject.AddComponent<GroundDetection>();
				}
				return m_groundDetection;
			}
		}

		public bool useGravity
		{
			get { return m_bUseGravity; }
			set { m_bUseGravity = value; }
		}

		public Vector3 velocity
		{
			get { return cachedRigidbody.velocity; }
			set { cachedRigidbody.velocity = value; }
		}

		public bool isGrounded => m_bIsGrounded;

		public GroundHit groundHit => GroundDetection.groundHit;

		public bool isPaused => m_bPaused;

		private void Awake()
		{
			cachedRigidbody.useGravity = false;
		}

		private void OnDisable()
		{
			m_lateFixedUpdate = null;
		}

		/// <summary>Finds the ground under the feet and reports a change of the grounded state.</summary>
		public void DetectGround()
		{
			bool bGrounded = m_bDetectGround && GroundDetection.DetectGround(fReferenceCastDistance);
			if (!m_bDetectGround)
			{
				GroundDetection.ResetGroundHit();
			}
			if (bGrounded != m_bIsGrounded)
			{
				m_bIsGrounded = bGrounded;
				OnIsGroundedChanged?.Invoke(bGrounded);
			}
		}

		public void DisableGroundDetection()
		{
			m_bDetectGround = false;
			DetectGround();
		}

		public void EnableGroundDetection()
		{
			m_bDetectGround = true;
		}

		/// <summary>
		/// Makes the ground mask the layers that the character's own layer collides with: every layer, as the engine
		/// stand-in has no layer collision matrix.
		/// </summary>
		public void RefreshGroundDetectionCollisionLayer()
		{
			GroundDetection.groundMask = Physics.AllLayers;
		}

		/// <summary>Starts detecting the ground after every physics step (once; again after the component is re-enabled).</summary>
		public void StartLateFixedUpdate()
		{
			if (m_lateFixedUpdate == null && isActiveAndEnabled)
			{
				m_lateFixedUpdate = StartCoroutine(coroLateFixedUpdate());
			}
		}

		private IEnumerator coroLateFixedUpdate()
		{
			WaitForFixedUpdate wait = new WaitForFixedUpdate();
			while (true)
			{
				yield return wait;
				DetectGround();
			}
		}

		/// <summary>
		/// Turns the velocity toward _v3DesiredVelocity (capped at _fMaxDesiredSpeed): with friction steering the
		/// current velocity toward the desired direction and acceleration closing the rest; without input the velocity
		/// slows by deceleration and braking friction. _bOnlyLateral leaves the vertical velocity to gravity and ground.
		/// </summary>
		public void Move(Vector3 _v3DesiredVelocity, float _fMaxDesiredSpeed, float _fAcceleration, float _fDeceleration, float _fFriction, float _fBrakingFriction, bool _bOnlyLateral = true)
		{
			if (m_bPaused)
			{
				return;
			}
			DetectGround();
			float fDeltaTime = m_fDeltaTime;
			float fStep = Time.deltaTime;
			Vector3 v3Velocity = cachedRigidbody.velocity;
			Vector3 v3Vertical = _bOnlyLateral ? Vector3.Project(v3Velocity, Vector3.up) : Vector3.zero;
			Vector3 v3Moving = v3Velocity - v3Vertical;
			Vector3 v3Desired = _bOnlyLateral ? Vector3.ProjectOnPlane(_v3DesiredVelocity, Vector3.up) : _v3DesiredVelocity;
			v3Desired = Vector3.ClampMagnitude(v3Desired, _fMaxDesiredSpeed);

			if (v3Desired == Vector3.zero)
			{
				float fSlowDown = (_fDeceleration + _fBrakingFriction * v3Moving.magnitude) * fDeltaTime;
				v3Moving = Vector3.MoveTowards(v3Moving, Vector3.zero, fSlowDown);
			}
			else
			{
				float fSteer = Mathf.Clamp01(_fFriction * fDeltaTime);
				v3Moving -= (v3Moving - v3Desired.normalized * v3Moving.magnitude) * fSteer;
				v3Moving = Vector3.MoveTowards(v3Moving, v3Desired, _fAcceleration * fDeltaTime);
			}

			if (_bOnlyLateral)
			{
				float fVertical = v3Vertical.y;
				if (m_bIsGrounded && snapToGround && fVertical <= 0f && fStep > 0f)
				{
					// Held on the ground: moves onto the ground point within this step.
					fVertical = GroundDetection.groundDistance > c_fGroundSkin ? -GroundDetection.groundDistance / fStep : 0f;
				}
				else if (m_bUseGravity && !m_bIsGrounded)
				{
					fVertical += Physics.gravity.y * fDeltaTime;
				}
				if (m_fAirborneYOffset != 0f && fStep > 0f)
				{
					fVertical = m_fAirborneYOffset / fStep;
				}
				if (!m_bDisablePreventGroundPenetration && m_bIsGrounded && GroundDetection.groundDistance < 0f && fStep > 0f)
				{
					// Feet below the ground: rise at least back onto it.
					fVertical = Mathf.Max(fVertical, -GroundDetection.groundDistance / fStep);
				}
				v3Moving.y = fVertical;
			}
			cachedRigidbody.velocity = v3Moving;
		}

		/// <summary>Turns toward the direction at _fAngularSpeed degrees per second; lateral turns only about the up axis.</summary>
		public void Rotate(Vector3 _v3Direction, float _fAngularSpeed, bool _bOnlyLateral = true)
		{
			Vector3 v3Direction = _bOnlyLateral ? Vector3.ProjectOnPlane(_v3Direction, Vector3.up) : _v3Direction;
			if (v3Direction.sqrMagnitude < 1e-8f)
			{
				return;
			}
			Quaternion qTarget = Quaternion.LookRotation(v3Direction, Vector3.up);
			Quaternion qNew = Quaternion.RotateTowards(cachedRigidbody.rotation, qTarget, _fAngularSpeed * Time.deltaTime);
			cachedRigidbody.rotation = qNew;
		}

		public void ApplyForce(Vector3 _v3Force, ForceMode _eForceMode = ForceMode.Force)
		{
			cachedRigidbody.AddForce(_v3Force, _eForceMode);
		}

		public void AddTorque(Vector3 _v3Torque, ForceMode _eForceMode = ForceMode.Force)
		{
			cachedRigidbody.AddTorque(_v3Torque, _eForceMode);
		}

		public void ResetRigidbodyVelocity()
		{
			cachedRigidbody.velocity = Vector3.zero;
			cachedRigidbody.angularVelocity = Vector3.zero;
		}

		/// <summary>Places the character, keeping its velocity.</summary>
		public void Teleport(Vector3 _v3Position, Quaternion _qRotation)
		{
			cachedRigidbody.position = _v3Position;
			cachedRigidbody.rotation = _qRotation;
			transform.SetPositionAndRotation(_v3Position, _qRotation);
		}

		/// <summary>Pausing freezes the body (kinematic) and keeps its velocity; resuming can give it back.</summary>
		public void Pause(bool _bPause, bool _bRestoreVelocity = true)
		{
			if (_bPause == m_bPaused)
			{
				return;
			}
			m_bPaused = _bPause;
			if (_bPause)
			{
				m_v3SavedVelocity = cachedRigidbody.velocity;
				m_v3SavedAngularVelocity = cachedRigidbody.angularVelocity;
				m_bWasKinematic = cachedRigidbody.isKinematic;
				cachedRigidbody.velocity = Vector3.zero;
				cachedRigidbody.angularVelocity = Vector3.zero;
				cachedRigidbody.isKinematic = true;
			}
			else
			{
				cachedRigidbody.isKinematic = m_bWasKinematic;
				cachedRigidbody.velocity = _bRestoreVelocity ? m_v3SavedVelocity : Vector3.zero;
				cachedRigidbody.angularVelocity = _bRestoreVelocity ? m_v3SavedAngularVelocity : Vector3.zero;
			}
		}
	}
}
