/*
 * Point-like ability area modelled as a sphere of fixed radius 0.25, used for the reported radius,
 * the sphere collider and the wire-sphere gizmo.
 */
namespace ELLEDEX.AbilityArea
{
	[UnityEngine.Scripting.APIUpdating.MovedFromAttribute(true, null, "Assembly-CSharp", null)]
	public class PointAbilityArea : AbilityAreaShape
	{
		[UnityEngine.HideInInspector]
		public const float c_fRadius = 0.25f;

		public override float fGetRadius()
		{
			return c_fRadius;
		}
		public override void ModifySphereCollider(UnityEngine.SphereCollider _sphereCollider)
		{
			_sphereCollider.radius = c_fRadius;
		}

		/// <summary>
		/// With no per-instance state, a fresh instance is a full copy.
		/// </summary>
		public override AbilityAreaShape GetCopy()
		{
			return new PointAbilityArea();
		}

		protected override void DrawGizmo(UnityEngine.Vector3 _v3TargetPosition, UnityEngine.Quaternion _rotation)
		{
			UnityEngine.Gizmos.DrawWireSphere(_v3TargetPosition, c_fRadius);
		}
	}
}
