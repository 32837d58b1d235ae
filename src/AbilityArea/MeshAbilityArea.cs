/*
 * Base for shapes drawn as a wire mesh gizmo: subclasses build the mesh in CreateAreaGizmoMesh,
 * which runs once and is cached, and it is drawn after the base gizmo.
 */
namespace ELLEDEX.AbilityArea
{
	[UnityEngine.Scripting.APIUpdating.MovedFromAttribute(true, null, "Assembly-CSharp", null)]
	public abstract class MeshAbilityArea : AbilityAreaShape
	{
		protected UnityEngine.Mesh m_areaMesh;

		public abstract UnityEngine.Mesh CreateAreaGizmoMesh();

		protected override void DrawGizmo(UnityEngine.Vector3 _v3TargetPosition, UnityEngine.Quaternion _rotation)
		{
			base.DrawGizmo(_v3TargetPosition, _rotation);

			// Draw mesh
			UnityEngine.Gizmos.DrawWireMesh(GetAreaGizmoMesh());
		}

		private UnityEngine.Mesh GetAreaGizmoMesh()
		{
			if (m_areaMesh == null)
				m_areaMesh = CreateAreaGizmoMesh();

			return m_areaMesh;
		}

		/// <summary>
		/// Destroys the cached mesh immediately and nulls the field so the next gizmo draw rebuilds
		/// it.
		/// </summary>
		protected void TryClearAreaGizmoMesh()
		{
			if (m_areaMesh != null)
			{
				m_areaMesh.Clear();
				UnityEngine.Object.DestroyImmediate(m_areaMesh);
				m_areaMesh = null;
			}
		}
	}
}
