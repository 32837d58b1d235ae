// Stand-in for the Unity engine: Collision and ContactPoint, what an OnCollision message receives.
namespace UnityEngine
{
	public struct ContactPoint
	{
		internal ContactPoint(Vector3 _v3Point, Vector3 _v3Normal, Collider _this, Collider _other, float _fSeparation)
		{
			point = _v3Point;
			normal = _v3Normal;
			thisCollider = _this;
			otherCollider = _other;
			separation = _fSeparation;
		}

		public Vector3 point { get; }

		public Vector3 normal { get; }

		public Collider thisCollider { get; }

		public Collider otherCollider { get; }

		public float separation { get; }
	}

	public class Collision
	{
		private readonly ContactPoint[] m_arContacts;

		internal Collision(Collider _other, Vector3 _v3RelativeVelocity, ContactPoint[] _arContacts)
		{
			collider = _other;
			relativeVelocity = _v3RelativeVelocity;
			m_arContacts = _arContacts;
		}

		/// <summary>The other collider.</summary>
		public Collider collider { get; }

		public Rigidbody rigidbody => collider.attachedRigidbody;

		/// <summary>
		/// Unity returns the hit rigidbody's object here and in transform when there is one; this
		/// stub always uses the collider's.
		/// </summary>
		public GameObject gameObject => collider.gameObject;

		public Transform transform => collider.transform;

		public Vector3 relativeVelocity { get; }

		public int contactCount => m_arContacts.Length;

		public ContactPoint[] contacts => (ContactPoint[])m_arContacts.Clone();

		public ContactPoint GetContact(int _iIndex) => m_arContacts[_iIndex];
	}
}
