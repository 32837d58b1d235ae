// Stand-in for the Unity engine: Rigidbody, a body moved by the fixed step (gravity, forces, drag, constraints).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5,
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126,
	}

	public class Rigidbody : Component
	{
		private float m_fMass = 1f;
		private float m_fDrag;
		private float m_fAngularDrag = 0.05f;
		private bool m_bUseGravity = true;
		private bool m_bIsKinematic;
		private RigidbodyConstraints m_eConstraints;
		private Vector3 m_v3Velocity;
		private Vector3 m_v3AngularVelocity;
		[NonSerialized] internal Vector3 m_v3Force;
		[NonSerialized] internal Vector3 m_v3Torque;
		[NonSerialized] internal Vector3? m_v3MoveTarget;
		[NonSerialized] internal Quaternion? m_qRotateTarget;

		public float mass
		{
			get => m_fMass;
			set => m_fMass = Math.Max(1e-7f, value);
		}

		public float drag
		{
			get => m_fDrag;
			set => m_fDrag = value;
		}

		public float angularDrag
		{
			get => m_fAngularDrag;
			set => m_fAngularDrag = value;
		}

		public bool useGravity
		{
			get => m_bUseGravity;
			set => m_bUseGravity = value;
		}

		public bool isKinematic
		{
			get => m_bIsKinematic;
			set => m_bIsKinematic = value;
		}

		public RigidbodyConstraints constraints
		{
			get => m_eConstraints;
			set => m_eConstraints = value;
		}

		public Vector3 velocity
		{
			get => m_v3Velocity;
			set => m_v3Velocity = value;
		}

		public Vector3 angularVelocity
		{
			get => m_v3AngularVelocity;
			set => m_v3AngularVelocity = value;
		}

		public Vector3 position
		{
			get => transform.position;
			set => transform.position = value;
		}

		public Quaternion rotation
		{
			get => transform.rotation;
			set => transform.rotation = value;
		}

		/// <summary>Moves the body to _v3Position in the next fixed step.</summary>
		public void MovePosition(Vector3 _v3Position) => m_v3MoveTarget = _v3Position;

		/// <summary>Turns the body to _qRotation in the next fixed step.</summary>
		public void MoveRotation(Quaternion _qRotation) => m_qRotateTarget = _qRotation;

		public void AddForce(Vector3 _v3Force, ForceMode _eMode = ForceMode.Force)
		{
			if (m_bIsKinematic)
			{
				return;
			}
			switch (_eMode)
			{
				case ForceMode.Force:
					m_v3Force += _v3Force;
					break;
				case ForceMode.Acceleration:
					m_v3Force += _v3Force * m_fMass;
					break;
				case ForceMode.Impulse:
					m_v3Velocity += _v3Force / m_fMass;
					break;
				case ForceMode.VelocityChange:
					m_v3Velocity += _v3Force;
					break;
			}
		}

		/// <summary>Torque on a body of unit inertia.</summary>
		public void AddTorque(Vector3 _v3Torque, ForceMode _eMode = ForceMode.Force)
		{
			if (m_bIsKinematic)
			{
				return;
			}
			switch (_eMode)
			{
				case ForceMode.Force:
				case ForceMode.Acceleration:
					m_v3Torque += _v3Torque;
					break;
				case ForceMode.Impulse:
				case ForceMode.VelocityChange:
					m_v3AngularVelocity += _v3Torque;
					break;
			}
		}

		/// <summary>One fixed step: pending moves, then (unless kinematic) forces, gravity, drag and constraints into the motion.</summary>
		internal void Integrate(float _fDeltaTime, Vector3 _v3Gravity)
		{
			if (m_v3MoveTarget.HasValue)
			{
				transform.position = m_v3MoveTarget.Value;
				m_v3MoveTarget = null;
			}
			if (m_qRotateTarget.HasValue)
			{
				transform.rotation = m_qRotateTarget.Value;
				m_qRotateTarget = null;
			}
			if (m_bIsKinematic)
			{
				m_v3Force = m_v3Torque = Vector3.zero;
				return;
			}
			Vector3 v3Acceleration = m_v3Force / m_fMass + (m_bUseGravity ? _v3Gravity : Vector3.zero);
			m_v3Velocity = (m_v3Velocity + v3Acceleration * _fDeltaTime) * Math.Max(0f, 1f - m_fDrag * _fDeltaTime);
			m_v3AngularVelocity = (m_v3AngularVelocity + m_v3Torque * _fDeltaTime) * Math.Max(0f, 1f - m_fAngularDrag * _fDeltaTime);
			m_v3Force = m_v3Torque = Vector3.zero;
			m_v3Velocity = Constrain(m_v3Velocity, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			m_v3AngularVelocity = Constrain(m_v3AngularVelocity, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
			// Unlike Unity's fixed step, which also moves the body by its velocity, this step only
			// turns the rotation by the angular velocity; the position is never advanced from the
			// velocity.
			float fAngle = m_v3AngularVelocity.magnitude * _fDeltaTime * Mathf.Rad2Deg;
			if (fAngle > 0f)
			{
				transform.rotation = Quaternion.AngleAxis(fAngle, m_v3AngularVelocity.normalized) * transform.rotation;
			}
		}

		private Vector3 Constrain(Vector3 _v3, RigidbodyConstraints _eX, RigidbodyConstraints _eY, RigidbodyConstraints _eZ)
		{
			return new Vector3(
				(m_eConstraints & _eX) != 0 ? 0f : _v3.x,
				(m_eConstraints & _eY) != 0 ? 0f : _v3.y,
				(m_eConstraints & _eZ) != 0 ? 0f : _v3.z);
		}
	}
}
