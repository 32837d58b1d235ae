// Stand-in for the Unity engine: RaycastHit, what a ray or shape cast found.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_collider;

		public Collider collider => m_collider;

		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Transform transform => m_collider != null ? m_collider.transform : null;

		public Rigidbody rigidbody => m_collider != null ? m_collider.attachedRigidbody : null;
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2,
	}
}
