/*
 * Box-shaped ability area whose single setting, m_v3Size, sets the box collider's size and the
 * wire cube drawn as its gizmo at the target position.
 */
namespace ELLEDEX.AbilityArea
{
	[UnityEngine.Scripting.APIUpdating.MovedFromAttribute(true, null, "Assembly-CSharp", null)]
	public class BoxAbilityArea : AbilityAreaShape
	{
		public UnityEngine.Vector3 m_v3Size = UnityEngine.Vector3.one;

		public BoxAbilityArea() { }
		public BoxAbilityArea(BoxAbilityArea _copy)
		{
			m_v3Size = _copy.m_v3Size;
		}

		public override void ModifyBoxCollider(UnityEngine.BoxCollider _boxCollider)
		{
			_boxCollider.size = m_v3Size;
		}

		protected override void DrawGizmo(UnityEngine.Vector3 _v3TargetPosition, UnityEngine.Quaternion _rotation)
		{
			UnityEngine.Gizmos.DrawWireCube(_v3TargetPosition, m_v3Size);
		}

		/// <summary>
		/// Copies only the size, which is all the state this shape has.
		/// </summary>
		public override AbilityAreaShape GetCopy()
		{
			return new BoxAbilityArea() { m_v3Size = m_v3Size };
		}
	}
}
