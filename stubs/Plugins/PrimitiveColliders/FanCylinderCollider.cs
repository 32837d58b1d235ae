// Stand-in for the Custom Primitive Colliders plug-in: FanCylinderCollider, a slice of a cylinder (a fan).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CustomPrimitiveColliders
{
	/// <summary>
	/// A fan: the part of an upright cylinder of radius fRadius and height fHeight (centred on the object) that lies
	/// within iAngle degrees around the object's forward, apex at the object's position. It is the mesh collider that
	/// holds its generated mesh (ReCreate sets the mesh), and the engine's physics tests it by the fan's exact shape
	/// through bounds and ClosestPoint. The object's scale stretches the fan.
	/// </summary>
	public class FanCylinderCollider : MeshCollider
	{
		private float m_fRadius = 1f;
		private float m_fHeight = 1f;
		private int m_iAngle = 90;
		private int m_iVertices = 16;

		public float fRadius => m_fRadius;

		public float fHeight => m_fHeight;

		public int iAngle => m_iAngle;

		public int iVertices => m_iVertices;

		/// <summary>Gives the fan a new shape and mesh.</summary>
		public void ReCreate(float _fRadius, float _fHeight, int _iAngle, int _iVertices)
		{
			m_fRadius = Mathf.Max(0f, _fRadius);
			m_fHeight = Mathf.Max(0f, _fHeight);
			m_iAngle = Mathf.Clamp(_iAngle, 1, 360);
			m_iVertices = Mathf.Max(2, _iVertices);
			sharedMesh = CreateMesh(m_fRadius, m_fHeight, m_iAngle, m_iVertices);
			convex = true;
		}

		/// <summary>
		/// A closed mesh of the fan: _iVertices points along the arc at the bottom (y = -height/2) and the top
		/// (y = +height/2), with the apex on the axis.
		/// </summary>
		public static Mesh CreateMesh(float _fRadius, float _fHeight, int _iAngle, int _iVertices)
		{
			int iArc = Mathf.Max(2, _iVertices);
			float fAngle = Mathf.Clamp(_iAngle, 1, 360);
			float fHalfHeight = _fHeight * 0.5f;
			List<Vector3> liVertices = new List<Vector3>
			{
				new Vector3(0f, -fHalfHeight, 0f),
				new Vector3(0f, fHalfHeight, 0f)
			};
			for (int i = 0; i < iArc; i++)
			{
				float fRad = (-fAngle * 0.5f + fAngle * i / (iArc - 1)) * Mathf.Deg2Rad;
				Vector3 v3Arc = new Vector3(Mathf.Sin(fRad), 0f, Mathf.Cos(fRad)) * _fRadius;
				liVertices.Add(v3Arc + Vector3.down * fHalfHeight);
				liVertices.Add(v3Arc + Vector3.up * fHalfHeight);
			}
			List<int> liTriangles = new List<int>();
			for (int i = 0; i < iArc - 1; i++)
			{
				int iBottom = 2 + i * 2;
				int iTop = iBottom + 1;
				int iNextBottom = iBottom + 2;
				int iNextTop = iBottom + 3;
				liTriangles.AddRange(new[] { 0, iNextBottom, iBottom });
				liTriangles.AddRange(new[] { 1, iTop, iNextTop });
				liTriangles.AddRange(new[] { iBottom, iNextBottom, iNextTop, iBottom, iNextTop, iTop });
			}
			if (fAngle < 360f)
			{
				int iLastBottom = 2 + (iArc - 1) * 2;
				liTriangles.AddRange(new[] { 0, 2, 3, 0, 3, 1 });
				liTriangles.AddRange(new[] { 0, 1, iLastBottom + 1, 0, iLastBottom + 1, iLastBottom });
			}
			Mesh mesh = new Mesh();
			mesh.name = "FanCylinder";
			mesh.vertices = liVertices.ToArray();
			mesh.triangles = liTriangles.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}

		/// <summary>The world box around the fan.</summary>
		public override Bounds bounds
		{
			get
			{
				Bounds local = LocalFanBounds();
				Vector3 v3Min = local.min;
				Vector3 v3Max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(v3Min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 v3Corner = new Vector3((i & 1) != 0 ? v3Max.x : v3Min.x, (i & 2) != 0 ? v3Max.y : v3Min.y, (i & 4) != 0 ? v3Max.z : v3Min.z);
					world.Encapsulate(transform.TransformPoint(v3Corner));
				}
				return world;
			}
		}

		/// <summary>The point of the fan nearest to _v3Position (found in the fan's own space); the position itself when inside.</summary>
		public override Vector3 ClosestPoint(Vector3 _v3Position)
		{
			Vector3 v3Local = transform.InverseTransformPoint(_v3Position);
			float fHalfHeight = m_fHeight * 0.5f;
			Vector2 v2Flat = ClosestPointOnSector(new Vector2(v3Local.x, v3Local.z));
			Vector3 v3Closest = new Vector3(v2Flat.x, Mathf.Clamp(v3Local.y, -fHalfHeight, fHalfHeight), v2Flat.y);
			if (v3Closest == v3Local)
			{
				return _v3Position;
			}
			return transform.TransformPoint(v3Closest);
		}

		/// <summary>The point of the flat sector (x, z; forward is +z) nearest to the point.</summary>
		private Vector2 ClosestPointOnSector(Vector2 _v2Point)
		{
			float fDistance = _v2Point.magnitude;
			float fHalfAngle = m_iAngle * 0.5f;
			bool bWithinAngle = m_iAngle >= 360 || fDistance < 1e-6f || Vector2.Angle(Vector2.up, _v2Point) <= fHalfAngle;
			if (bWithinAngle)
			{
				return fDistance <= m_fRadius ? _v2Point : _v2Point / fDistance * m_fRadius;
			}
			// Outside the angle: the nearest point lies on one of the two straight edges.
			Vector2 v2Left = EdgeEnd(-fHalfAngle);
			Vector2 v2Right = EdgeEnd(fHalfAngle);
			Vector2 v2OnLeft = ClosestOnSegment(v2Left, _v2Point);
			Vector2 v2OnRight = ClosestOnSegment(v2Right, _v2Point);
			return (v2OnLeft - _v2Point).sqrMagnitude <= (v2OnRight - _v2Point).sqrMagnitude ? v2OnLeft : v2OnRight;
		}

		private Vector2 EdgeEnd(float _fDegrees)
		{
			float fRad = _fDegrees * Mathf.Deg2Rad;
			return new Vector2(Mathf.Sin(fRad), Mathf.Cos(fRad)) * m_fRadius;
		}

		/// <summary>The point nearest to _v2Point on the segment from the apex to _v2End.</summary>
		private static Vector2 ClosestOnSegment(Vector2 _v2End, Vector2 _v2Point)
		{
			float fLengthSqr = _v2End.sqrMagnitude;
			if (fLengthSqr < 1e-12f)
			{
				return Vector2.zero;
			}
			float fT = Mathf.Clamp01(Vector2.Dot(_v2Point, _v2End) / fLengthSqr);
			return _v2End * fT;
		}

		/// <summary>The fan's box in its own space: the apex, the arc's ends and the arc's outermost points.</summary>
		private Bounds LocalFanBounds()
		{
			float fHalfHeight = m_fHeight * 0.5f;
			float fHalfAngle = m_iAngle * 0.5f;
			Vector2 v2Min = Vector2.zero;
			Vector2 v2Max = Vector2.zero;
			void Include(Vector2 _v2)
			{
				v2Min = Vector2.Min(v2Min, _v2);
				v2Max = Vector2.Max(v2Max, _v2);
			}
			Include(EdgeEnd(-fHalfAngle));
			Include(EdgeEnd(fHalfAngle));
			// The arc reaches the radius along each axis direction it sweeps over (0 forward, 90 right, 180 back).
			foreach (float fAxis in new[] { 0f, 90f, -90f, 180f })
			{
				if (Math.Abs(fAxis) <= fHalfAngle || (fAxis == 180f && fHalfAngle >= 180f))
				{
					Include(EdgeEnd(fAxis));
				}
			}
			Bounds local = new Bounds();
			local.SetMinMax(new Vector3(v2Min.x, -fHalfHeight, v2Min.y), new Vector3(v2Max.x, fHalfHeight, v2Max.y));
			return local;
		}
	}
}
