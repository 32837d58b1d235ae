/*
 * Sphere-shaped ability area that sets a sphere collider's radius and can change it from m_fRadius
 * to m_fEndRadius over m_fRadiusChangeDuration seconds as OnUpdate receives the area's lifetime.
 * ModifySphereCollider caches the collider and must run before OnUpdate or bHasReachedEndRadius.
 */
namespace ELLEDEX.AbilityArea
{
	[UnityEngine.Scripting.APIUpdating.MovedFromAttribute(true, null, "Assembly-CSharp", null)]
	public class SphereAbilityArea : AbilityAreaShape
	{
		public float m_fRadius = 0.5f;
				
		public bool m_bChangeRadiusOverTime;

		public float m_fEndRadius = 0.5f;
		public float m_fRadiusChangeDuration = 1f;

		[UnityEngine.SerializeField, UnityEngine.HideInInspector]
		private bool m_bShowChangeRadiusOverTime;

		private UnityEngine.SphereCollider m_sphereCollider;
		private float fEndRadiusReachedInPercentage;

		/// <summary>
		/// With radius change over time the real radius is the collider's current one, once the
		/// shape has a collider.
		/// </summary>
		public override float fGetRadius()
		{
			if (m_bChangeRadiusOverTime && m_sphereCollider != null)
				return m_sphereCollider.radius;
			else
				return m_fRadius;
		}
		public override void ModifySphereCollider(UnityEngine.SphereCollider _sphereCollider)
		{
			m_sphereCollider = _sphereCollider;
			m_sphereCollider.radius = m_fRadius;
		}

		/// <summary>
		/// The gizmo shows the configured starting radius, not the collider's current one.
		/// </summary>
		protected override void DrawGizmo(UnityEngine.Vector3 _v3TargetPosition, UnityEngine.Quaternion _rotation)
		{
			UnityEngine.Gizmos.DrawWireSphere(_v3TargetPosition, m_fRadius);
		}

		public override AbilityAreaShape GetCopy()
		{
			return new SphereAbilityArea()
			{
				m_fRadius = m_fRadius,
				m_bChangeRadiusOverTime = m_bChangeRadiusOverTime,
				m_fEndRadius = m_fEndRadius,
				m_fRadiusChangeDuration = m_fRadiusChangeDuration
			};
		}

		/// <summary>
		/// Example: radius 0.5, end 2, duration 1, lifetime 0.25 gives progress 0.25 and radius
		/// 0.875; Mathf.Lerp clamps progress above 1 to the end radius. Updates stop once the
		/// collider radius compares exactly equal to the end radius.
		/// </summary>
		public override void OnUpdate(float _fAreaLifeTime)
		{
			if (!m_bChangeRadiusOverTime || bHasReachedEndRadius())
				return;

			fEndRadiusReachedInPercentage = _fAreaLifeTime / m_fRadiusChangeDuration;
			float fNewRadius = UnityEngine.Mathf.Lerp(m_fRadius, m_fEndRadius, fEndRadiusReachedInPercentage);
			m_sphereCollider.radius = fNewRadius;
		}

		public override bool bModifiesEndRadius()
		{
			return m_bChangeRadiusOverTime;
		}

		public override float fAreaChangeModifyProgress()
		{
			return fEndRadiusReachedInPercentage;
		}

		public override bool bHasReachedEndRadius()
		{
			return m_sphereCollider.radius == m_fEndRadius;
		}
	}
}
