// Stand-in for the Unity engine: Collider and its shapes (box, sphere, capsule, mesh tested as its bounds).
using System;

namespace UnityEngine
{
	/// <summary>
	/// A collider's shape is known to the queries through its virtual members: bounds (world AABB) and ClosestPoint
	/// (the point itself when inside). A collider in another assembly can override them (and Raycast) to plug in a shape.
	/// </summary>
	public class Collider : Component
	{
		private bool m_bEnabled = true;
		private bool m_bIsTrigger;
		private PhysicMaterial m_sharedMaterial;

		public bool enabled
		{
			get => m_bEnabled;
			set => m_bEnabled = value;
		}

		public bool isTrigger
		{
			get => m_bIsTrigger;
			set => m_bIsTrigger = value;
		}

		public PhysicMaterial sharedMaterial
		{
			get => m_sharedMaterial;
			set => m_sharedMaterial = value;
		}

		/// <summary>The collider's own material: a copy of the shared one made on first read, as the engine does.</summary>
		public PhysicMaterial material
		{
			get
			{
				if (m_sharedMaterial == null)
				{
					m_sharedMaterial = new PhysicMaterial("Default (Instance)");
				}
				else if (!m_sharedMaterial.name.EndsWith(" (Instance)"))
				{
					m_sharedMaterial = Instantiate(m_sharedMaterial);
					m_sharedMaterial.name = m_sharedMaterial.name.Replace("(Clone)", "") + " (Instance)";
				}
				return m_sharedMaterial;
			}
			set => m_sharedMaterial = value;
		}

		public Rigidbody attachedRigidbody => gameObject != null ? gameObject.GetComponentInParent<Rigidbody>(true) : null;

		/// <summary>The world-space box around the shape.</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		/// <summary>The point of the shape nearest to _v3Position; _v3Position itself when it is inside.</summary>
		public virtual Vector3 ClosestPoint(Vector3 _v3Position) => bounds.ClosestPoint(_v3Position);

		public Vector3 ClosestPointOnBounds(Vector3 _v3Position) => bounds.ClosestPoint(_v3Position);

		/// <summary>The first entry of the ray into the shape within _fMaxDistance; a ray starting inside finds nothing.</summary>
		public virtual bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _fMaxDistance)
		{
			return PhysicsWorld.CastAgainst(this, PhysicsWorld.CastShape.Point, _ray.origin, _ray.direction.normalized, _fMaxDistance, false, out _hitInfo);
		}

		/// <summary>True when the collider takes part in physics now: enabled, alive and on an active object.</summary>
		internal bool IsLive => m_bEnabled && !m_bDestroyed && gameObject != null && gameObject.activeInHierarchy;

		/// <summary>The corners of an oriented box as a world AABB.</summary>
		internal static Bounds OrientedBounds(Vector3 _v3Center, Quaternion _qRotation, Vector3 _v3HalfExtents)
		{
			Vector3 v3X = _qRotation * new Vector3(_v3HalfExtents.x, 0f, 0f);
			Vector3 v3Y = _qRotation * new Vector3(0f, _v3HalfExtents.y, 0f);
			Vector3 v3Z = _qRotation * new Vector3(0f, 0f, _v3HalfExtents.z);
			Vector3 v3Extents = new Vector3(
				Math.Abs(v3X.x) + Math.Abs(v3Y.x) + Math.Abs(v3Z.x),
				Math.Abs(v3X.y) + Math.Abs(v3Y.y) + Math.Abs(v3Z.y),
				Math.Abs(v3X.z) + Math.Abs(v3Y.z) + Math.Abs(v3Z.z));
			return new Bounds(_v3Center, v3Extents * 2f);
		}

		/// <summary>The point of an oriented box nearest to _v3Position (itself when inside).</summary>
		internal static Vector3 ClosestPointOnBox(Vector3 _v3Center, Quaternion _qRotation, Vector3 _v3HalfExtents, Vector3 _v3Position)
		{
			Vector3 v3Local = Quaternion.Inverse(_qRotation) * (_v3Position - _v3Center);
			v3Local = new Vector3(
				Mathf.Clamp(v3Local.x, -_v3HalfExtents.x, _v3HalfExtents.x),
				Mathf.Clamp(v3Local.y, -_v3HalfExtents.y, _v3HalfExtents.y),
				Mathf.Clamp(v3Local.z, -_v3HalfExtents.z, _v3HalfExtents.z));
			return _v3Center + _qRotation * v3Local;
		}

		internal static Vector3 Abs(Vector3 _v3) => new Vector3(Math.Abs(_v3.x), Math.Abs(_v3.y), Math.Abs(_v3.z));
	}

	public class BoxCollider : Collider
	{
		private Vector3 m_v3Center = Vector3.zero;
		private Vector3 m_v3Size = Vector3.one;

		public Vector3 center
		{
			get => m_v3Center;
			set => m_v3Center = value;
		}

		public Vector3 size
		{
			get => m_v3Size;
			set => m_v3Size = value;
		}

		private Vector3 WorldHalfExtents => Abs(Vector3.Scale(m_v3Size, transform.lossyScale)) * 0.5f;

		public override Bounds bounds => OrientedBounds(transform.TransformPoint(m_v3Center), transform.rotation, WorldHalfExtents);

		public override Vector3 ClosestPoint(Vector3 _v3Position) => ClosestPointOnBox(transform.TransformPoint(m_v3Center), transform.rotation, WorldHalfExtents, _v3Position);
	}

	public class SphereCollider : Collider
	{
		private Vector3 m_v3Center = Vector3.zero;
		private float m_fRadius = 0.5f;

		public Vector3 center
		{
			get => m_v3Center;
			set => m_v3Center = value;
		}

		public float radius
		{
			get => m_fRadius;
			set => m_fRadius = value;
		}

		private float WorldRadius
		{
			get
			{
				Vector3 v3Scale = Abs(transform.lossyScale);
				return m_fRadius * Math.Max(v3Scale.x, Math.Max(v3Scale.y, v3Scale.z));
			}
		}

		public override Bounds bounds
		{
			get
			{
				float fRadius = WorldRadius;
				return new Bounds(transform.TransformPoint(m_v3Center), new Vector3(fRadius, fRadius, fRadius) * 2f);
			}
		}

		public override Vector3 ClosestPoint(Vector3 _v3Position)
		{
			Vector3 v3Center = transform.TransformPoint(m_v3Center);
			Vector3 v3Offset = _v3Position - v3Center;
			float fRadius = WorldRadius;
			return v3Offset.magnitude <= fRadius ? _v3Position : v3Center + v3Offset.normalized * fRadius;
		}
	}

	public class CapsuleCollider : Collider
	{
		private Vector3 m_v3Center = Vector3.zero;
		private float m_fRadius = 0.5f;
		private float m_fHeight = 2f;
		private int m_iDirection = 1;

		public Vector3 center
		{
			get => m_v3Center;
			set => m_v3Center = value;
		}

		public float radius
		{
			get => m_fRadius;
			set => m_fRadius = value;
		}

		public float height
		{
			get => m_fHeight;
			set => m_fHeight = value;
		}

		/// <summary>The axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
		public int direction
		{
			get => m_iDirection;
			set => m_iDirection = value;
		}

		/// <summary>The world end points of the inner segment and the world radius.</summary>
		private void GetSegment(out Vector3 _v3A, out Vector3 _v3B, out float _fRadius)
		{
			Vector3 v3Scale = Abs(transform.lossyScale);
			float fAxisScale = m_iDirection == 0 ? v3Scale.x : (m_iDirection == 1 ? v3Scale.y : v3Scale.z);
			float fRadiusScale = m_iDirection == 0 ? Math.Max(v3Scale.y, v3Scale.z) : (m_iDirection == 1 ? Math.Max(v3Scale.x, v3Scale.z) : Math.Max(v3Scale.x, v3Scale.y));
			_fRadius = m_fRadius * fRadiusScale;
			float fHalf = Math.Max(0f, m_fHeight * fAxisScale * 0.5f - _fRadius);
			Vector3 v3Axis = transform.rotation * (m_iDirection == 0 ? Vector3.right : (m_iDirection == 1 ? Vector3.up : Vector3.forward));
			Vector3 v3Center = transform.TransformPoint(m_v3Center);
			_v3A = v3Center - v3Axis * fHalf;
			_v3B = v3Center + v3Axis * fHalf;
		}

		public override Bounds bounds
		{
			get
			{
				GetSegment(out Vector3 v3A, out Vector3 v3B, out float fRadius);
				Vector3 v3R = new Vector3(fRadius, fRadius, fRadius);
				Bounds b = new Bounds();
				b.SetMinMax(Vector3.Min(v3A, v3B) - v3R, Vector3.Max(v3A, v3B) + v3R);
				return b;
			}
		}

		public override Vector3 ClosestPoint(Vector3 _v3Position)
		{
			GetSegment(out Vector3 v3A, out Vector3 v3B, out float fRadius);
			Vector3 v3AB = v3B - v3A;
			float fT = v3AB.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(_v3Position - v3A, v3AB) / v3AB.sqrMagnitude) : 0f;
			Vector3 v3OnSegment = v3A + v3AB * fT;
			Vector3 v3Offset = _v3Position - v3OnSegment;
			return v3Offset.magnitude <= fRadius ? _v3Position : v3OnSegment + v3Offset.normalized * fRadius;
		}
	}

	/// <summary>A mesh collider, tested as the oriented box of its mesh's bounds.</summary>
	public class MeshCollider : Collider
	{
		private Mesh m_sharedMesh;
		private bool m_bConvex;

		public Mesh sharedMesh
		{
			get => m_sharedMesh;
			set => m_sharedMesh = value;
		}

		public bool convex
		{
			get => m_bConvex;
			set => m_bConvex = value;
		}

		private Bounds LocalBounds => m_sharedMesh != null ? m_sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);

		public override Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				return OrientedBounds(transform.TransformPoint(local.center), transform.rotation, Abs(Vector3.Scale(local.extents, transform.lossyScale)));
			}
		}

		public override Vector3 ClosestPoint(Vector3 _v3Position)
		{
			Bounds local = LocalBounds;
			return ClosestPointOnBox(transform.TransformPoint(local.center), transform.rotation, Abs(Vector3.Scale(local.extents, transform.lossyScale)), _v3Position);
		}
	}
}
