/*
 * Base shape for an ability area. It provides overridable hooks that resize sphere, box or fan
 * colliders, advance over the area's lifetime and report end-radius progress. It also offers gizmo
 * drawing placed at a world position and rotation.
 */
using CustomPrimitiveColliders;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace ELLEDEX.AbilityArea
{

    [MovedFrom(true, sourceAssembly: "Assembly-CSharp")]
    public class AbilityAreaShape
    {
        public virtual void ModifySphereCollider(SphereCollider _sphereCollider) { }
        public virtual void ModifyBoxCollider(BoxCollider _boxCollider) { }
        public virtual void ModifyFanCollider(FanCylinderCollider _fanCollider) { }

        public virtual void OnUpdate(float _fAreaLifeTime) { }
        public virtual bool bModifiesEndRadius() => false;
        public virtual float fAreaChangeModifyProgress() => 1;
        public virtual bool bHasReachedEndRadius() => false;
        public virtual float fGetRadius() => 0;

        /// <summary>
        /// DeepCopy in AbilityAreaData relies on this method. A subclass that does not override it
        /// comes back as a plain AbilityAreaShape and loses its type and data.
        /// </summary>
        public virtual AbilityAreaShape GetCopy() { return new AbilityAreaShape(); }


        /// <summary>
        /// Saves Gizmos.matrix, moves gizmo space to the target position and rotation at unit
        /// scale, and lets the protected overload draw around the local origin. It then restores
        /// the saved matrix so later gizmo drawing is unaffected.
        /// </summary>
        public void DrawGizmo(Transform _tAbilityOwner, Vector3 _v3TargetWorldPosition, Quaternion _rotation)
        {
            Matrix4x4 oldMatrix = Gizmos.matrix;
            Gizmos.matrix = Matrix4x4.TRS(_v3TargetWorldPosition, _rotation, Vector3.one);
            DrawGizmo(Vector3.zero, _rotation);
            Gizmos.matrix = oldMatrix;
        }
        protected virtual void DrawGizmo(Vector3 _v3TargetPosition, Quaternion _rotation) { }
    }
}
