// Stand-in for the A* Pathfinding plug-in: local avoidance (RVO), steering an agent to its target around others.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.RVO
{
	[Flags]
	public enum RVOLayer
	{
		DefaultAgent = 1 << 0,
		DefaultObstacle = 1 << 1,
		Layer2 = 1 << 2,
		Layer3 = 1 << 3,
		Layer4 = 1 << 4,
		Layer5 = 1 << 5,
		Layer6 = 1 << 6,
		Layer7 = 1 << 7,
		Layer8 = 1 << 8
	}

	/// <summary>
	/// Moves on the XZ plane toward the target given with SetTarget at the desired speed, pushed apart from the
	/// enabled controllers of the layers in collidesWith whose circles (radius) overlap its own, at most at max speed.
	/// </summary>
	public class RVOController : MonoBehaviour
	{
		private static readonly List<RVOController> s_liActive = new List<RVOController>();

		public float radius = 0.5f;
		public float height = 2f;
		public RVOLayer layer = RVOLayer.DefaultAgent;
		public RVOLayer collidesWith = (RVOLayer)(-1);

		private Vector3 m_v3Target;
		private float m_fDesiredSpeed;
		private float m_fMaxSpeed;
		private bool m_bHasTarget;

		/// <summary>The velocity of the last calculated movement.</summary>
		public Vector3 velocity { get; private set; }

		public void SetTarget(Vector3 _v3Position, float _fSpeed, float _fMaxSpeed)
		{
			m_v3Target = _v3Position;
			m_fDesiredSpeed = _fSpeed;
			m_fMaxSpeed = _fMaxSpeed;
			m_bHasTarget = true;
		}

		public Vector2 To2D(Vector3 _v3Point)
		{
			return new Vector2(_v3Point.x, _v3Point.z);
		}

		/// <summary>How far the agent moves in _fDeltaTime toward its target, pushed apart from overlapping agents.</summary>
		public Vector3 CalculateMovementDelta(float _fDeltaTime)
		{
			if (_fDeltaTime <= 0f)
			{
				velocity = Vector3.zero;
				return Vector3.zero;
			}
			Vector3 v3Position = transform.position;
			Vector2 v2Velocity = Vector2.zero;
			if (m_bHasTarget)
			{
				Vector2 v2ToTarget = To2D(m_v3Target - v3Position);
				float fDistance = v2ToTarget.magnitude;
				if (fDistance > 1e-4f)
				{
					v2Velocity = v2ToTarget / fDistance * Mathf.Min(m_fDesiredSpeed, fDistance / _fDeltaTime);
				}
			}
			foreach (RVOController other in s_liActive)
			{
				if (other == this || (collidesWith & other.layer) == 0)
				{
					continue;
				}
				Vector2 v2Away = To2D(v3Position - other.transform.position);
				float fDistance = v2Away.magnitude;
				float fOverlap = radius + other.radius - fDistance;
				if (fOverlap <= 0f)
				{
					continue;
				}
				// Agents at the same spot part along x, the one with the larger id to the positive side.
				Vector2 v2Dir = fDistance > 1e-4f ? v2Away / fDistance : new Vector2(GetInstanceID() > other.GetInstanceID() ? 1f : -1f, 0f);
				// Each of the two agents resolves half of the overlap.
				v2Velocity += v2Dir * (fOverlap * 0.5f / _fDeltaTime);
			}
			float fMaxSpeed = Mathf.Max(m_fMaxSpeed, 0f);
			if (v2Velocity.magnitude > fMaxSpeed)
			{
				v2Velocity = v2Velocity.normalized * fMaxSpeed;
			}
			velocity = new Vector3(v2Velocity.x, 0f, v2Velocity.y);
			return velocity * _fDeltaTime;
		}

		private void OnEnable()
		{
			if (!s_liActive.Contains(this))
			{
				s_liActive.Add(this);
			}
		}

		private void OnDisable()
		{
			s_liActive.Remove(this);
		}
	}
}
