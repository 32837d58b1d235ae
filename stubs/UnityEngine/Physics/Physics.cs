// Stand-in for the Unity engine: Physics, the queries against the colliders of the active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		/// <summary>While false, the frame runner skips the physics step.</summary>
		public static bool autoSimulation { get; set; } = true;

		public static bool queriesHitTriggers { get; set; } = true;

		/// <summary>The layer collision matrix: colliders on an ignored pair of layers neither touch nor trigger.</summary>
		public static void IgnoreLayerCollision(int _iLayer1, int _iLayer2, bool _bIgnore = true) => PhysicsWorld.IgnoreLayerCollision(_iLayer1, _iLayer2, _bIgnore);

		public static bool GetIgnoreLayerCollision(int _iLayer1, int _iLayer2) => PhysicsWorld.bIgnoresLayerCollision(_iLayer1, _iLayer2);

		// ---------------------------------------------------------------- rays

		public static bool Raycast(Vector3 _v3Origin, Vector3 _v3Direction, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Raycast(_v3Origin, _v3Direction, out _, _fMaxDistance, _iLayerMask, _eTriggers);

		public static bool Raycast(Vector3 _v3Origin, Vector3 _v3Direction, out RaycastHit _hitInfo, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
		{
			// Every live collider is tested through its own Raycast, so a mesh collider is hit on
			// the box of its mesh bounds, not on its triangles as in Unity.
			List<RaycastHit> liHits = PhysicsWorld.CastAll(PhysicsWorld.CastShape.Point, _v3Origin, _v3Direction, _fMaxDistance, _iLayerMask, _eTriggers);
			_hitInfo = liHits.Count > 0 ? liHits[0] : default;
			return liHits.Count > 0;
		}

		public static bool Raycast(Ray _ray, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Raycast(_ray.origin, _ray.direction, out _, _fMaxDistance, _iLayerMask, _eTriggers);

		public static bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Raycast(_ray.origin, _ray.direction, out _hitInfo, _fMaxDistance, _iLayerMask, _eTriggers);

		/// <summary>
		/// Hits are filled nearest first, here and in the shape casts below; Unity leaves the order
		/// of NonAlloc results undefined.
		/// </summary>
		public static int RaycastNonAlloc(Vector3 _v3Origin, Vector3 _v3Direction, RaycastHit[] _arResults, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Fill(PhysicsWorld.CastAll(PhysicsWorld.CastShape.Point, _v3Origin, _v3Direction, _fMaxDistance, _iLayerMask, _eTriggers), _arResults);

		// ---------------------------------------------------------------- shape casts

		public static int SphereCastNonAlloc(Vector3 _v3Origin, float _fRadius, Vector3 _v3Direction, RaycastHit[] _arResults, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Fill(PhysicsWorld.CastAll(PhysicsWorld.CastShape.Sphere(_fRadius), _v3Origin, _v3Direction, _fMaxDistance, _iLayerMask, _eTriggers), _arResults);

		public static int BoxCastNonAlloc(Vector3 _v3Center, Vector3 _v3HalfExtents, Vector3 _v3Direction, RaycastHit[] _arResults, Quaternion _qOrientation, float _fMaxDistance = Mathf.Infinity, int _iLayerMask = DefaultRaycastLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Fill(PhysicsWorld.CastAll(PhysicsWorld.CastShape.Box(_v3HalfExtents, _qOrientation), _v3Center, _v3Direction, _fMaxDistance, _iLayerMask, _eTriggers), _arResults);

		// ---------------------------------------------------------------- overlaps

		public static Collider[] OverlapSphere(Vector3 _v3Position, float _fRadius, int _iLayerMask = AllLayers, QueryTriggerInteraction _eTriggers = QueryTriggerInteraction.UseGlobal)
			=> Overlap(PhysicsWorld.CastShape.Sphere(_fRadius), _v3Position, _iLayerMask, _eTriggers).ToArray();

		private static List<Collider> Overlap(PhysicsWorld.CastShape _shape, Vector3 _v3Center, int _iLayerMask, QueryTriggerInteraction _eTriggers)
		{
			List<Collider> li = new List<Collider>();
			Bounds query = new Bounds(_v3Center, _shape.Extents * 2f);
			foreach (Collider c in PhysicsWorld.LiveColliders(_iLayerMask, _eTriggers))
			{
				if (query.Intersects(c.bounds) && PhysicsWorld.Distance(_shape, _v3Center, c, out _, out _) <= 1e-4f)
				{
					li.Add(c);
				}
			}
			return li;
		}

		// ---------------------------------------------------------------- points

		/// <summary>The point of _collider nearest to _v3Point, as if the collider stood at _v3Position with _qRotation.</summary>
		public static Vector3 ClosestPoint(Vector3 _v3Point, Collider _collider, Vector3 _v3Position, Quaternion _qRotation)
		{
			Transform t = _collider.transform;
			Quaternion qToCurrent = t.rotation * Quaternion.Inverse(_qRotation);
			Vector3 v3AtCurrent = t.position + qToCurrent * (_v3Point - _v3Position);
			Vector3 v3Closest = _collider.ClosestPoint(v3AtCurrent);
			return _v3Position + Quaternion.Inverse(qToCurrent) * (v3Closest - t.position);
		}

		private static int Fill<T>(List<T> _liFound, T[] _arResults)
		{
			int iCount = Math.Min(_liFound.Count, _arResults.Length);
			for (int i = 0; i < iCount; i++)
			{
				_arResults[i] = _liFound[i];
			}
			return iCount;
		}
	}
}
