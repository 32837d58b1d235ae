// Stand-in for the Easy Character Movement plug-in: ground detection, a ray cast down from the collider's feet.
using UnityEngine;

namespace ECM.Components
{
	/// <summary>What the last ground detection found.</summary>
	public struct GroundHit
	{
		public bool isOnGround;
		public Vector3 groundPoint;
		public Vector3 groundNormal;
		/// <summary>Distance from the feet down to the ground (negative when the feet are below it).</summary>
		public float groundDistance;
		public Collider groundCollider;
	}

	public class GroundDetection : MonoBehaviour
	{
		/// <summary>How far above the feet the ground ray starts, so ground level with or above the feet is found.</summary>
		private const float c_fBackstepDistance = 0.5f;

		private static readonly RaycastHit[] s_arHits = new RaycastHit[32];

		public LayerMask groundMask = -1;

		private Collider m_collider;
		private GroundHit m_groundHit;

		public Collider detectionCollider => m_collider;

		public GroundHit groundHit => m_groundHit;

		public bool isOnGround => m_groundHit.isOnGround;

		public Vector3 groundPoint => m_groundHit.groundPoint;

		public Vector3 groundNormal => m_groundHit.groundNormal;

		public float groundDistance => m_groundHit.groundDistance;

		public Collider groundCollider => m_groundHit.groundCollider;

		/// <summary>
		/// The collider whose feet the detection starts from. The game's collider data is not read: the detection
		/// follows the collider's bounds.
		/// </summary>
		public void SetCollider(Collider _collider, object _colliderData = null)
		{
			m_collider = _collider;
		}

		/// <summary>The bottom centre of the collider's bounds, or the object's position without a collider.</summary>
		public Vector3 GetFeetPosition()
		{
			if (m_collider != null && m_collider.enabled)
			{
				Bounds bounds = m_collider.bounds;
				return new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
			}
			return transform.position;
		}

		/// <summary>Finds ground within _fCastDistance below the feet on the ground mask, and keeps the result.</summary>
		public bool DetectGround(float _fCastDistance)
		{
			m_groundHit = new GroundHit();
			if (FindGround(Vector3.down, out RaycastHit hit, groundMask, _fCastDistance, c_fBackstepDistance))
			{
				m_groundHit.isOnGround = true;
				m_groundHit.groundPoint = hit.point;
				m_groundHit.groundNormal = hit.normal;
				m_groundHit.groundDistance = hit.distance;
				m_groundHit.groundCollider = hit.collider;
			}
			return m_groundHit.isOnGround;
		}

		public void ResetGroundHit()
		{
			m_groundHit = new GroundHit();
		}

		/// <summary>
		/// Casts a ray from _fBackstepDistance behind the feet along _v3Direction, up to _fDistance past the feet,
		/// against non-trigger colliders of the mask other than the character's own. hit.distance is measured from
		/// the feet (negative when the hit lies behind them).
		/// </summary>
		public bool FindGround(Vector3 _v3Direction, out RaycastHit _hit, LayerMask _mask, float _fDistance, float _fBackstepDistance)
		{
			Vector3 v3Direction = _v3Direction.normalized;
			Vector3 v3Origin = GetFeetPosition() - v3Direction * _fBackstepDistance;
			float fMax = float.IsPositiveInfinity(_fDistance) ? float.PositiveInfinity : _fDistance + _fBackstepDistance;
			int iHits = Physics.RaycastNonAlloc(v3Origin, v3Direction, s_arHits, fMax, _mask, QueryTriggerInteraction.Ignore);
			bool bFound = false;
			_hit = default;
			for (int i = 0; i < iHits; i++)
			{
				RaycastHit hit = s_arHits[i];
				if (bIsOwnCollider(hit.collider) || (bFound && hit.distance >= _hit.distance))
				{
					continue;
				}
				_hit = hit;
				bFound = true;
			}
			if (bFound)
			{
				_hit.distance -= _fBackstepDistance;
			}
			return bFound;
		}

		private bool bIsOwnCollider(Collider _collider)
		{
			if (_collider == null)
			{
				return false;
			}
			Rigidbody ownBody = GetComponentInParent<Rigidbody>();
			if (ownBody != null && _collider.attachedRigidbody == ownBody)
			{
				return true;
			}
			for (Transform t = _collider.transform; t != null; t = t.parent)
			{
				if (t == transform)
				{
					return true;
				}
			}
			return false;
		}
	}
}
