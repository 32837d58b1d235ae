// Stand-in for the Unity engine: Transform, an object's place in the hierarchy and in the world.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_liChildren = new List<Transform>();
		private Vector3 m_v3LocalPosition = Vector3.zero;
		private Quaternion m_qLocalRotation = Quaternion.identity;
		private Vector3 m_v3LocalScale = Vector3.one;

		// ---------------------------------------------------------------- hierarchy

		public Transform parent
		{
			get => m_parent;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount => m_liChildren.Count;

		public Transform GetChild(int _iIndex) => m_liChildren[_iIndex];

		/// <summary>
		/// Iterates over a snapshot of the child list, so children added, removed or reparented
		/// during a foreach don't change the loop; Unity's enumerator instead reads the live child
		/// list by index on each step.
		/// </summary>
		public IEnumerator GetEnumerator() => new List<Transform>(m_liChildren).GetEnumerator();

		public bool IsChildOf(Transform _parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (t == _parent)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The descendant at the '/'-separated path of child names.</summary>
		public Transform Find(string _strPath)
		{
			Transform t = this;
			foreach (string strPart in _strPath.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_liChildren)
				{
					if (child.name == strPart)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public void SetParent(Transform _parent) => SetParent(_parent, true);

		public void SetParent(Transform _parent, bool _bWorldPositionStays)
		{
			if (_parent == m_parent)
			{
				return;
			}
			Vector3 v3Position = position;
			Quaternion qRotation = rotation;
			Vector3 v3Scale = lossyScale;
			List<(GameObject, bool)> liBefore = EngineLoop.CaptureActiveStates(m_gameObject);
			if (m_parent != null)
			{
				m_parent.m_liChildren.Remove(this);
			}
			else if (_parent != null)
			{
				m_gameObject.m_sceneData = null;
			}
			if (_parent == null)
			{
				m_gameObject.m_sceneData = m_parent != null ? m_parent.root.m_gameObject.m_sceneData : m_gameObject.m_sceneData;
			}
			m_parent = _parent;
			if (_parent != null)
			{
				_parent.m_liChildren.Add(this);
			}
			if (_bWorldPositionStays)
			{
				position = v3Position;
				rotation = qRotation;
				Vector3 v3ParentScale = _parent != null ? _parent.lossyScale : Vector3.one;
				m_v3LocalScale = new Vector3(Div(v3Scale.x, v3ParentScale.x), Div(v3Scale.y, v3ParentScale.y), Div(v3Scale.z, v3ParentScale.z));
			}
			EngineLoop.ApplyActiveStateChanges(liBefore);
		}

		// ---------------------------------------------------------------- local values

		public Vector3 localPosition
		{
			get => m_v3LocalPosition;
			set
			{
				m_v3LocalPosition = value;
				}
		}

		public Quaternion localRotation
		{
			get => m_qLocalRotation;
			set
			{
				m_qLocalRotation = value;
				}
		}

		public Vector3 localScale
		{
			get => m_v3LocalScale;
			set
			{
				m_v3LocalScale = value;
				}
		}

		public Vector3 localEulerAngles
		{
			get => m_qLocalRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		// ---------------------------------------------------------------- world values

		public Vector3 position
		{
			get => m_parent == null ? m_v3LocalPosition : m_parent.TransformPoint(m_v3LocalPosition);
			set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_parent == null ? m_qLocalRotation : m_parent.rotation * m_qLocalRotation;
			set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		/// <summary>
		/// Multiplies the local scales axis by axis and ignores every rotation in the chain, unlike
		/// Unity, whose lossy scale comes from the world matrix and so differs under rotated,
		/// non-uniformly scaled parents.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				if (m_parent == null)
				{
					return m_v3LocalScale;
				}
				Vector3 v3Parent = m_parent.lossyScale;
				return new Vector3(v3Parent.x * m_v3LocalScale.x, v3Parent.y * m_v3LocalScale.y, v3Parent.z * m_v3LocalScale.z);
			}
		}

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation(value);
		}

		public Vector3 right => rotation * Vector3.right;

		public Vector3 up => rotation * Vector3.up;

		/// <summary>
		/// Built from the stub's position, rotation and lossy scale, so it shows no skew from a
		/// rotated child under a non-uniformly scaled parent, unlike Unity's matrix, which composes
		/// the full parent chain.
		/// </summary>
		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		public void SetPositionAndRotation(Vector3 _v3Position, Quaternion _qRotation)
		{
			position = _v3Position;
			rotation = _qRotation;
		}

		// ---------------------------------------------------------------- conversions

		public Vector3 TransformPoint(Vector3 _v3Point)
		{
			Vector3 v3 = m_v3LocalPosition + m_qLocalRotation * new Vector3(_v3Point.x * m_v3LocalScale.x, _v3Point.y * m_v3LocalScale.y, _v3Point.z * m_v3LocalScale.z);
			return m_parent == null ? v3 : m_parent.TransformPoint(v3);
		}

		public Vector3 TransformPoint(float _fX, float _fY, float _fZ) => TransformPoint(new Vector3(_fX, _fY, _fZ));

		public Vector3 InverseTransformPoint(Vector3 _v3Point)
		{
			Vector3 v3 = m_parent == null ? _v3Point : m_parent.InverseTransformPoint(_v3Point);
			v3 = Quaternion.Inverse(m_qLocalRotation) * (v3 - m_v3LocalPosition);
			return new Vector3(Div(v3.x, m_v3LocalScale.x), Div(v3.y, m_v3LocalScale.y), Div(v3.z, m_v3LocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 _v3Direction) => rotation * _v3Direction;

		public Vector3 InverseTransformDirection(Vector3 _v3Direction) => Quaternion.Inverse(rotation) * _v3Direction;

		public Vector3 TransformVector(Vector3 _v3Vector) => TransformPoint(_v3Vector) - TransformPoint(Vector3.zero);

		// ---------------------------------------------------------------- turning

		/// <summary>Turns by the angle about the axis, in the transform's own space.</summary>
		public void Rotate(Vector3 _v3Axis, float _fAngle) => localRotation = localRotation * Quaternion.AngleAxis(_fAngle, _v3Axis);

		public void LookAt(Transform _target) => LookAt(_target.position, Vector3.up);

		public void LookAt(Vector3 _v3WorldPosition) => LookAt(_v3WorldPosition, Vector3.up);

		public void LookAt(Vector3 _v3WorldPosition, Vector3 _v3WorldUp)
		{
			Vector3 v3Direction = _v3WorldPosition - position;
			if (v3Direction.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(v3Direction, _v3WorldUp);
			}
		}

		private static float Div(float _fA, float _fB) => _fB == 0f ? 0f : _fA / _fB;
	}
}
