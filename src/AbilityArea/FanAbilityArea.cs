/*
 * Fan-shaped ability area on a fan cylinder collider: radius, height, fan angle and vertex count
 * rebuild the collider, and the collider's transform can be scaled from its starting scale toward
 * m_v3EndScale over m_fScaleChangeDuration seconds. ModifyFanCollider must run before OnUpdate,
 * bHasReachedEndRadius, or fGetRadius with scaling on, since they read the cached collider.
 */
using CustomPrimitiveColliders;

namespace ELLEDEX.AbilityArea
{
	[UnityEngine.Scripting.APIUpdating.MovedFromAttribute(true, null, "Assembly-CSharp", null)]
	public class FanAbilityArea : MeshAbilityArea
	{
		public float m_fRadius = 1f;
		public float m_fHeight = 1f;
		public int m_iFanAngle = 90;
		public int m_iVertices = 16;

		public bool m_bChangeScaleOverTime;
		public UnityEngine.Vector3 m_v3EndScale = UnityEngine.Vector3.one;
		public float m_fScaleChangeDuration = 1f;

		[UnityEngine.SerializeField, UnityEngine.HideInInspector]
		private bool m_bShowChangeScaleOverTime;

		private FanCylinderCollider m_fanCylinderCollider;
		private UnityEngine.Vector3 m_v3StartScale;
		private float fEndScaleReachedInPercentage;

		public FanAbilityArea() { }
		public FanAbilityArea(FanAbilityArea _copy)
		{
			m_fRadius = _copy.m_fRadius;
			m_fHeight = _copy.m_fHeight;
			m_iFanAngle = _copy.m_iFanAngle;
			m_iVertices = _copy.m_iVertices;
		}

		/// <summary>
		/// With scaling on, the radius follows the transform's x scale, e.g. radius 2 at x scale
		/// 1.5 gives 3.
		/// </summary>
		public override float fGetRadius()
		{
			if (m_bChangeScaleOverTime)
				return m_fRadius * m_fanCylinderCollider.transform.localScale.x;
			else
				return m_fRadius;
		}

		public override AbilityAreaShape GetCopy()
		{
			return new FanAbilityArea()
			{
				m_fRadius = m_fRadius,
				m_fHeight = m_fHeight,
				m_iFanAngle = m_iFanAngle,
				m_iVertices = m_iVertices,

				m_bChangeScaleOverTime = m_bChangeScaleOverTime,
				m_v3EndScale =  m_v3EndScale,
				m_fScaleChangeDuration = m_fScaleChangeDuration
			};
		}

		public override void ModifyFanCollider(FanCylinderCollider _fanCollider)
		{
			m_fanCylinderCollider = _fanCollider;

			// Cache start scale to lerp to in over time
			m_v3StartScale = m_fanCylinderCollider.transform.localScale;

			// Recreate the collider with ability area shape data
			m_fanCylinderCollider.ReCreate(m_fRadius, m_fHeight, m_iFanAngle, m_iVertices);
		}

		/// <summary>
		/// Radius and height are interpolated by progress only on axes where start and end scale
		/// differ; the base class caches the mesh, so this runs only when none exists.
		/// </summary>
		public override UnityEngine.Mesh CreateAreaGizmoMesh()
		{
			float fGetGizmoRadius()
			{
				float fFinalRadius = m_fRadius;

				if (m_v3StartScale.x != m_v3EndScale.x)
				{
					fFinalRadius = UnityEngine.Mathf.Lerp(m_fRadius, m_fRadius * m_v3EndScale.x, fEndScaleReachedInPercentage);
				}

				return fFinalRadius;
			}
			float fGetGizmoHeight()
			{
				float fFinalHeight = m_fHeight;

				if (m_v3StartScale.y != m_v3EndScale.y)
				{
					fFinalHeight = UnityEngine.Mathf.Lerp(m_fHeight, m_fHeight * m_v3EndScale.y, fEndScaleReachedInPercentage);
				}

				return fFinalHeight;
			}

			return FanCylinderCollider.CreateMesh(
				fGetGizmoRadius(),
				fGetGizmoHeight(),
				m_iFanAngle,
				m_iVertices);
		}

		/// <summary>
		/// Progress is lifetime over duration, unclamped, but Mathf.Lerp clamps it to 0..1.
		/// Example: duration 2, lifetime 1, start (1,1,1), end x 3 and y 2 gives scale (2,1.5,2); z
		/// reuses x so the fan widens evenly.
		/// </summary>
		public override void OnUpdate(float _fAreaLifeTime)
		{
			if (!m_bChangeScaleOverTime || bHasReachedEndRadius())
				return;

			fEndScaleReachedInPercentage = _fAreaLifeTime / m_fScaleChangeDuration;
			float x = UnityEngine.Mathf.Lerp(m_v3StartScale.x, m_v3EndScale.x, fEndScaleReachedInPercentage);
			float y = UnityEngine.Mathf.Lerp(m_v3StartScale.y, m_v3EndScale.y, fEndScaleReachedInPercentage);
			UnityEngine.Vector3 v3NewScale = new UnityEngine.Vector3(x, y, x);
			m_fanCylinderCollider.transform.localScale = v3NewScale;
		}

		public override bool bModifiesEndRadius()
		{
			return m_bChangeScaleOverTime;
		}

		public override float fAreaChangeModifyProgress()
		{
			return fEndScaleReachedInPercentage;
		}

		/// <summary>
		/// Unity's Vector3 equality tolerates tiny differences; once true, OnUpdate stops scaling
		/// and progress keeps its last value.
		/// </summary>
		public override bool bHasReachedEndRadius()
		{
			return m_fanCylinderCollider.transform.localScale == m_v3EndScale;
		}
	}
}
