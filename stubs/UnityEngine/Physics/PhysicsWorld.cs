// Stand-in for the Unity engine: the physics scene - shape tests, the fixed step and the trigger/collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Shapes are tested through Collider.bounds and Collider.ClosestPoint only: distances by closest points (alternating
	/// between two shapes), casts by stepping along the direction by the distance left (sphere tracing).
	/// </summary>
	internal static class PhysicsWorld
	{
		internal enum ShapeKind
		{
			Point,
			Sphere,
			Box,
		}

		/// <summary>The moving shape of a query: a point (ray), a sphere or an oriented box.</summary>
		internal struct CastShape
		{
			internal ShapeKind m_eKind;
			internal float m_fRadius;
			internal Vector3 m_v3HalfExtents;
			internal Quaternion m_qRotation;

			internal static CastShape Point => new CastShape { m_eKind = ShapeKind.Point, m_qRotation = Quaternion.identity };

			internal static CastShape Sphere(float _fRadius) => new CastShape { m_eKind = ShapeKind.Sphere, m_fRadius = _fRadius, m_qRotation = Quaternion.identity };

			internal static CastShape Box(Vector3 _v3HalfExtents, Quaternion _qRotation) => new CastShape { m_eKind = ShapeKind.Box, m_v3HalfExtents = _v3HalfExtents, m_qRotation = _qRotation };

			internal Vector3 Extents => m_eKind == ShapeKind.Box
				? Collider.OrientedBounds(Vector3.zero, m_qRotation, m_v3HalfExtents).extents
				: new Vector3(m_fRadius, m_fRadius, m_fRadius);
		}

		private const float c_fHitEpsilon = 1e-4f;
		private const float c_fSkin = 0.005f;
		private const float c_fContactOffset = 0.01f;
		private const float c_fContactProbe = 0.05f;
		private const int c_iMaxSteps = 256;

		private static readonly List<Collider> s_liColliders = new List<Collider>();
		private static readonly List<Rigidbody> s_liBodies = new List<Rigidbody>();
		private static Dictionary<(int, int), (Collider a, Collider b, bool bTrigger)> s_dictContacts = new Dictionary<(int, int), (Collider, Collider, bool)>();
		private static readonly HashSet<(int, int)> s_hashIgnoredLayerPairs = new HashSet<(int, int)>();

		internal static void IgnoreLayerCollision(int _iLayer1, int _iLayer2, bool _bIgnore)
		{
			(int, int) pair = (Math.Min(_iLayer1, _iLayer2), Math.Max(_iLayer1, _iLayer2));
			if (_bIgnore)
			{
				s_hashIgnoredLayerPairs.Add(pair);
			}
			else
			{
				s_hashIgnoredLayerPairs.Remove(pair);
			}
		}

		internal static bool bIgnoresLayerCollision(int _iLayer1, int _iLayer2)
		{
			return s_hashIgnoredLayerPairs.Contains((Math.Min(_iLayer1, _iLayer2), Math.Max(_iLayer1, _iLayer2)));
		}

		internal static void OnComponentAdded(Component _c)
		{
			if (_c is Collider collider)
			{
				s_liColliders.Add(collider);
			}
			else if (_c is Rigidbody body)
			{
				s_liBodies.Add(body);
			}
		}

		internal static void OnComponentRemoved(Component _c)
		{
			if (_c is Collider collider)
			{
				s_liColliders.Remove(collider);
			}
			else if (_c is Rigidbody body)
			{
				s_liBodies.Remove(body);
			}
		}

		internal static void ResetWorld()
		{
			s_liColliders.Clear();
			s_liBodies.Clear();
			s_dictContacts.Clear();
			s_hashIgnoredLayerPairs.Clear();
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			Physics.queriesHitTriggers = true;
		}

		// ---------------------------------------------------------------- queries

		internal static bool Passes(Collider _c, int _iMask, QueryTriggerInteraction _eTriggers)
		{
			if (!_c.IsLive || ((1 << _c.gameObject.layer) & _iMask) == 0)
			{
				return false;
			}
			return !_c.isTrigger || _eTriggers == QueryTriggerInteraction.Collide || (_eTriggers == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
		}

		internal static List<Collider> LiveColliders(int _iMask, QueryTriggerInteraction _eTriggers)
		{
			List<Collider> li = new List<Collider>();
			foreach (Collider c in s_liColliders)
			{
				if (Passes(c, _iMask, _eTriggers))
				{
					li.Add(c);
				}
			}
			return li;
		}

		/// <summary>All hits of the cast, nearest first.</summary>
		internal static List<RaycastHit> CastAll(CastShape _shape, Vector3 _v3Origin, Vector3 _v3Direction, float _fMaxDistance, int _iMask, QueryTriggerInteraction _eTriggers)
		{
			List<RaycastHit> liHits = new List<RaycastHit>();
			Vector3 v3Direction = _v3Direction.normalized;
			if (v3Direction.sqrMagnitude == 0f)
			{
				return liHits;
			}
			foreach (Collider c in LiveColliders(_iMask, _eTriggers))
			{
				bool bHit = _shape.m_eKind == ShapeKind.Point
					? c.Raycast(new Ray(_v3Origin, v3Direction), out RaycastHit hit, _fMaxDistance)
					: CastAgainst(c, _shape, _v3Origin, v3Direction, _fMaxDistance, _shape.m_eKind != ShapeKind.Point, out hit);
				if (bHit)
				{
					liHits.Add(hit);
				}
			}
			liHits.Sort((_a, _b) => _a.distance.CompareTo(_b.distance));
			return liHits;
		}

		/// <summary>Casts the shape from _v3Origin along the unit _v3Direction against one collider. A shape that overlaps the
		/// collider at the start is reported at distance 0 with point zero when _bReportStartOverlap, else not at all.</summary>
		internal static bool CastAgainst(Collider _c, CastShape _shape, Vector3 _v3Origin, Vector3 _v3Direction, float _fMaxDistance, bool _bReportStartOverlap, out RaycastHit _hit)
		{
			_hit = default;
			Bounds bounds = _c.bounds;
			bounds.extents += _shape.Extents + new Vector3(c_fHitEpsilon, c_fHitEpsilon, c_fHitEpsilon);
			if (!RayBox(bounds, _v3Origin, _v3Direction, out float fEnter, out float fExit) || fExit < 0f || fEnter > _fMaxDistance)
			{
				return false;
			}
			float fDistance = Distance(_shape, _v3Origin, _c, out _, out _);
			if (fDistance <= c_fHitEpsilon)
			{
				if (!_bReportStartOverlap)
				{
					return false;
				}
				_hit = new RaycastHit { m_collider = _c, point = Vector3.zero, normal = -_v3Direction, distance = 0f };
				return true;
			}
			Vector3 v3Previous = _v3Origin;
			float fT = Math.Max(fDistance, fEnter);
			for (int i = 0; i < c_iMaxSteps; i++)
			{
				if (fT > _fMaxDistance || fT > fExit)
				{
					return false;
				}
				Vector3 v3Position = _v3Origin + _v3Direction * fT;
				fDistance = Distance(_shape, v3Position, _c, out _, out Vector3 v3OnCollider);
				if (fDistance <= c_fHitEpsilon)
				{
					Vector3 v3Normal = v3Previous - _c.ClosestPoint(v3Previous);
					_hit = new RaycastHit
					{
						m_collider = _c,
						point = v3OnCollider,
						normal = v3Normal.sqrMagnitude > 0f ? v3Normal.normalized : -_v3Direction,
						distance = fT,
					};
					return true;
				}
				v3Previous = v3Position;
				fT += fDistance;
			}
			return false;
		}

		/// <summary>The gap between the shape at _v3Center and the collider (0 or less when they overlap).</summary>
		internal static float Distance(CastShape _shape, Vector3 _v3Center, Collider _c, out Vector3 _v3OnShape, out Vector3 _v3OnCollider)
		{
			if (_shape.m_eKind != ShapeKind.Box)
			{
				_v3OnCollider = _c.ClosestPoint(_v3Center);
				Vector3 v3Offset = _v3OnCollider - _v3Center;
				float fGap = v3Offset.magnitude;
				_v3OnShape = fGap > 0f ? _v3Center + v3Offset * (Math.Min(_shape.m_fRadius, fGap) / fGap) : _v3Center;
				return fGap - _shape.m_fRadius;
			}
			Vector3 v3Center = _v3Center;
			return Alternate(_p => Collider.ClosestPointOnBox(v3Center, _shape.m_qRotation, _shape.m_v3HalfExtents, _p), _v3Center, _c.ClosestPoint, out _v3OnShape, out _v3OnCollider);
		}

		/// <summary>The gap between two colliders, _a displaced by _v3Offset (0 when they overlap).</summary>
		internal static float Distance(Collider _a, Vector3 _v3Offset, Collider _b, out Vector3 _v3OnA, out Vector3 _v3OnB)
		{
			return Alternate(_p => _a.ClosestPoint(_p - _v3Offset) + _v3Offset, _a.bounds.center + _v3Offset, _b.ClosestPoint, out _v3OnA, out _v3OnB);
		}

		/// <summary>Closest points of two convex shapes by projecting back and forth from a point of the first.</summary>
		private static float Alternate(Func<Vector3, Vector3> _closestA, Vector3 _v3Start, Func<Vector3, Vector3> _closestB, out Vector3 _v3OnA, out Vector3 _v3OnB)
		{
			Vector3 v3A = _closestA(_v3Start);
			Vector3 v3B = _closestB(v3A);
			for (int i = 0; i < 32; i++)
			{
				if ((v3A - v3B).sqrMagnitude < 1e-10f)
				{
					break;
				}
				Vector3 v3NextA = _closestA(v3B);
				Vector3 v3NextB = _closestB(v3NextA);
				bool bSettled = (v3NextA - v3A).sqrMagnitude < 1e-12f && (v3NextB - v3B).sqrMagnitude < 1e-12f;
				v3A = v3NextA;
				v3B = v3NextB;
				if (bSettled)
				{
					break;
				}
			}
			_v3OnA = v3A;
			_v3OnB = v3B;
			return (v3A - v3B).magnitude;
		}

		/// <summary>Where a line enters and leaves a box (fEnter is negative when the origin is inside).</summary>
		private static bool RayBox(Bounds _bounds, Vector3 _v3Origin, Vector3 _v3Direction, out float _fEnter, out float _fExit)
		{
			_fEnter = float.NegativeInfinity;
			_fExit = float.PositiveInfinity;
			Vector3 v3Min = _bounds.min;
			Vector3 v3Max = _bounds.max;
			for (int i = 0; i < 3; i++)
			{
				float fOrigin = i == 0 ? _v3Origin.x : (i == 1 ? _v3Origin.y : _v3Origin.z);
				float fDir = i == 0 ? _v3Direction.x : (i == 1 ? _v3Direction.y : _v3Direction.z);
				float fMin = i == 0 ? v3Min.x : (i == 1 ? v3Min.y : v3Min.z);
				float fMax = i == 0 ? v3Max.x : (i == 1 ? v3Max.y : v3Max.z);
				if (Math.Abs(fDir) < 1e-12f)
				{
					if (fOrigin < fMin || fOrigin > fMax)
					{
						return false;
					}
					continue;
				}
				float fT1 = (fMin - fOrigin) / fDir;
				float fT2 = (fMax - fOrigin) / fDir;
				_fEnter = Math.Max(_fEnter, Math.Min(fT1, fT2));
				_fExit = Math.Min(_fExit, Math.Max(fT1, fT2));
			}
			return _fEnter <= _fExit;
		}

		// ---------------------------------------------------------------- the fixed step

		internal static void Simulate(float _fDeltaTime)
		{
			foreach (Rigidbody body in s_liBodies.ToArray())
			{
				if (body.m_bDestroyed || !body.gameObject.activeInHierarchy)
				{
					continue;
				}
				body.Integrate(_fDeltaTime, Physics.gravity);
				if (!body.isKinematic)
				{
					Move(body, body.velocity * _fDeltaTime);
				}
			}
			UpdateContacts();
		}

		/// <summary>Moves a dynamic body, stopping its solid colliders at the first solid collider in the way and taking the
		/// velocity into that surface away; the rest of the move goes on along that surface, so a body slides along what it
		/// touches. A collider it already overlaps stops only a move deeper into it.</summary>
		private static void Move(Rigidbody _body, Vector3 _v3Displacement)
		{
			for (int iPass = 0; iPass < 3; iPass++)
			{
				float fLength = _v3Displacement.magnitude;
				if (fLength <= 0f)
				{
					return;
				}
				Vector3 v3Direction = _v3Displacement / fLength;
				float fAllowed = fLength;
				Vector3 v3Normal = Vector3.zero;
				float fFriction = 0f;
				foreach (Collider own in s_liColliders)
				{
					if (own.isTrigger || !own.IsLive || own.attachedRigidbody != _body)
					{
						continue;
					}
					Bounds swept = own.bounds;
					swept.Encapsulate(new Bounds(swept.center + _v3Displacement, swept.size));
					foreach (Collider other in s_liColliders)
					{
						if (other.isTrigger || !other.IsLive || other.attachedRigidbody == _body || !swept.Intersects(other.bounds)
							|| bIgnoresLayerCollision(own.gameObject.layer, other.gameObject.layer))
						{
							continue;
						}
						if (SweepCollider(own, other, v3Direction, fAllowed, out float fHit, out Vector3 v3HitNormal))
						{
							fAllowed = fHit;
							v3Normal = v3HitNormal;
							fFriction = (fDynamicFriction(own) + fDynamicFriction(other)) * 0.5f;
						}
					}
				}
				_body.transform.position += v3Direction * fAllowed;
				if (v3Normal == Vector3.zero)
				{
					return;
				}
				float fInto = Vector3.Dot(_body.velocity, v3Normal);
				if (fInto < 0f)
				{
					// Friction takes from the speed along the surface the speed into it times the friction (averaged).
					_body.velocity = Vector3.MoveTowards(_body.velocity - v3Normal * fInto, Vector3.zero, -fInto * fFriction);
				}
				_v3Displacement = Vector3.ProjectOnPlane(v3Direction * (fLength - fAllowed), v3Normal);
			}
		}

		private static float fDynamicFriction(Collider _c) => _c.sharedMaterial != null ? _c.sharedMaterial.dynamicFriction : 0.6f;

		/// <summary>Where along the unit _v3Direction (up to _fMax) _own comes to rest against _other, and the normal of
		/// _other's surface there. Only a move into the surface is stopped, one into a collider it overlaps at once.</summary>
		private static bool SweepCollider(Collider _own, Collider _other, Vector3 _v3Direction, float _fMax, out float _fHit, out Vector3 _v3Normal)
		{
			_fHit = 0f;
			_v3Normal = Vector3.zero;
			float fGap = Distance(_own, Vector3.zero, _other, out Vector3 v3OnOwn, out Vector3 v3OnOther);
			float fT = 0f;
			for (int i = 0; i < 64; i++)
			{
				if (fGap <= c_fSkin)
				{
					Vector3 v3Normal = v3OnOwn - v3OnOther;
					if (fGap <= c_fHitEpsilon)
					{
						// Overlapping: the way out is from _other's surface to the centre; with the centre inside, none is known.
						Vector3 v3Center = _own.bounds.center + _v3Direction * fT;
						v3Normal = v3Center - _other.ClosestPoint(v3Center);
						if (v3Normal.sqrMagnitude < 1e-10f)
						{
							return false;
						}
					}
					else
					{
						// The closest points of two faces this near differ by little more than rounding, so the normal is
						// taken from a point a few centimetres out: off a face it is the face's normal.
						Vector3 v3Probe = v3OnOther + v3Normal.normalized * c_fContactProbe;
						Vector3 v3FaceNormal = v3Probe - _other.ClosestPoint(v3Probe);
						v3Normal = v3FaceNormal.sqrMagnitude > 1e-10f ? v3FaceNormal : v3Normal;
					}
					_v3Normal = v3Normal.normalized;
					_fHit = Math.Max(0f, fT - (c_fSkin - fGap));
					// A surface the shape rests on stops only a move into it, not one along or away from it.
					return Vector3.Dot(_v3Direction, _v3Normal) < -c_fHitEpsilon;
				}
				fT += (fGap - c_fSkin * 0.5f) * 0.9f;
				if (fT >= _fMax)
				{
					return false;
				}
				fGap = Distance(_own, _v3Direction * fT, _other, out v3OnOwn, out v3OnOther);
			}
			return false;
		}

		/// <summary>Finds the touching pairs and sends OnTrigger/OnCollision Enter, Stay and Exit.</summary>
		private static void UpdateContacts()
		{
			List<Collider> liLive = new List<Collider>();
			List<Bounds> liBounds = new List<Bounds>();
			List<Rigidbody> liBodies = new List<Rigidbody>();
			foreach (Collider c in s_liColliders)
			{
				if (c.IsLive)
				{
					liLive.Add(c);
					Bounds b = c.bounds;
					b.extents += new Vector3(c_fContactOffset, c_fContactOffset, c_fContactOffset);
					liBounds.Add(b);
					liBodies.Add(c.attachedRigidbody);
				}
			}
			Dictionary<(int, int), (Collider a, Collider b, bool bTrigger)> dictCurrent = new Dictionary<(int, int), (Collider, Collider, bool)>();
			List<(Collider a, Collider b, bool bTrigger, bool bEnter, Vector3 v3OnA, Vector3 v3OnB, float fGap)> liEvents = new List<(Collider, Collider, bool, bool, Vector3, Vector3, float)>();
			for (int i = 0; i < liLive.Count; i++)
			{
				for (int j = i + 1; j < liLive.Count; j++)
				{
					Collider a = liLive[i];
					Collider b = liLive[j];
					Rigidbody bodyA = liBodies[i];
					Rigidbody bodyB = liBodies[j];
					if ((bodyA == null && bodyB == null) || (bodyA != null && bodyA == bodyB) || !liBounds[i].Intersects(liBounds[j])
						|| bIgnoresLayerCollision(a.gameObject.layer, b.gameObject.layer))
					{
						continue;
					}
					bool bTrigger = a.isTrigger || b.isTrigger;
					if (!bTrigger && !((bodyA != null && !bodyA.isKinematic) || (bodyB != null && !bodyB.isKinematic)))
					{
						continue;
					}
					float fGap = Distance(a, Vector3.zero, b, out Vector3 v3OnA, out Vector3 v3OnB);
					if (fGap > c_fContactOffset + c_fHitEpsilon)
					{
						continue;
					}
					(int, int) key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
					dictCurrent[key] = (a, b, bTrigger);
					liEvents.Add((a, b, bTrigger, !s_dictContacts.ContainsKey(key) || s_dictContacts[key].bTrigger != bTrigger, v3OnA, v3OnB, fGap));
				}
			}
			Dictionary<(int, int), (Collider a, Collider b, bool bTrigger)> dictPrevious = s_dictContacts;
			s_dictContacts = dictCurrent;

			foreach ((Collider a, Collider b, bool bTrigger, bool bEnter, Vector3 v3OnA, Vector3 v3OnB, float fGap) in liEvents)
			{
				if (bTrigger)
				{
					SendTrigger(a, b, bEnter ? 0 : 1);
					SendTrigger(b, a, bEnter ? 0 : 1);
				}
				else
				{
					SendCollision(a, b, v3OnA, v3OnB, fGap, bEnter ? 0 : 1);
					SendCollision(b, a, v3OnB, v3OnA, fGap, bEnter ? 0 : 1);
				}
			}
			foreach (KeyValuePair<(int, int), (Collider a, Collider b, bool bTrigger)> pair in dictPrevious)
			{
				(Collider a, Collider b, bool bTrigger) = pair.Value;
				if (dictCurrent.ContainsKey(pair.Key) || !a.IsLive || !b.IsLive)
				{
					continue;
				}
				if (bTrigger)
				{
					SendTrigger(a, b, 2);
					SendTrigger(b, a, 2);
				}
				else
				{
					Distance(a, Vector3.zero, b, out Vector3 v3OnA, out Vector3 v3OnB);
					SendCollision(a, b, v3OnA, v3OnB, 0f, 2);
					SendCollision(b, a, v3OnB, v3OnA, 0f, 2);
				}
			}
		}

		/// <summary>The objects that hear about a collider's contacts: its own and its rigidbody's.</summary>
		private static IEnumerable<MonoBehaviour> Listeners(Collider _c)
		{
			GameObject go = _c.gameObject;
			Rigidbody body = _c.attachedRigidbody;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				yield return mb;
			}
			if (body != null && body.gameObject != go)
			{
				foreach (MonoBehaviour mb in body.gameObject.GetComponents<MonoBehaviour>())
				{
					yield return mb;
				}
			}
		}

		/// <summary>_iPhase: 0 Enter, 1 Stay, 2 Exit.</summary>
		private static void SendTrigger(Collider _self, Collider _other, int _iPhase)
		{
			foreach (MonoBehaviour mb in Listeners(_self))
			{
				if (mb.m_bDestroyed || !mb.gameObject.activeInHierarchy)
				{
					continue;
				}
				EngineLoop.Messages messages = EngineLoop.GetMessages(mb.GetType());
				EngineLoop.Call(mb, _iPhase == 0 ? messages.OnTriggerEnter : (_iPhase == 1 ? messages.OnTriggerStay : messages.OnTriggerExit), _other);
			}
		}

		private static void SendCollision(Collider _self, Collider _other, Vector3 _v3OnSelf, Vector3 _v3OnOther, float _fGap, int _iPhase)
		{
			Collision collision = null;
			foreach (MonoBehaviour mb in Listeners(_self))
			{
				if (mb.m_bDestroyed || !mb.gameObject.activeInHierarchy)
				{
					continue;
				}
				EngineLoop.Messages messages = EngineLoop.GetMessages(mb.GetType());
				System.Reflection.MethodInfo method = _iPhase == 0 ? messages.OnCollisionEnter : (_iPhase == 1 ? messages.OnCollisionStay : messages.OnCollisionExit);
				if (method == null)
				{
					continue;
				}
				if (collision == null)
				{
					Rigidbody selfBody = _self.attachedRigidbody;
					Rigidbody otherBody = _other.attachedRigidbody;
					Vector3 v3Relative = (otherBody != null ? otherBody.velocity : Vector3.zero) - (selfBody != null ? selfBody.velocity : Vector3.zero);
					Vector3 v3SelfCenter = _self.bounds.center;
					Vector3 v3Normal = v3SelfCenter - _other.ClosestPoint(v3SelfCenter);
					if (v3Normal.sqrMagnitude < 1e-10f)
					{
						v3Normal = _v3OnSelf - _v3OnOther;
					}
					if (v3Normal.sqrMagnitude < 1e-10f)
					{
						v3Normal = v3SelfCenter - _other.bounds.center;
					}
					v3Normal = v3Normal.sqrMagnitude > 0f ? v3Normal.normalized : Vector3.up;
					ContactPoint[] arContacts = _iPhase == 2
						? new ContactPoint[0]
						: new[] { new ContactPoint((_v3OnSelf + _v3OnOther) * 0.5f, v3Normal, _self, _other, _fGap) };
					collision = new Collision(_other, v3Relative, arContacts);
				}
				EngineLoop.Call(mb, method, collision);
			}
		}
	}
}
